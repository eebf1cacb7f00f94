/*
 * Store menu with a currency tab and a skins tab, picked by two toggles. Each tab switch hides the
 * other tab, shows the chosen one and sets the panel height to that tab's size. Start places the
 * panel for the screen shape, OnShowBegin opens the tab whose toggle is on, and a badge on the
 * free-coins entry follows the ads manager's rewarded availability.
 */
using System.Threading.Tasks;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIStoreMenu : UIBase
    {
        [SerializeField] private UICurrencyTab _currencyTab;
        [SerializeField] private UISkinsTab _skinsTab;
        [SerializeField] private Toggle _currencyTabToggle;
        [SerializeField] private Toggle _skinsTabToggle;
        [SerializeField] private RectTransform _storePanelRect;
        [SerializeField] private float _currencySizeY;
        [SerializeField] private float _skinsSizeY;
        [SerializeField] private Text _internetStatusText;
        [SerializeField] private float _panelDefaultPosY = -200f;
        [SerializeField] private float _panelIphoneXPosY = -270f;
        [SerializeField] private GameObject _freeCoinsBadge;
        private bool _isIphoneX;
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        /// <summary>
        /// Bumped on each disable so an OnEnable still waiting for the ads manager can tell that
        /// the menu was disabled meanwhile.
        /// </summary>
        private int _disableCount;

        public Toggle SkinsToggle => _skinsTabToggle;
        public Toggle CurrencyToggle => _currencyTabToggle;

        public Text InternetStatusText => _internetStatusText;

        public UISkinsTab UiSkinsTab => _skinsTab;

        private void Start()
        {
            var uiCamera = App.Common.Resolve<CCameraManager>().UICamera.Value;
            Debug.LogWarning("Device aspect ratio: " + uiCamera.aspect);
            // The camera aspect is width over height: 1080x2340 gives about 0.46, at most 0.5, so
            // the panel goes to _panelIphoneXPosY; 1080x1920 gives 0.5625 and takes
            // _panelDefaultPosY.
            _storePanelRect.anchoredPosition = uiCamera.aspect <= 0.5f
                ? new Vector2(_storePanelRect.anchoredPosition.x, _panelIphoneXPosY)
                : new Vector2(_storePanelRect.anchoredPosition.x, _panelDefaultPosY);
        }

        /// <summary>
        /// Subscriptions are made on enable and cleared on disable, so re-enabling the menu never
        /// stacks duplicate handlers. The tab toggles' current values, handed on at subscription,
        /// are skipped, so re-enabling the hidden menu after a match opens no tab behind it.
        /// </summary>
        private async void OnEnable()
        {
            var disableCount = _disableCount;
            _currencyTabToggle.OnValueChangedAsObservable().Skip(1).Subscribe(OnCurrencyToggleClick).AddTo(_lifeTimeDisposables);
            _skinsTabToggle.OnValueChangedAsObservable().Skip(1).Subscribe(OnSkinsToggleClick).AddTo(_lifeTimeDisposables);
            // The currency panel's add button only sets the toggle, so the switch itself runs
            // through OnCurrencyToggleClick.
            UIManager.UICurrencyPanel.Value.AddCurrencyButton.OnClickAsObservable().Subscribe(_ => { _currencyTabToggle.isOn = true; }).AddTo(_lifeTimeDisposables); ;
            // The badge subscription waits for the ads manager; if the menu is disabled before
            // this resolves, it is left to the next OnEnable.
            var adsManager = await App.Common.ResolveAsync<CAdsManager>();
            if (disableCount != _disableCount) return;
            adsManager.IsRewardedAvailable.Subscribe(val => _freeCoinsBadge.SetActive(val)).AddTo(_lifeTimeDisposables);
        }

        private void OnDisable()
        {
            _disableCount++;
            _lifeTimeDisposables.Clear();
        }

        /// <summary>
        /// Only a tab whose toggle is on and that is not yet active is shown, with the panel
        /// resized to match; an open tab is left as it is.
        /// </summary>
        protected override Task OnShowBegin()
        {
            if (_currencyTabToggle.isOn && !_currencyTab.gameObject.activeSelf)
            {
                _storePanelRect.sizeDelta = new Vector2(_storePanelRect.sizeDelta.x, _currencySizeY);
                _currencyTab.Show();
            }

            if (_skinsTabToggle.isOn && !_skinsTab.gameObject.activeSelf)
            {
                _storePanelRect.sizeDelta = new Vector2(_storePanelRect.sizeDelta.x, _skinsSizeY);
                _skinsTab.Show();
            }

            UIManager.TryShowBadge.Execute(BadgeTargetType.Skin);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Both tabs are hidden, whichever one was open.
        /// </summary>
        protected override Task OnHideBegin()
        {
            _currencyTab.Hide();
            _skinsTab.Hide();
            return Task.CompletedTask;
        }

        /// <summary>
        /// For example, turning the currency toggle on while the skins tab is open and the menu is
        /// not Showing hides skins, shows currency and sets the height to _currencySizeY.
        /// </summary>
        private void OnCurrencyToggleClick(bool val)
        {
            // While the menu is in the Showing state, an inactive tab is left for OnShowBegin to
            // open.
            if (!_currencyTab.gameObject.activeInHierarchy & val && State == VisbilityStates.Showing)
            {
                return;
            }

            // A toggle turning off does nothing here, and a tab that is already open is not shown
            // again.
            if (_currencyTab.gameObject.activeInHierarchy & val || !val)
            {
                return;
            }

            _skinsTab.Hide();
            _currencyTab.Show();
            _storePanelRect.sizeDelta = new Vector2(_storePanelRect.sizeDelta.x, _currencySizeY);
        }

        /// <summary>
        /// Mirror of OnCurrencyToggleClick for the skins tab and _skinsSizeY.
        /// </summary>
        private void OnSkinsToggleClick(bool val)
        {
            if (!_skinsTab.gameObject.activeInHierarchy & val && State == VisbilityStates.Showing)
            {
                return;
            }

            if (_skinsTab.gameObject.activeInHierarchy & val || !val)
            {
                return;
            }

            _currencyTab.Hide();
            _skinsTab.Show();
            _storePanelRect.sizeDelta = new Vector2(_storePanelRect.sizeDelta.x, _skinsSizeY);
        }

        /// <summary>
        /// Closes the menu by running the close button's click listeners as if it were pressed.
        /// </summary>
        public void InvokeCloseBankMenu()
        {
            CloseButton.onClick.Invoke();
        }
    }
}
