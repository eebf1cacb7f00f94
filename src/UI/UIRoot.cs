/*
 * Keeps the scene's UI references and exposes the serialized panels and controls through read-only
 * properties. LoadWindows switches between the menu and in-game window sets, ShowComics and
 * HideComics create and remove a single comics canvas, and the badge methods pass calls on to the
 * BadgeController, waiting for it to finish initializing where needed.
 */
using System;
using System.Collections.Generic;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using SyvaNix.WelraTro;

namespace SyvaNix.WelraTro.UI
{
    public class UIRoot : MonoBehaviour
    {
        public Image MainBackground => _mainBackground;
        public UICloseButton UICloseButton => _uiCloseButton;
        public UICurrencyPanel UICurrencyPanel => _uiCurrencyPanel;
        public Transform BotInfosHolder => _botInfosHolder;
        public Joystick Joystick => _joystick;
        public OrbitCamControl OrbitCamControl => _orbitCamControl;
        public UIPopup Popup => _popup;

        public List<UIBase> AvialiableMenus => _availableMenus;

        [SerializeField] private Image _mainBackground;
        [SerializeField] private UICloseButton _uiCloseButton;
        [SerializeField] private UICurrencyPanel _uiCurrencyPanel;
        [SerializeField] private Transform _botInfosHolder;
        [SerializeField] private GameObject _comicsCanvasPrefab;
        
        [SerializeField] private Joystick _joystick;
        [SerializeField] private OrbitCamControl _orbitCamControl;

        [SerializeField] private UIPopup _popup;

        [SerializeField] private BadgeController _badgeController;

        [SerializeField] private List<UIBase> _availableMenus;
        [SerializeField] private List<GameObject> _inMenuWindows;
        [SerializeField] private List<GameObject> _inGameWindows;

        private GameObject _comicsCanvasGo;
        private Comics _comics;

        /// <summary>
        /// Each block turns its own window list on and the other list off; a value outside the enum
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public void LoadWindows(WindowBlocksEnum block)
        {
            switch (block)
            {
                case WindowBlocksEnum.Menu:
                    foreach (var window in _inMenuWindows)
                    {
                        window.SetActive(true);
                    }
                    
                    foreach (var window in _inGameWindows)
                    {
                        window.SetActive(false);
                    }
                    
                    break;
                case WindowBlocksEnum.Game:
                    foreach (var window in _inMenuWindows)
                    {
                        window.SetActive(false);
                    }
                    
                    foreach (var window in _inGameWindows)
                    {
                        window.SetActive(true);
                    }
                    
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(block), block, null);
            }
        }

        public void ShowComics()
        {
            // Only one comics canvas exists at a time; once HideComics destroys it, Unity's
            // destroyed-object comparison makes this field read as null, so the comics can be
            // shown again.
            if (_comicsCanvasGo != null)
            {
                return;
            }
            App.Common.Resolve<CAdsManager>().HideBanner.Execute();
            // The canvas is parented to this object's parent, making it a sibling of the UI root
            // rather than a child of it.
            _comicsCanvasGo = Instantiate(_comicsCanvasPrefab, Vector3.zero, Quaternion.identity, transform.parent);
            _comics = _comicsCanvasGo.GetComponent<Comics>();

            // The buttons only call into Comics, so all paging logic stays inside that component.
            _comics.NextComicsButton.OnClickAsObservable().Subscribe(_ =>
            {
                _comics.OnNextComicsButton();
            });
            
            _comics.SkipPageButton.OnClickAsObservable().Subscribe(_ =>
            {
                _comics.OnSkipButton();
            });
            
            _comics.ShowFirstPage();
        }

        public async void HideComics()
        {
            // ComicsViewed is set and saved only the first time, so later hides don't save again.
            var userDataManager = await App.Common.ResolveAsync<CUserDataManager>();
            if (!userDataManager.ComicsViewed.Value)
            {
                userDataManager.ComicsViewed.Value = true;
                userDataManager.SaveUserData.Execute();
            }
            // The check lets HideComics run even when no canvas was shown, and the viewed flag is
            // still recorded in that case.
            if (_comicsCanvasGo != null)
            {
                Destroy(_comicsCanvasGo);
            }
        }

        public async void ReloadBadge(BadgeTargetType bType)
        {
            // DoBadge waits until IsInitialized first reports true.
            await _badgeController.IsInitialized.Where(val => val).First();
            _badgeController.DoBadge(bType);
        }

        public void SetItemInstanceAsViewed(string id)
        {
            _badgeController.SetItemInstanceAsViewed(id);
        }

        public void SetItemInstanceAsReplaced(string id)
        {
            _badgeController.SetItemInstanceAsNeedForReplaced(false, id);
        }
        
        /// <summary>
        /// Selects which window list LoadWindows activates.
        /// </summary>
        public enum WindowBlocksEnum
        {
            Menu,
            Game
        }
    }
}
