/*
 * Settings menu that shows music, sound and vibration as toggles, each stored as an integer where
 * 1 means on. Awake and OnShowEnd copy the stored values into the toggles. Toggle changes write
 * back immediately, and OnHideBegin saves them. Button and toggle subscriptions are created on
 * each enable and cleared on disable. Leaving a match goes through a choice popup, and
 * SetSettingsBlocks switches between the in-game layout and the other layout.
 */
using SyvaNix.WelraTro.Managers;
using System;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UISettingsMenu : UIBase
    {
        /// <summary>
        /// Holds one set of toggle and button subscriptions per enable. OnDisable clears them.
        /// </summary>
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();

        [SerializeField]
        private Toggle _musicToggle;

        [SerializeField]
        private Toggle _soundToggle;

        [SerializeField]
        private Toggle _vibrationToggle;

        [SerializeField]
        private Button _faqButton;

        [SerializeField]
        private Button _privacyPolicyButton;

        [SerializeField]
        private Button _restorePurchasesButton;

        [SerializeField]
        private Button _exitGameButton;

        [SerializeField]
        private GameObject _refsBlock;

        [SerializeField]
        private GameObject _pauseBlock;

        [SerializeField]
        private Image _tintImage;

        [SerializeField]
        private GameObject _langPanel;

        [SerializeField]
        private GameObject _defaultSettingsPanel;

        [SerializeField]
        private UISettingsAndroid _uiSettingsAndroid;


        private CMain _mainManager;
        private CUserDataManager _userData;

        /// <summary>
        /// The toggles are filled only after the user data manager has been resolved
        /// asynchronously.
        /// </summary>
        protected override async void Awake()
        {
            base.Awake();

            if (_userData == null)
                _userData = await App.Common.ResolveAsync<CUserDataManager>();

            // Only a stored value of exactly 1 shows as on; any other value shows as off.
            _musicToggle.isOn = _userData.MusicSetting.Value == 1;
            _soundToggle.isOn = _userData.SoundSetting.Value == 1;
            _vibrationToggle.isOn = _userData.VibrationSetting.Value == 1;

            // The Android settings block is given a reference to this menu.
            _uiSettingsAndroid.Init(this);
        }

        private async void OnEnable()
        {
            if (_mainManager == null)
                _mainManager = await App.Common.ResolveAsync<CMain>();

            if (_userData == null)
                _userData = await App.Common.ResolveAsync<CUserDataManager>();

            // These subscriptions are recreated each time the menu is enabled, so OnDisable must
            // clear them to avoid duplicate handlers.
            _musicToggle.OnValueChangedAsObservable().Subscribe(OnMusicToogle).AddTo(_lifeTimeDisposables);
            _soundToggle.OnValueChangedAsObservable().Subscribe(OnSoundToogle).AddTo(_lifeTimeDisposables);
            _vibrationToggle.OnValueChangedAsObservable().Subscribe(OnVibrationToggle).AddTo(_lifeTimeDisposables);
            _faqButton.OnClickAsObservable().Subscribe(_ =>
            {
                OnFaqButtonClick();
            }).AddTo(_lifeTimeDisposables);
            _privacyPolicyButton.OnClickAsObservable().Subscribe(_ =>
            {
                OnPrivacyPolicyButtonClick();
            }).AddTo(_lifeTimeDisposables);
            _restorePurchasesButton.OnClickAsObservable().Subscribe(_ =>
            {
                OnRestorePurchasesButton();
            }).AddTo(_lifeTimeDisposables);
            _exitGameButton.OnClickAsObservable().Subscribe(_ =>
            {
                OnExitGameButtonClick();
            }).AddTo(_lifeTimeDisposables);

            // The language panel starts hidden every time the menu is enabled.
            _langPanel.SetActive(false);
        }

        private void OnDisable()
        {
            _lifeTimeDisposables.Clear();
        }

        #region overrides
        protected override Task OnShowEnd()
        {
            // Reloads stored values on every show so the toggles follow the user data rather than
            // their last on-screen state.
            _musicToggle.isOn = _userData.MusicSetting.Value == 1;
            _soundToggle.isOn = _userData.SoundSetting.Value == 1;
            _vibrationToggle.isOn = _userData.VibrationSetting.Value == 1;

            return Task.CompletedTask;
        }

        protected override Task OnHideBegin()
        {
            // Toggle changes only update the in-memory values; this command persists them when the
            // menu starts hiding.
            _userData.SaveSettings.Execute();

            return Task.CompletedTask;
        }

        public void OnMusicToogle(bool val)
        {
            // Maps the toggle state to the 1/0 integer form that Awake and OnShowEnd read.
            _userData.MusicSetting.Value = val ? 1 : 0;
        }

        public void OnSoundToogle(bool val)
        {
            _userData.SoundSetting.Value = val ? 1 : 0;
        }

        public void OnVibrationToggle(bool val)
        {
            _userData.VibrationSetting.Value = val ? 1 : 0;
        }

        public void OnFaqButtonClick()
        {
            // Hides the settings menu before showing the help screen, then records an analytics
            // event for the press.
            UIManager.HideCurrentMenu.Execute();
            UIManager.FAQ.Show.Execute(false);
            DevToDev.Analytics.CustomEvent(DevToDevEvents.PLAYER_PRESS_FAQ);
        }

        public void OnPrivacyPolicyButtonClick()
        {
            // The address comes from the configuration's Core section, not from this menu.
            Application.OpenURL(App.Common.Resolve<CConfig>().Core.PrivacyPolicyURL);
        }

        public void OnRestorePurchasesButton()
        {
            App.Common.Resolve<CPlayFabManager>().Store.RestorePurchases.Execute();
        }
        #endregion

        private void OnGoToMenuButtonClick()
        {
            // Closes the current menu first, then ends the match with a false argument and records
            // an analytics event for leaving.
            UIManager.CloseCurrentMenu.Execute(true);
            _mainManager.GameScenarios.MatchEnded.Execute(false);
            DevToDev.Analytics.CustomEvent(DevToDevEvents.PLAYER_LEAVE_GAME);
        }

        private void OnCancelButtonClick()
        {
            UIManager.CloseCurrentMenu.Execute(true);
        }

        private void OnExitGameButtonClick()
        {
            // The popup receives both actions. Yes leaves the match, and no only closes the
            // current menu.
            PopupData popupData = new PopupData()
            {
                yesButtonAction = new Action(OnGoToMenuButtonClick),
                noButtonAction = new Action(OnCancelButtonClick),
                choiceMessage = I2.Loc.LocalizationManager.GetTranslation("Лист1/STR_LEAVE"),
            };

            UIManager.ShowChoicePopup.Execute(popupData);
        }

        /// <summary>
        /// When inGame is true, this shows the default panel, tint and pause block and hides the
        /// Android settings, background and links block. When false, every one of those is
        /// inverted.
        /// </summary>
        public void SetSettingsBlocks(bool inGame)
        {
            _defaultSettingsPanel.SetActive(inGame);
            _uiSettingsAndroid.gameObject.SetActive(!inGame);
            UIManager.ToggleBackgroundVisibility.Execute(!inGame);
            _tintImage.enabled = inGame;
            _pauseBlock.SetActive(inGame);
            _refsBlock.SetActive(!inGame);
        }
    }
}
