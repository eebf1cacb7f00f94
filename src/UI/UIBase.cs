/*
 * Base class for menu screens that controls visibility through a CanvasGroup's alpha, interactable
 * and raycast flags and, when configured, also toggles the shared close button and currency panel
 * held by the UI manager. Show and Hide move State through Showing/Shown or Hiding/Hidden around
 * virtual begin and end hooks that subclasses override, while the silent variants set the final
 * state at once without hooks. The starting state comes from a serialized flag, applied after the
 * UI manager resolves.
 */
using System.Threading.Tasks;
using SyvaNix.WelraTro.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIBase : MonoBehaviour
    {
        [SerializeField] private bool _enabledOnStart;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Menus _menuType;
        [SerializeField] private bool _withCloseButton;
        [SerializeField] private bool _withCurrencyPanel;
        /// <summary>
        /// Null until the resolve in Awake completes; CloseButton and CurrencyPanel read through
        /// it, so they depend on that having happened.
        /// </summary>
        protected CUIManager UIManager { get; private set; }
        public VisbilityStates State { get; private set; }

        /// <summary>
        /// The close button and currency panel are single shared objects on the UI manager, so each
        /// screen that uses them switches the same objects on and off.
        /// </summary>
        protected Button CloseButton
        {
            get { return UIManager.UICloseButton.Value.CloseButton; }
        }

        protected GameObject CurrencyPanel
        {
            get { return UIManager.UICurrencyPanel.Value.gameObject; }
        }

        public Menus MenuType
        {
            get { return _menuType; }
        }

        /// <summary>
        /// CheckStartState runs once UIManager is resolved, since SilentShow reaches the close
        /// button and currency panel through it.
        /// </summary>
        protected virtual async void Awake()
        {
            UIManager = await App.Common.ResolveAsync<CUIManager>();
            CheckStartState();
        }

        private void CheckStartState()
        {
            if (_enabledOnStart)
            {
                SilentShow();
            }
            else
            {
                SilentHide();
            }
        }

        public async Task Show()
        {
            // Showing is set before the begin hook so overrides can see the transition in
            // progress; Shown is set only after the visual change and before the end hook.
            State = VisbilityStates.Showing;
            await OnShowBegin();
            _canvasGroup.alpha = 1f;
            _canvasGroup.interactable = _canvasGroup.blocksRaycasts = true;
            if (_withCloseButton)
            {
                CloseButton.gameObject.SetActive(true);
            }
            if (_withCurrencyPanel)
            {
                CurrencyPanel.SetActive(true);
            }
            State = VisbilityStates.Shown;
            await OnShowEnd();
        }

        public async Task Hide()
        {
            // Hiding mirrors Show: the state changes first, the begin hook is awaited, then alpha,
            // input and the shared objects are switched off.
            State = VisbilityStates.Hiding;
            await OnHideBegin();
            _canvasGroup.alpha = 0f;
            _canvasGroup.interactable = _canvasGroup.blocksRaycasts = false;
            if (_withCloseButton)
            {
                CloseButton.gameObject.SetActive(false);
            }
            if (_withCurrencyPanel)
            {
                CurrencyPanel.SetActive(false);
            }
            State = VisbilityStates.Hidden;
            await OnHideEnd();
        }

        public async Task Close()
        {
            await Hide();
        }

        /// <summary>
        /// Runs both hooks around SilentShow and never sets Showing, so State goes straight to
        /// Shown.
        /// </summary>
        public async Task ShowOnReturn()
        {
            await OnShowBegin();
            SilentShow();
            await OnShowEnd();
        }

        /// <summary>
        /// The hooks are empty by default; because they are awaited, an override can delay the
        /// visual change, for example for a fade.
        /// </summary>
        protected virtual async Task OnShowBegin()
        {
        }

        protected virtual async Task OnHideBegin()
        {
        }

        protected virtual async Task OnShowEnd()
        {
        }

        protected virtual async Task OnHideEnd()
        {
        }

        /// <summary>
        /// Fills the CanvasGroup reference in the editor from the component that RequireComponent
        /// guarantees on this object.
        /// </summary>
        public void OnValidate()
        {
            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
            }
        }

        private void SilentShow()
        {
            _canvasGroup.alpha = 1f;
            _canvasGroup.interactable = _canvasGroup.blocksRaycasts = true;
            State = VisbilityStates.Shown;
            if (_withCloseButton)
            {
                CloseButton.gameObject.SetActive(true);
            }

            if (_withCurrencyPanel)
            {
                CurrencyPanel.SetActive(true);
            }
        }

        /// <summary>
        /// Unlike Hide, this leaves the close button and currency panel active.
        /// </summary>
        private void SilentHide()
        {
            _canvasGroup.alpha = 0f;
            _canvasGroup.interactable = _canvasGroup.blocksRaycasts = false;
            State = VisbilityStates.Hidden;
        }
    }
}
