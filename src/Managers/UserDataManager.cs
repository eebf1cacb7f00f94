/*
 * Keeps the player's saved profile and settings in step with a shared contract object that the
 * rest of the game reads and writes, and with the PlayFab account when a login succeeds. On enable
 * it waits for the login attempt to settle, picks local or cloud values, fills the contract, then
 * wires subscriptions that copy contract changes back into the in-memory save data. Most copies
 * only change memory; writes to disk happen when a save command runs or when currency, highscores,
 * map, mode or quality change. It also grants battle and daily rewards and, after a late login,
 * pushes any extra local currency to the cloud.
 */
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Systems;
using System;
using System.Linq;
using Newtonsoft.Json.Utilities;
using UniRx;
using UnityEngine;
using Common;

namespace SyvaNix.WelraTro.Managers
{
    public class UserDataManager : MonoBehaviour
    {
        /// <summary>
        /// When set, local data is used even if login succeeded.
        /// </summary>
        [Header("WARNING! ONLY FOR TEST")]
        [SerializeField] private bool _simulateOffline;
        private readonly ReactiveProperty<PlayerSettings> _playerSettings = new ReactiveProperty<PlayerSettings>();
        private readonly ReactiveProperty<UserData> _data = new ReactiveProperty<UserData>();
        private readonly IntReactiveProperty _userSoftCurrency = new IntReactiveProperty();
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        /// <summary>
        /// Chooses the data source in LoadData. It starts true when offline or simulating, and
        /// OnLoginHandler clears it after a later login.
        /// </summary>
        private bool _useLocalData;
        private CUserDataManager _contract;
        private CPlayFabManager _playFab;
        private CConfig _config;

        /// <summary>
        /// Everything subscribed here goes into _lifeTimeDisposables, which OnDisable clears.
        /// </summary>
        private async void OnEnable()
        {
            _contract = this.Get<CUserDataManager>();
            _config = await App.Common.ResolveAsync<CConfig>();
            _playFab = await App.Common.ResolveAsync<CPlayFabManager>();
            // Waits until the login attempt has a result, so IsLogged is meaningful before the
            // data source is chosen.
            await _playFab.LoginState.Where(state => state != PlayFabManager.LoginState.None).First();
            if (!_playFab.IsLogged || _simulateOffline) _useLocalData = true;
            // LoadData must run before the cloud currency subscription below, because
            // CheckForDiffCurrency compares the stored local amount with the cloud amount, and
            // that subscription replaces the local value with the cloud one as soon as it is
            // attached.
            LoadData();
            if (!_useLocalData)
            {
                _playFab.Account.CrestID.Subscribe(val => _contract.CrestID.Value = val).AddTo(_lifeTimeDisposables);
                _playFab.Account.DisplayName.Where(val => !string.IsNullOrEmpty(val)).Subscribe(val => _contract.PlayerName.Value = App.Miscellaneous.CorrectPlayerName(val)).AddTo(_lifeTimeDisposables);
                // A ReactiveProperty emits its current value on subscribe, so this writes and
                // saves the cloud highscore straight away as well as on each later change.
                _playFab.Account.Highscore.Subscribe(val =>
                {
                    _contract.Highscore.Value = val;
                    _data.Value.highscore = val;
                    SaveSystem.SaveUserData(_data.Value);
                }).AddTo(_lifeTimeDisposables);
                _playFab.Account.HighscoreSingle.Subscribe(val =>
                {
                    _contract.HighscoreSingle.Value = val;
                    _data.Value.highscoreSingle = val;
                    SaveSystem.SaveUserData(_data.Value);
                }).AddTo(_lifeTimeDisposables);
                _playFab.UserInventory.SoftCurrency.Subscribe(val => _userSoftCurrency.Value = val).AddTo(_lifeTimeDisposables);
            }
            SubscribesForSave();
            _playFab.OnLogin.Subscribe(_ => OnLoginHandler()).AddTo(_lifeTimeDisposables);
            InitRewardBindings();

            // Registering last means anything that resolves the contract finds it filled and
            // wired.
            App.Common.Register(_contract);
        }

        private void OnDisable()
        {
            _lifeTimeDisposables.Clear();
        }

        private void LoadData()
        {
            _playerSettings.Value = SaveSystem.LoadSettings();
            _data.Value = SaveSystem.LoadUserData();
            // Runs before the contract is filled so SkinID already gets the default skin.
            WriteNewFieldsInPrefs();

            _contract.SoundSetting.Value = _playerSettings.Value.sound;
            _contract.MusicSetting.Value = _playerSettings.Value.music;
            _contract.VibrationSetting.Value = _playerSettings.Value.vibration;
            _contract.QualitySetting.Value = _playerSettings.Value.quality;

            // In cloud mode, crest, name and both highscores come from the account; every other
            // field comes from the local save.
            _contract.CrestID.Value = _useLocalData ? _data.Value.crestId : _playFab.Account.CrestID.Value;
            _contract.PlayerName.Value = _useLocalData ? _data.Value.playerName : _playFab.Account.DisplayName.Value;
            // An empty name from either source becomes "Player".
            if(_contract.PlayerName.Value == string.Empty)
            {
                _contract.PlayerName.Value = "Player";
            }
            _contract.Highscore.Value = _useLocalData ? _data.Value.highscore : _playFab.Account.Highscore.Value;
            _contract.HighscoreSingle.Value = _useLocalData ? _data.Value.highscoreSingle : _playFab.Account.HighscoreSingle.Value;
            _contract.SkinID.Value = _data.Value.skinId;
            _contract.IndexColorOfFifthDayBox.Value = _data.Value.indexColorOfFifthDayBox;
            _contract.FirstMatchPlayed.Value = _data.Value.firstMatchPlayed;
            _contract.InformedAboutDailyReward.Value = _data.Value.informedAboutDailyReward;
            _contract.InformedAboutGameplay.Value = _data.Value.informedAboutGameplay;
            _contract.ComicsViewed.Value = _data.Value.comicsViewed;
            _contract.Timestamp.Value = _data.Value.timestamp;
            _contract.PlayerGaveRating.Value = _data.Value.gaveRating;
            _contract.NextRequestAboutRateUs.Value = _data.Value.nextRequestAboutRateUs;
            _contract.ShowAds.Value = _data.Value.showAds;
            _contract.ShowButtonsInMainMenu.Value = _data.Value.showButtonsInMainMenu;
            _contract.DifficultyLevel.Value = _data.Value.difficultyLevel;
            _contract.SelectedMap.Value = (Scenes)_data.Value.selectedMap;
            // The dev override replaces the saved mode but is not written back here.
            _contract.SelectedMode.Value = _config.Dev.OverrideGameMode ? _config.Dev.GameMode : (GameModes)_data.Value.selectedMode;

            _userSoftCurrency.Value = _data.Value.softCurrency;
            if (!_useLocalData) CheckForDiffCurrency();
            // Other code gets a read-only view; currency changes only through this class.
            _contract.SoftCurrency = new ReadOnlyReactiveProperty<int>(_userSoftCurrency);
        }

        /// <summary>
        /// Only a surplus is pushed. For example, local 150 and cloud 120 sends 30. If local is
        /// lower, nothing is sent, and the cloud subscription overwrites local.
        /// </summary>
        private void CheckForDiffCurrency()
        {
            if (_userSoftCurrency.Value > _playFab.UserInventory.SoftCurrency.Value)
            {
                int diff = Mathf.Abs(_userSoftCurrency.Value - _playFab.UserInventory.SoftCurrency.Value);
                Debug.Log("Soft currency diff: " + diff);
                _playFab.UserInventory.SyncSoftCurrency.Execute(diff);
            }
        }

        /// <summary>
        /// Most handlers only update _data or _playerSettings in memory. They reach disk on the
        /// next SaveUserData or SaveSettings, or with any other save of the same object.
        /// </summary>
        private void SubscribesForSave()
        {
            _contract.CrestID.Subscribe(val => _data.Value.crestId = val).AddTo(_lifeTimeDisposables);
            _contract.PlayerName.Subscribe(val => _data.Value.playerName = val).AddTo(_lifeTimeDisposables);
            _contract.SkinID.Subscribe(val => _data.Value.skinId = val).AddTo(_lifeTimeDisposables);
            // Currency changes are saved at once, including the value emitted on subscribe.
            _userSoftCurrency.Subscribe(val =>
            {
                _data.Value.softCurrency = val;
                SaveSystem.SaveUserData(_data.Value);
            }).AddTo(_lifeTimeDisposables);
            _contract.IndexColorOfFifthDayBox.Subscribe(val => _data.Value.indexColorOfFifthDayBox = val).AddTo(_lifeTimeDisposables);
            _contract.FirstMatchPlayed.Subscribe(val => _data.Value.firstMatchPlayed = val).AddTo(_lifeTimeDisposables);
            _contract.InformedAboutDailyReward.Subscribe(val => _data.Value.informedAboutDailyReward = val).AddTo(_lifeTimeDisposables);
            _contract.InformedAboutGameplay.Subscribe(val => _data.Value.informedAboutGameplay = val).AddTo(_lifeTimeDisposables);
            _contract.ComicsViewed.Subscribe(val => _data.Value.comicsViewed = val).AddTo(_lifeTimeDisposables);
            _contract.Timestamp.Subscribe(val => _data.Value.timestamp = val).AddTo(_lifeTimeDisposables);
            _contract.PlayerGaveRating.Subscribe(val => _data.Value.gaveRating = val).AddTo(_lifeTimeDisposables);
            _contract.NextRequestAboutRateUs.Subscribe(val => _data.Value.nextRequestAboutRateUs = val).AddTo(_lifeTimeDisposables);
            _contract.ShowAds.Subscribe(val => _data.Value.showAds = val).AddTo(_lifeTimeDisposables);
            _contract.ShowButtonsInMainMenu.Subscribe(val => _data.Value.showButtonsInMainMenu = val).AddTo(_lifeTimeDisposables);

            // Choosing a map or mode stores it, mirrors it into the selected-value property, and
            // saves right away through the SaveUserData command.
            _contract.SelectMap.Subscribe(val =>
            {
                _data.Value.selectedMap = (int)val;
                _contract.SelectedMap.Value = val;
                _contract.SaveUserData.Execute();
            }).AddTo(_lifeTimeDisposables);
            _contract.SelectMode.Subscribe(val =>
            {
                _data.Value.selectedMode = (int)val;
                _contract.SelectedMode.Value = val;
                _contract.SaveUserData.Execute();
            }).AddTo(_lifeTimeDisposables);
            _contract.SaveUserData.Subscribe(_ => SaveSystem.SaveUserData(_data.Value)).AddTo(_lifeTimeDisposables);

            _contract.SoundSetting.Subscribe(val => _playerSettings.Value.sound = val).AddTo(_lifeTimeDisposables);
            _contract.MusicSetting.Subscribe(val => _playerSettings.Value.music = val).AddTo(_lifeTimeDisposables);
            _contract.VibrationSetting.Subscribe(val => _playerSettings.Value.vibration = val).AddTo(_lifeTimeDisposables);
            // Unlike sound, music and vibration, quality is saved immediately.
            _contract.QualitySetting.Subscribe(val =>
            {
                _playerSettings.Value.quality = val;
                _contract.SaveSettings.Execute();
            }).AddTo(_lifeTimeDisposables);
            _contract.SaveSettings.Subscribe(_ => SaveSystem.SaveSettings(_playerSettings.Value)).AddTo(_lifeTimeDisposables);

            _contract.AddDefeat.Subscribe(_ =>
            {
                // Difficulty stays within -2 to 2. A defeat at -2 leaves it at -2.
                _data.Value.difficultyLevel = Mathf.Clamp(_data.Value.difficultyLevel - 1, -2, 2);
                _contract.DifficultyLevel.Value = _data.Value.difficultyLevel;
            }).AddTo(_lifeTimeDisposables);
            _contract.AddVictory.Subscribe(_ =>
            {
                _data.Value.difficultyLevel = Mathf.Clamp(_data.Value.difficultyLevel + 1, -2, 2);
                _contract.DifficultyLevel.Value = _data.Value.difficultyLevel;
            }).AddTo(_lifeTimeDisposables);
        }

        /// <summary>
        /// Fills in a default skin for saves that have none, and saves only in that case.
        /// </summary>
        private void WriteNewFieldsInPrefs()
        {
            if (!string.IsNullOrEmpty(_data.Value.skinId)) return;
            _data.Value.skinId = "B01";
            SaveSystem.SaveUserData(_data.Value);
        }

        private void InitRewardBindings()
        {
            _contract.GetBattleReward.Subscribe(_ => BattleReward(false)).AddTo(_lifeTimeDisposables);
            _contract.GetAdIncreasedBattleReward.Subscribe(_ => BattleReward(true)).AddTo(_lifeTimeDisposables);
            _contract.GetDailyReward.Subscribe(_ => DailyReward(false)).AddTo(_lifeTimeDisposables);
            _contract.GetAdIncreasedDailyReward.Subscribe(_ => DailyReward(true)).AddTo(_lifeTimeDisposables);
        }

        /// <summary>
        /// Reads the last match result from the player manager and credits the local currency. It
        /// reports the match to the cloud only when logged in.
        /// </summary>
        private void BattleReward(bool adsWatched)
        {
            var result = App.Common.Resolve<CPlayerManager>().LastMatchResults.Value;
            int reward = 0;
            
            if (_contract.SelectedMode.Value == GameModes.Classic)
            {
                int place = result.Place;
                // For places above 2, watching an ad gives a fixed amount from Rewards at index
                // PlaceForFixedAdsVideoReward - 1. Otherwise it multiplies the match reward, so
                // 100 with a multiplier of 2 gives 200.
                int rewardWithAds = (place > 2) ? _config.Core.Rewards[_config.Core.PlaceForFixedAdsVideoReward - 1] : (int)(result.Reward * _config.Core.AdRewardMultiplier);
                reward = (adsWatched) ? rewardWithAds : result.Reward;
                
                if (_playFab.IsLogged) SendMatchResult(place, adsWatched, result.Points, GameModes.Classic.ToString());
            }
            else if (_contract.SelectedMode.Value == GameModes.Single)
            {
                var percent = Mathf.FloorToInt(result.FoodEatenPercentage);
                int[] targets = new int[_config.Core.SingleRewards.Length];

                for (int i = 0; i < _config.Core.SingleRewards.Length; i++) targets[i] = _config.Core.SingleRewards[i].targetInPercent;
                var place = 0;
                // Needs at least two SingleRewards entries. Below the second target, place stays
                // 0.
                if (percent >= targets[1])
                {
                    // The aggregate keeps the last target not above percent. With targets 0, 50,
                    // 75, 100 and percent 80, it yields 75, so place is 2.
                    float closestTarget = targets.DefaultIfEmpty().Aggregate((x, y) => y > percent ? x : y);
                    place = targets.IndexOf(v => Mathf.Abs(v - closestTarget) < 0.001f);
                }

                // The count is multiplied by AdRewardMultiplier only when an ad was watched, then
                // truncated to int.
                reward = (int)(_config.Core.SingleRewards[place].count * (adsWatched ? _config.Core.AdRewardMultiplier : 1));

                if (_playFab.IsLogged) SendMatchResult(place, adsWatched, 0, GameModes.Single.ToString());
            }

            // Income is recorded before the currency rises. Raising it already triggers a save
            // through the subscription on _userSoftCurrency, and this line saves again.
            SaveSystem.SaveIncome(reward);
            _userSoftCurrency.Value += reward;
            SaveSystem.SaveUserData(_data.Value);
            StatsManager.CheckSendIncomeAndExpenseStats();
        }

        /// <summary>
        /// Local currency is not changed here; the cloud grants the reward, and its currency value
        /// flows back through the inventory subscription. The recorded income is three times the
        /// base when an ad was watched.
        /// </summary>
        private void DailyReward(bool adsWatched)
        {
            if(_playFab.IsLogged)
                _playFab.Account.ExecuteGetDailyReward.Execute(adsWatched);
            SaveSystem.SaveIncome(adsWatched ? StatsManager.DailyReward * 3 : StatsManager.DailyReward);
        }

        /// <summary>
        /// Runs without being awaited by callers. It sends the match reward first, then updates
        /// statistics half a second later.
        /// </summary>
        private async void SendMatchResult(int place, bool rewarded, int points, string gm)
        {
            PF_MatchResult result = new PF_MatchResult
            {
                Place = place,
                Rewarded = rewarded,
                GameMode = gm,
                PlaceForFixedReward = _config.Core.PlaceForFixedAdsVideoReward
            };
            _playFab.Account.ExecuteGetMatchReward.Execute(result);
            await Observable.Timer(TimeSpan.FromSeconds(0.5));
            _playFab.Statistics.UpdateStatistics.Execute(points);
        }

        /// <summary>
        /// Acts only on the first login after starting in local mode; clearing the flag makes later
        /// logins do nothing here.
        /// </summary>
        private void OnLoginHandler()
        {
            if (!_useLocalData) return;
            _useLocalData = false;
            Debug.Log("Connected to internet. Check for difference.");
            // Before any cloud currency subscription is attached, so the stored local amount is
            // still the one being compared.
            CheckForDiffCurrency();
            
            if (!_lifeTimeDisposables.Contains(_playFab.UserInventory.SoftCurrency))
            {
                Debug.Log("Soft currency subscribe for cloud value.");
                _playFab.UserInventory.SoftCurrency.Subscribe(val => _userSoftCurrency.Value = val).AddTo(_lifeTimeDisposables);
            }
        }
    }
}
