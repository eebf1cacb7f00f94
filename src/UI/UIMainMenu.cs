/*
 * Drives the main menu screen: it binds player name, currency, highscore and skin data to the UI,
 * routes each button to another menu, and shows a pooled character model and podium that the orbit
 * camera follows. OnEnable resolves services one by one and subscribes, and OnDisable clears every
 * subscription, so each enable starts fresh. Showing the menu spawns or reactivates the model,
 * toggles the optional buttons by one user flag, refreshes badges and may request a daily
 * check-in. A check-in result that is eligible replaces the current menu with the daily reward
 * window.
 */
using System;
using System.Threading.Tasks;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Managers;
using Lean.Pool;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIMainMenu : UIBase
    {
        [SerializeField] private Button _playButton;

        [Header("Currency Panel")]
        [SerializeField] private GameObject _currencyPanelInMainMenu;
        [SerializeField] private Button _addCurrencyButton;
        [SerializeField] private Text _softCurrencyText;

        [Header("Buttons")]
        [SerializeField] private Image _playerCrestIcon;
        [SerializeField] private Text _playerNameText;
        [SerializeField] private Text _highscoreText;
        [SerializeField] private Button _playerAreaButton;
        [SerializeField] private Button _skinEditorButton;
        [SerializeField] private Button _skinAreaButton;
        [SerializeField] private Button _leaderboardButton;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Button _dailyAwardButton;
        [SerializeField] private UIMainPlayerArea _playerNameArea;
        [SerializeField] private GameObject _burgerForMenuPrefab;
        [SerializeField] private GameObject _podiumPrefab;
        [SerializeField] private Button _qualityMenuButton;
        [SerializeField] private Button _comicsButton;
        [SerializeField] private Button _mapMenuButton;
        [SerializeField] private Button _gameModeButton;
        [SerializeField] private GameObject _freeCoinsBadge;
        /// <summary>
        /// Minimum gap in seconds, measured with Time.time, between two check-in requests made when
        /// the menu finishes showing.
        /// </summary>
        [SerializeField] private float _checkInInterval = 30;
        /// <summary>
        /// Holds every subscription made in OnEnable and ButtonSubscribes. Clear in OnDisable
        /// disposes them but keeps the container usable, so a later enable can add new ones without
        /// duplicating handlers.
        /// </summary>
        private readonly CompositeDisposable _lifetimeDisposables = new();
        /// <summary>
        /// Assigning a new binding disposes the previous one, so only one highscore text binding is
        /// live at a time.
        /// </summary>
        private readonly SerialDisposable _highscoreSubscription = new SerialDisposable();
        private GameObject _burgerGo;
        private GameObject _podiumGo;
        /// <summary>
        /// Starts at 0, which the check in OnShowEnd treats as never having checked in.
        /// </summary>
        private float _lastCheckInTime;
        private CCameraManager _cam;
        private CMain _mainManager;
        private CPlayFabManager _playFab;
        private CUserDataManager _userData;

        /// <summary>
        /// async void: each await can resume after later lifecycle calls, so _playFab can still be
        /// null when OnShowEnd runs; OnShowBegin resolves _userData itself if it is still unset.
        /// Button handlers are subscribed once _cam and _mainManager are resolved, before _userData is.
        /// </summary>
        private async void OnEnable()
        {
            _cam = await App.Common.ResolveAsync<CCameraManager>();
            _mainManager = await App.Common.ResolveAsync<CMain>();
            ButtonSubscribes();
            _userData = await App.Common.ResolveAsync<CUserDataManager>();
            
            _userData.PlayerName.SubscribeToText(_playerNameText).AddTo(_lifetimeDisposables);
            _userData.SoftCurrency.SubscribeToText(_softCurrencyText).AddTo(_lifetimeDisposables);
            // The first value arrives before the model exists, so ChangeCharacterSkin returns
            // early and ShowBurger applies the skin once it spawns the model.
            _userData.SkinID.Subscribe(ChangeCharacterSkin).AddTo(_lifetimeDisposables);
            
            _userData.SelectedMode.Subscribe(val =>
            {
                // Switching mode swaps the source and suffix: Single shows HighscoreSingle as, for
                // example, "80 %", and any other mode shows Highscore as "1200 pts".
                if (val == GameModes.Single)
                    _highscoreSubscription.Disposable = _userData.HighscoreSingle.SubscribeToText(_highscoreText, (hs) => hs + " %");
                else
                    _highscoreSubscription.Disposable = _userData.Highscore.SubscribeToText(_highscoreText, (h) => h + " pts");
            }).AddTo(_lifetimeDisposables);
            
            _playFab = await App.Common.ResolveAsync<CPlayFabManager>();
            _playFab.Account.CheckInResult.Subscribe(val =>
            {
                // A null result or one that is not eligible leaves the menu alone.
                if (val == null || val.Eligible == false)
                    return;

                // A daily reward window that is already current is closed with false, not hidden,
                // before it is shown again with the new result.
                if (UIManager.CurrentMenuType.Value == Menus.DailyReward)
                    UIManager.CloseCurrentMenu.Execute(false);
                else
                    UIManager.HideCurrentMenu.Execute();
                UIManager.DailyReward.ShowDailyReward.Execute(val);
                StatsManager.DailyReward = val.Reward;
                App.Common.Resolve<CAudio>().OnWindowSelfOpen.Execute();
            }).AddTo(_lifetimeDisposables);
            _playFab.Missions.MissionsProgress.Subscribe(val =>
            {
                // Mission progress updates only try the rate-us prompt while the main menu is the
                // current menu.
                if (UIManager.CurrentMenuType.Value != Menus.MainMenu)
                    return;

                UIManager.TryShowRateUs.Execute();
            }).AddTo(_lifetimeDisposables);

            var ads = await App.Common.ResolveAsync<CAdsManager>();
            // The free coins badge stays visible only while a rewarded ad is reported available.
            ads.IsRewardedAvailable.Subscribe(val => _freeCoinsBadge.SetActive(val)).AddTo(_lifetimeDisposables);
        }

        protected override async Task OnShowBegin()
        {
            if (_userData == null)
                _userData = await App.Common.ResolveAsync<CUserDataManager>();

            UIManager.ToggleBackgroundVisibility.Execute(true);
            // ShowBurger reads _userData.SkinID when it first spawns the model, so _userData has
            // to be resolved before this call.
            ShowBurger();

            // All six of these objects follow the same user flag.
            _dailyAwardButton.gameObject.SetActive(_userData.ShowButtonsInMainMenu.Value);
            _skinEditorButton.gameObject.SetActive(_userData.ShowButtonsInMainMenu.Value);
            _leaderboardButton.gameObject.SetActive(_userData.ShowButtonsInMainMenu.Value);
            _currencyPanelInMainMenu.gameObject.SetActive(_userData.ShowButtonsInMainMenu.Value);
            _gameModeButton.gameObject.SetActive(_userData.ShowButtonsInMainMenu.Value);
            _mapMenuButton.gameObject.SetActive(_userData.ShowButtonsInMainMenu.Value);
        }

        protected override Task OnShowEnd()
        {
            _playerCrestIcon.sprite = GetPlayerCrest();
            _playerNameArea.SetWidthByNameLength();
            
            // The loop starts at 1, so the enum value 0 never gets a badge check. It casts indices
            // to the enum, so with four members it sends 1, 2 and 3.
            var badgesCount = Enum.GetValues(typeof(BadgeTargetType)).Length;
            for (var i = 1;  i < badgesCount; i++)
                UIManager.TryShowBadge.Execute((BadgeTargetType)i);

            // Without a resolved account service, or while the optional buttons are hidden, no
            // check-in is requested.
            if (_playFab == null || _userData.ShowButtonsInMainMenu.Value == false)
                return Task.CompletedTask;

            // With an interval of 30 and a last check-in at 100 s, a show at 125 s does nothing
            // (25 is not above 30), and one at 131 s checks in again and records 131.
            if (_lastCheckInTime < 0.01f || _checkInInterval < Time.time - _lastCheckInTime)
            {
                _playFab.Account.CheckIn.Execute();
                _lastCheckInTime = Time.time;
            }
            
            return Task.CompletedTask;
        }

        protected override Task OnHideBegin()
        {
            // Deactivates rather than despawns, so the next ShowBurger reuses the same instances.
            _burgerGo.SetActive(false);
            _podiumGo.SetActive(false);
            return Task.CompletedTask;
        }

        private void OnDisable()
        {
            _lifetimeDisposables.Clear();
            // Disposes whatever highscore binding is current, since it is not held in
            // _lifetimeDisposables.
            _highscoreSubscription.Disposable = Disposable.Empty;
        }

        private void ButtonSubscribes()
        {
            _playButton.OnClickAsObservable().Subscribe(_ => OnPlayButtonClick()).AddTo(_lifetimeDisposables);
            _mapMenuButton.OnClickAsObservable().Subscribe(_ => ShowMenu(Menus.Map)).AddTo(_lifetimeDisposables);
            _gameModeButton.OnClickAsObservable().Subscribe(_ => ShowMenu(Menus.GameMode)).AddTo(_lifetimeDisposables);
            _addCurrencyButton.OnClickAsObservable().Subscribe(_ => 
            {
                UIManager.HideCurrentMenu.Execute();
                UIManager.Store.ShowCurrencyTab.Execute();
                DevToDev.Analytics.CustomEvent(DevToDevEvents.PLAYER_PRESS_BANK);
            }).AddTo(_lifetimeDisposables);
            _playerAreaButton.OnClickAsObservable().Subscribe(_ => ShowMenu(Menus.PlayerEditor)).AddTo(_lifetimeDisposables);
            _skinEditorButton.OnClickAsObservable().Subscribe(_ =>
            {
                DevToDev.Analytics.CustomEvent(DevToDevEvents.PLAYER_PRESS_SKINS);
                ShowSkins();
            }).AddTo(_lifetimeDisposables);
            _skinAreaButton.OnClickAsObservable().Subscribe(_ => 
            {
                // A click is ignored while the orbit camera is being dragged, so a drag that ends
                // over this area does not open the skins tab.
                if (UIManager.OrbitCamControl.Value.IsDrag)
                    return;

                ShowSkins();
            }).AddTo(_lifetimeDisposables);
            _leaderboardButton.OnClickAsObservable().Subscribe(_ =>
            {
                DevToDev.Analytics.CustomEvent(DevToDevEvents.PLAYER_PRESS_RATINGS);
                ShowMenu(Menus.Leaderboard);
            }).AddTo(_lifetimeDisposables);
            _settingsButton.OnClickAsObservable().Subscribe(_ =>
            {
                DevToDev.Analytics.CustomEvent(DevToDevEvents.PLAYER_PRESS_SETTINGS);
                ShowSettings();
            }).AddTo(_lifetimeDisposables);
            _dailyAwardButton.OnClickAsObservable().Subscribe(_ => ShowDailyReward()).AddTo(_lifetimeDisposables);
            _qualityMenuButton.OnClickAsObservable().Subscribe(_ => ShowMenu(Menus.QualitySettings)).AddTo(_lifetimeDisposables);
            // The quality button gets a handler but is hidden right away.
            _qualityMenuButton.gameObject.SetActive(false);
            _comicsButton.OnClickAsObservable().Subscribe(_ => Comics()).AddTo(_lifetimeDisposables);
        }

        public async void ShowBurger()
        {
            // Can be called before OnEnable has resolved the camera manager, so it resolves it
            // here if needed.
            if (_cam == null)
                _cam = await App.Common.ResolveAsync<CCameraManager>();

            if (_burgerGo == null)
            {
                // Spawned from the pool only once. Later calls just reactivate the kept instance,
                // and the current skin is applied right after the spawn.
                _burgerGo = LeanPool.Spawn(_burgerForMenuPrefab, Vector3.zero, Quaternion.identity);
                ChangeCharacterSkin(_userData.SkinID.Value);
            }

            if (_podiumGo == null)
                _podiumGo = LeanPool.Spawn(_podiumPrefab, Vector3.zero, Quaternion.identity);
            
            _burgerGo.SetActive(true);
            _podiumGo.SetActive(true);
            // Makes the orbit camera follow the model each time the menu shows.
            _cam.SetTargetForOrbit.Execute(_burgerGo.transform);
        }

        public void HideBurger()
        {
            if (_burgerGo != null)
                _burgerGo.SetActive(false);
            if (_podiumGo != null)
                _podiumGo.SetActive(false);
        }
        
        private void ChangeCharacterSkin(string id)
        {
            // Skin changes that arrive before the model exists are dropped here, and ShowBurger
            // reapplies the current skin when it spawns the model.
            if (_burgerGo == null)
                return;
            
            var type = _mainManager.ItemsData.Value.GetSkinTypeById(id);
            // This one skin id passes 4 where every other id passes 5.
            if (id == "B17")
            {
                _burgerGo.GetComponent<UIBurger>().SetSkin(type, 4, false, true);
                return;
            }
            _burgerGo.GetComponent<UIBurger>().SetSkin(type, 5, false, true);
        }

        private Sprite GetPlayerCrest()
        {
            var crest = _mainManager.ItemsData.Value.crests.Find(c => c.crestId == _userData.CrestID.Value);
            // A crest id that is not found in the items data falls back to ChangeOldCrest.
            return crest != null ? crest.crestIcon : ChangeOldCrest();
        }
        
        private Sprite ChangeOldCrest()
        {
            Debug.LogWarning("Old crest not found! Updated to new default crest!");
            // The first crest in the list is the fallback. Its id is stored locally and also sent
            // to the account, so later lookups find it.
            var crestIcon = _mainManager.ItemsData.Value.crests[0].crestIcon;
            _userData.CrestID.Value = _mainManager.ItemsData.Value.crests[0].crestId;

            App.Common.Resolve<CPlayFabManager>().Account.UpdateCrestID.Execute(_userData.CrestID.Value);
            
            return crestIcon;
        }

        private void OnPlayButtonClick()
        {
            _mainManager.GameScenarios.LoadGame.Execute();
        }

        private void ShowMenu(Menus menu)
        {
            // Each menu change hides the current menu before asking for the next one.
            UIManager.HideCurrentMenu.Execute();
            UIManager.ShowMenu.Execute(menu);
        }

        private void ShowDailyReward()
        {
            // The daily reward button does nothing until the account is logged in and a check-in
            // result exists.
            if (_playFab == null || _playFab.IsLogged == false || _playFab.Account.CheckInResult.Value == null)
                return;

            UIManager.HideCurrentMenu.Execute();
            UIManager.DailyReward.ShowDailyReward.Execute(_playFab.Account.CheckInResult.Value);
        }

        private void ShowSettings()
        {
            UIManager.HideCurrentMenu.Execute();
            UIManager.ShowSettings.Execute(false);
        }

        private void ShowSkins()
        {
            UIManager.HideCurrentMenu.Execute();
            UIManager.Store.ShowSkinsTab.Execute();
        }

        private void Comics()
        {
            UIManager.HideCurrentMenu.Execute();
            UIManager.Comics.Show.Execute();
        }
    }
}
