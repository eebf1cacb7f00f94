/*
 * Sets up the FAQ menu for two cases: the default view, or a first launch while a match manager
 * resolves. BindingMenu picks the content block, the close or skip button, and the tint color. In
 * the first-launch case it also adds the skip listener and hides the background. Skipping closes
 * the menu, shows the main game menu and runs the match. OnHideBegin removes the listener again so
 * repeated bindings do not stack it.
 */
using SyvaNix.WelraTro.Managers;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIFaq : UIBase
    {
        #region Editor Fields

        [Header("Controls")]
        [SerializeField] string _controlsLabel;
        [SerializeField] string _controlsDesc;
        [Header("Targets")]
        [SerializeField] string _targetsLabel;
        [SerializeField] string _targetsDesc;
        [Header("Boosters")]
        [SerializeField] string _boostersLabel;
        [SerializeField] string _boostersDesc;

        [Space]
        [SerializeField] Text _controlsLabelText;
        [SerializeField] Text _controlsDescText;
        [SerializeField] Text _targetsLabelText;
        [SerializeField] Text _targetsDescText;
        [SerializeField] Text _boostersLabelText;
        [SerializeField] Text _boostersDescText;
        [SerializeField] Image _tintImage;
        [SerializeField] Color _tintDefaultColor;
        [SerializeField] Color _tintFirstLaunchColor;

        [SerializeField] Button _skipButton;

        [SerializeField] GameObject _defaultBlock;
        [SerializeField] GameObject _firstLaunchBlock;

        #endregion

        #region MonoBehaviour

        void OnEnable()
        {
        }

        #endregion

        #region UIBase

        protected override Task OnShowBegin()
        {
            // Resolves to null outside a match, and then the tint is turned off.
            var match = App.IngameVisibleOnly.Resolve<CMatchManager>();

            _tintImage.enabled = match != null;
            
            return Task.CompletedTask;
        }

        protected override Task OnHideBegin()
        {
            // Undoes the AddListener in BindingMenu; removing a listener that was never added has
            // no effect on a UnityEvent.
            _skipButton.onClick.RemoveListener(OnSkipButtonHandler);

            return Task.CompletedTask;
        }
        
        #endregion

        public void BindingMenu(bool firstLaunch)
        {
            var match = App.IngameVisibleOnly.Resolve<CMatchManager>();
            // firstLaunchInMatch is true only on first launch while a match manager exists; only then is the
            // skip flow shown.
            var firstLaunchInMatch = firstLaunch && match != null;
            
            CloseButton.gameObject.SetActive(!firstLaunchInMatch);
            // Toggles the Button component, not its GameObject, so the skip button stays visible
            // but ignores clicks unless firstLaunchInMatch is true.
            _skipButton.enabled = firstLaunchInMatch;
            _firstLaunchBlock.SetActive(firstLaunchInMatch);
            _defaultBlock.SetActive(!firstLaunchInMatch);
            _tintImage.color = firstLaunchInMatch ? _tintFirstLaunchColor : _tintDefaultColor;
            if (firstLaunchInMatch)
            {
                _skipButton.onClick.AddListener(OnSkipButtonHandler);
                // Forces the tint on for the first-launch view, whatever OnShowBegin decided.
                _tintImage.enabled = true;
            }
            if (!firstLaunchInMatch) return;
            
            UIManager.ToggleBackgroundVisibility.Execute(false);
        }

        void OnSkipButtonHandler()
        {
            UIManager.CloseCurrentMenu.Execute(false);
            UIManager.ShowMenu.Execute(Menus.GameMain);
            
            // Resolves the match manager again at click time; the listener is only added when it
            // resolved earlier.
            App.IngameVisibleOnly.Resolve<CMatchManager>().RunMatch.Execute();
        }
    }
}
