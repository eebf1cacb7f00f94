/*
 * Shows a reward popup for a match result, a daily reward or a store purchase, and turns button
 * presses and rewarded-ad outcomes into reward grants on the user data manager. A caller binds the
 * reward through one of the BindingReward overloads, which sets the mode flags and
 * _currentRewardType; the show hooks then lay out the buttons and effects from those flags.
 * Collect grants the plain reward at once, while the triple button starts a rewarded video whose
 * finished and closed events, subscribed in OnEnable, grant the increased or the plain reward
 * depending on _rewardedVideoFinished. OnHideBegin resets the type, the collect button and the
 * per-show subscriptions for the next showing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using DG.Tweening;
using I2.Loc;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIGetReward : UIBase
    {
        [SerializeField] private ParticleSystem _fx = null;
        [SerializeField] private Text _titleText = null;
        /// <summary>
        /// Title size for match and daily rewards; store results use _receivedFontSize instead.
        /// </summary>
        [SerializeField] private int _defaultFontSize = 90;
        [SerializeField] private int _receivedFontSize = 60;
        [SerializeField] private Text _rewardText = null;
        [SerializeField] private Image _coinImage = null;
        [SerializeField] private GameObject _starterPackView = null;
        [SerializeField] private Text _getButtonText = null;
        /// <summary>
        /// BindGetButton sets the ad button to this width in triple mode, or to
        /// _getButtonWidthWhenFixed when a fixed reward is offered.
        /// </summary>
        [SerializeField] private float _getButtonWidthWhenTriple = 440f;
        [SerializeField] private float _getButtonWidthWhenFixed = 390.4f;
        [SerializeField] private Text _fixedRewardText = null;
        [SerializeField] private Image _x3Image = null;
        [SerializeField] private Button _collectButton = null;
        [SerializeField] private Button _getTripleRewardButton = null;
        [SerializeField] private Button _okButton = null;
        [SerializeField] private CanvasGroup _getTripleRewardCanvasGroup = null;
        [SerializeField] private Image _getTripleRewardNeonImage = null;
        [SerializeField] private Sprite _greenButtonSprite = null;
        [SerializeField] private Sprite _greyButtonSprite = null;
        [SerializeField] private Image _boxImage = null;
        [SerializeField] private Sprite _defaultSprite = null;
        /// <summary>
        /// Indexed by the user data's IndexColorOfFifthDayBox value, so it needs an entry for every
        /// value that index can take.
        /// </summary>
        [SerializeField] private List<Sprite> _dailyBoxes = null;

        /// <summary>
        /// Holds the button and ad subscriptions made in OnEnable and is cleared in OnDisable.
        /// </summary>
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        /// <summary>
        /// Holds subscriptions that belong to one showing, such as the availability styling and the
        /// collect-button timer, and is cleared in OnHideBegin.
        /// </summary>
        private readonly CompositeDisposable _showTimeDisposables = new CompositeDisposable();

        private int _reward;
        private bool _isDailyReward;
        private bool _isStoreItem;
        private bool _isStarterPack;
        private bool _isFixedRewardForAdsVideo;
        private Vector2 _rewardTextDefaultAnchorPos;

        private GetRewardFxSettings _fxSettings;
        private CMain _main;
        private CAdsManager _ads;
        private CUserDataManager _userData;

        private RewardType _currentRewardType = RewardType.None;
        /// <summary>
        /// False only between a triple-button press and the ad's finished event; if the ad closes
        /// while it is still false, the closed handler grants the plain reward instead.
        /// </summary>
        private bool _rewardedVideoFinished = true;

        private async void OnEnable()
        {
            // Stored so that BindDailyBoxSprite and the non-starter store path can put the reward
            // text back after a starter pack has centred it.
            _rewardTextDefaultAnchorPos = _rewardText.rectTransform.anchoredPosition;

            _collectButton.OnClickAsObservable().Subscribe(_ => { OnGetRewardButtonClick(); }).AddTo(_lifeTimeDisposables);
            _getTripleRewardButton.OnClickAsObservable().Subscribe(_ => { OnGetTripleRewardButtonClick(); }).AddTo(_lifeTimeDisposables);
            _okButton.OnClickAsObservable().Subscribe(_ => { OnOkButtonClick(); }).AddTo(_lifeTimeDisposables);

            // The button subscriptions above are made before the first await, but the ad
            // subscriptions below are only attached once all three services have resolved.
            if (_main == null)
                _main = await App.Common.ResolveAsync<CMain>();
            if (_userData == null)
                _userData = await App.Common.ResolveAsync<CUserDataManager>();
            if (_ads == null)
                _ads = await App.Common.ResolveAsync<CAdsManager>();

            // On close, Match and Daily grant the plain reward if no finished event came, then
            // close this menu only if it is still the current one. Match also loads the menu
            // scenario. None logs an error and closes, and PurchaseItem only logs.
            _ads.OnRewardedVideoClosed.Subscribe(_ =>
            {
                switch (_currentRewardType)
                {
                    case RewardType.None:
                        Debug.LogError("REWARD TYPE IS NULL!");
                        UIManager.CloseCurrentMenu.Execute(true);
                        break;
                    case RewardType.Match:
                        if (!_rewardedVideoFinished) InvokeGetReward(false);
                        if (UIManager.CurrentMenuType.Value == Menus.GetReward)
                            UIManager.CloseCurrentMenu.Execute(_isDailyReward);
                        _main.MenuScenarios.Load.Execute(LoadMenuReferrer.MatchFinish);
                        break;
                    case RewardType.Daily:
                        if (!_rewardedVideoFinished) InvokeGetReward(false);
                        if (UIManager.CurrentMenuType.Value == Menus.GetReward)
                            UIManager.CloseCurrentMenu.Execute(true);
                        break;
                    case RewardType.PurchaseItem:
                        Debug.LogWarning("UIGetReward. Successfully watched rewarded video!");
                        break;
                }
            }).AddTo(_lifeTimeDisposables);
            
            // Setting the flag first stops the closed handler from granting a second, plain
            // reward. Only Match and Daily grant anything here.
            _ads.OnRewardedVideoFinished.Subscribe(_ =>
            {
                _rewardedVideoFinished = true;
                switch (_currentRewardType)
                {
                    case RewardType.Match:
                    case RewardType.Daily:
                        InvokeGetReward(true);
                        break;
                }
            }).AddTo(_lifeTimeDisposables);
        }

        private void OnDisable()
        {
            // Clear disposes the subscriptions but keeps the collection usable, so the next
            // OnEnable can add to it again.
            _lifeTimeDisposables.Clear();
        }

        protected override Task OnShowBegin()
        {
            // Synchronous resolution covers any service that OnEnable's asynchronous resolution
            // has not yet set.
            if (_main == null)
                _main = App.Common.Resolve<CMain>();
            if (_userData == null)
                _userData = App.Common.Resolve<CUserDataManager>();
            if (_ads == null)
                _ads = App.Common.Resolve<CAdsManager>();
            if (_fxSettings == null)
                _fxSettings = UIManager.FxSettings.Value.getRewardFxSettings;

            // Store results show only the OK button, and all other rewards show only the ad
            // button.
            _getTripleRewardButton.gameObject.SetActive(!_isStoreItem);
            _okButton.gameObject.SetActive(_isStoreItem);

            if (_isStoreItem)
            {
                _titleText.text = LocalizationManager.GetTranslation("Лист1/STR_RECEIVED_REWARD");
                _titleText.fontSize = _receivedFontSize;
            }
            else
            {
                _titleText.text = LocalizationManager.GetTranslation("Лист1/STR_YOUR_REWARD");
                _titleText.fontSize = _defaultFontSize;
                // Each availability value waits until GetReward is the current menu before styling
                // the button. When no video is available, the button is faded to 0.25 and not
                // interactable, but it still blocks raycasts, so taps do not reach whatever lies
                // behind it.
                _ads.IsRewardedAvailable.Subscribe(async val =>
                {
                    //Ждем отрисовки экрана
                    await UIManager.CurrentMenuType.Where(t => t == Menus.GetReward).First();

                    _getTripleRewardCanvasGroup.alpha = val ? 1f : 0.25f;
                    _getTripleRewardCanvasGroup.interactable = val;
                    _getTripleRewardCanvasGroup.blocksRaycasts = true;
                    _getTripleRewardButton.image.sprite = val ? _greenButtonSprite : _greyButtonSprite;
                    _getTripleRewardNeonImage.enabled = val;

                    if (val)
                        _getTripleRewardButton.transform.DOPunchScale(_fxSettings.punch, _fxSettings.duration, _fxSettings.vibrato, _fxSettings.elasticity);
                }).AddTo(_showTimeDisposables);
            }
            
            return Task.CompletedTask;
        }

        protected override Task OnShowEnd()
        {
            // Starter packs show no particle effect.
            ShowHideFX(!_isStarterPack);

            if (_isStoreItem)
                return Task.CompletedTask;

            // The collect button appears after the configured delay and then fades in. The timer
            // is kept in _showTimeDisposables, so hiding the menu before it fires cancels it.
            Observable.Timer(System.TimeSpan.FromSeconds(_fxSettings.collectButtonDelay)).Subscribe(_ =>
            {
                _collectButton.gameObject.SetActive(true);
                _collectButton.image.DOFade(1f, _fxSettings.collectButtonFadeDuration);
            }).AddTo(_showTimeDisposables);

            return Task.CompletedTask;
        }

        protected override Task OnHideBegin()
        {
            _isFixedRewardForAdsVideo = false;
            ShowHideFX(false);
            // Left transparent and inactive so the next OnShowEnd fades it in from zero.
            _collectButton.image.color = new Color(1f, 1f, 1f, 0f);
            _collectButton.gameObject.SetActive(false);
            _showTimeDisposables.Clear();

            // Any closed event that arrives after this falls into the None case.
            _currentRewardType = RewardType.None;
            _rewardedVideoFinished = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Picks one of four grants from the daily flag and videoRewarded. Clearing the flag after
        /// a daily grant means the next integer binding is treated as a battle reward unless it is
        /// daily again.
        /// </summary>
        private void InvokeGetReward(bool videoRewarded)
        {
            if (_isDailyReward)
            {
                if (videoRewarded)
                    _userData.GetAdIncreasedDailyReward.Execute();
                else
                    _userData.GetDailyReward.Execute();

                _isDailyReward = false;
            }
            else
            {
                if (videoRewarded)
                    _userData.GetAdIncreasedBattleReward.Execute();
                else
                    _userData.GetBattleReward.Execute();
            }
        }

        /// <summary>
        /// Clears the store flags because BindingReward(int) never resets them, and otherwise a
        /// later match reward would still show only OK.
        /// </summary>
        private void OnOkButtonClick()
        {
            _isStarterPack = false;
            _isStoreItem = false;
            UIManager.CloseCurrentMenu.Execute(true);
        }

        private void OnGetRewardButtonClick()
        {
            // Sends an analytics event before closing the menu and granting the reward.
            DevToDev.Analytics.CustomEvent(DevToDevEvents.PLAYER_PRESS_COLLECT);

            // The menu is closed first, with the daily flag passed on, and then the plain reward
            // is granted. For a battle reward this also tries an interstitial and loads the menu
            // scenario.
            UIManager.CloseCurrentMenu.Execute(_isDailyReward);
            if (_isDailyReward)
            {
                _isDailyReward = false;
                _userData.GetDailyReward.Execute();
            }
            else
            {
                _userData.GetBattleReward.Execute();
                _ads.TryShowInterstitial.Execute();
                _main.MenuScenarios.Load.Execute(LoadMenuReferrer.MatchFinish);
            }
        }

        private void OnGetTripleRewardButtonClick()
        {
            DevToDev.Analytics.CustomEvent(DevToDevEvents.PLAYER_WATCH_ADS_X3);
            // Marks the video as unfinished, so closing the ad without finishing it still grants
            // the plain reward.
            _rewardedVideoFinished = false;
            _ads.TryShowRewarded.Execute();
        }

        public void BindingReward(int rewardSum, bool isDaily = false)
        {
            // This runs first so that any starter-pack view left from a store reward is hidden
            // and the centred reward text put back beside the coin.
            BindDailyBoxSprite(isDaily);

            if (isDaily)
            {
                _isDailyReward = true;
                _currentRewardType = RewardType.Daily;
            }
            else
            {
                _currentRewardType = RewardType.Match;

                // In modes other than Single, a place above 2 (for example 3) switches the ad
                // button to a fixed reward. In Single the flag keeps its value, which OnHideBegin
                // resets to false.
                if (_userData.SelectedMode.Value != GameModes.Single)
                {
                    var result = App.Common.Resolve<CPlayerManager>().LastMatchResults.Value;
                    _isFixedRewardForAdsVideo = result.Place > 2;
                }

                UIManager.ToggleBackgroundVisibility.Execute(true);
            }

            // Must run after the fixed-reward decision above, because it lays out the button from
            // that flag.
            BindGetButton();

            // The text always shows the plain sum, even when the ad would grant more.
            _reward = rewardSum;
            _rewardText.text = _reward.ToString();
        }

        /// <summary>
        /// Binds a store purchase. An item whose Id contains "starter" hides the coin and box,
        /// shows the starter-pack view, and centres the text horizontally while keeping its y. Any
        /// other item shows its CO virtual-currency amount next to the coin.
        /// </summary>
        public void BindingReward(BaseStoreItem item)
        {
            _currentRewardType = RewardType.PurchaseItem;
            _isStoreItem = true;
            _isStarterPack = item.Id.Contains("starter");
            _coinImage.enabled = !_isStarterPack;
            _boxImage.sprite = _defaultSprite;
            _boxImage.enabled = !_isStarterPack;
            _starterPackView.SetActive(_isStarterPack);

            if (_isStarterPack)
            {
                _rewardText.rectTransform.anchoredPosition = new Vector2(0, _rewardTextDefaultAnchorPos.y);
                _rewardText.text = LocalizationManager.GetTranslation("Лист1/STR_STARTER_PACK");
            }
            else
            {
                _rewardText.rectTransform.anchoredPosition = _rewardTextDefaultAnchorPos;
                _rewardText.text = item.ItemPreview.Bundle.BundledVirtualCurrencies[VirtualCurrencyEnum.CO.ToString()].ToString();
            }
        }

        private void BindGetButton()
        {
            if (_isFixedRewardForAdsVideo)
            {
                var core = App.Common.Resolve<CConfig>().Core;
                // The place is 1-based, so PlaceForFixedAdsVideoReward = 3 reads Rewards[2].
                _fixedRewardText.text = core.Rewards[core.PlaceForFixedAdsVideoReward - 1].ToString();
            }

            // Fixed mode shows the amount text and hides the x3 image and the button caption.
            _fixedRewardText.gameObject.SetActive(_isFixedRewardForAdsVideo);
            _x3Image.enabled = !_isFixedRewardForAdsVideo;
            _getButtonText.enabled = !_isFixedRewardForAdsVideo;

            var rectTransform = (RectTransform) _getTripleRewardButton.transform;
            // Only the width changes, and the current height is kept.
            rectTransform.sizeDelta = new Vector2(_isFixedRewardForAdsVideo ? _getButtonWidthWhenFixed : _getButtonWidthWhenTriple, rectTransform.sizeDelta.y);
        }

        /// <summary>
        /// Undoes the starter-pack layout that BindingReward(BaseStoreItem) may have left behind,
        /// then picks the daily box sprite or the default one.
        /// </summary>
        private void BindDailyBoxSprite(bool isDaily)
        {
            _starterPackView.SetActive(false);
            _coinImage.enabled = true;
            _boxImage.enabled = true;
            _rewardText.rectTransform.anchoredPosition = _rewardTextDefaultAnchorPos;

            _boxImage.sprite = isDaily ? _dailyBoxes[_userData.IndexColorOfFifthDayBox.Value] : _defaultSprite;
        }

        private void ShowHideFX(bool show)
        {
            // Hiding deactivates the effect's GameObject, and Play restarts it each time it is
            // shown.
            _fx.gameObject.SetActive(show);
            if (show)
                _fx.Play();
        }
    }
}
