/*
 * Displays a leaderboard with daily, weekly and monthly tabs, built from cloud data as pooled row
 * objects. On show it asks the network manager to refresh the connection status under a loading
 * popup and waits for a result. If the player is online and logged in, it subscribes to the
 * leaders and around-player streams and requests the daily board. Each tab request clears the
 * rows, starts the dot animation and sends a fetch; the leaders stream then fills the rows. If the
 * player is not among the leaders, a second section is added below a delimiter. The shared
 * `_getProcess` flag locks the tabs while a load runs.
 */
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Managers;
using Lean.Pool;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UILeaderboardMenu : UIBase
    {
        [SerializeField] private GameObject _leaderboardElementPrefab = null;
        [SerializeField] private Toggle _dailyToggle = null;
        [SerializeField] private Toggle _weeklyToggle = null;
        [SerializeField] private Toggle _monthlyToggle = null;
        [SerializeField] private Transform _content = null;
        [SerializeField] private CanvasGroup _contentCanvasGroup = null;
        [SerializeField] private RectTransform _viewport = null;
        [SerializeField] private RectTransform _aroundPlayerContent = null;
        [SerializeField] private Text _statusText = null;
        [SerializeField] private float _viewportDefaultSizeY = 792f;
        [SerializeField] private float _viewportSizeYWithDelimiter = 396f;

        private bool _inited = false;
        private bool _closeButtonClicked = false;
        private int _playerIndex = 0;

        private List<UILeaderboardElement> _leaderboardElems = null;
        private List<UILeaderboardElement> _leaderboardElemsAroundPlayer = null;
        private List<PlayerLeaderboardEntry> _leaderboardAroundPlayer = null;

        private readonly BoolReactiveProperty _getProcess = new BoolReactiveProperty(false);

        private StatisticNameEnum _currentResetFreq;

        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        private readonly CompositeDisposable _showtimeDisposables = new CompositeDisposable();

        private IDisposable _waitLeaders;
        private IDisposable _dotProcess;

        private CPlayFabManager _playFab;

        private async void OnEnable()
        {
            // These subscriptions go into `_lifeTimeDisposables`, which `OnDisable` clears, so
            // each enable starts with exactly one subscription per toggle.
            _dailyToggle.OnValueChangedAsObservable().Subscribe(OnDailyToggle).AddTo(_lifeTimeDisposables);
            _weeklyToggle.OnValueChangedAsObservable().Subscribe(OnWeeklyToggle).AddTo(_lifeTimeDisposables);
            _monthlyToggle.OnValueChangedAsObservable().Subscribe(OnMonthlyToggle).AddTo(_lifeTimeDisposables);
            // A UniRx reactive property sends its current value on subscribe, so this first runs
            // with false: tabs unlocked and content fully visible. While loading, the content is
            // hidden by alpha 0.
            _getProcess.Subscribe(val =>
            {
                ToggleComponents(val);
                _contentCanvasGroup.alpha = val ? 0 : 1;
            }).AddTo(_lifeTimeDisposables);

            // `_playFab` is only set once this await completes; every later method reads it.
            _playFab = await App.Common.ResolveAsync<CPlayFabManager>();
        }

        private void OnDisable()
        {
            _waitLeaders?.Dispose();
            _dotProcess?.Dispose();
            _lifeTimeDisposables.Clear();
            _showtimeDisposables.Clear();
        }

        protected override async Task OnShowBegin()
        {
            _closeButtonClicked = false;
            // `_inited` only turns true here, so the toggle handlers ignore value changes until
            // the menu has been shown once.
            if (!_inited)
                _inited = true;

            var networkManager = App.Common.Resolve<CNetworkManager>();
            var config = App.Common.Resolve<CConfig>();
            var uIManager = App.Common.Resolve<CUIManager>();

            networkManager.UpdateConnectionStatus.Execute(config.Core.CheckOnOpenWindowTimeout);
            uIManager.ShowPopup.Execute(PopupType.LoadingProcess);
            ToggleComponents(true);

            // Waits for the first status whose underlying value is above zero, then closes the
            // loading popup.
            await networkManager.InternetStatus.Where(val => (int)val > 0).First();
            uIManager.ClosePopup.Execute();

            if (networkManager.InternetStatus.Value == NetworkManager.InternetStatus.Connected && _playFab.IsLogged)
            {
                // The stream subscriptions live only for this showing; `OnHideEnd` clears
                // `_showtimeDisposables`.
                _playFab.Leaderboard.Leaders.Subscribe(GetAndFillLeaderboardFromCloud).AddTo(_showtimeDisposables);
                _playFab.Leaderboard.LeadersAroundPlayer.Subscribe(GetLeadersAroundPlayerFromCloud).AddTo(_showtimeDisposables);
                ToggleComponents(false);
            }

            // Opens on the daily board. This also sets the no-connection text, left shown with the
            // toggles locked, when the player is not logged in or offline.
            if (LoggedInPlayFab())
                OnDailyToggle(true);
        }

        protected override Task OnHideBegin()
        {
            // Setting this to false ends the dot loop in `DotProcess` and unlocks the tabs.
            _getProcess.Value = false;

            // This is set before the toggles are reset, so forcing daily back on does not trigger
            // a new fetch through `OnDailyToggle`.
            _closeButtonClicked = true;
            _dailyToggle.isOn = true;
            _weeklyToggle.isOn = false;
            _monthlyToggle.isOn = false;

            return Task.CompletedTask;
        }

        protected override Task OnHideEnd()
        {
            // Stops any pending around-player wait and the dot animation before the rows are
            // returned to the pool.
            _waitLeaders?.Dispose();
            _dotProcess?.Dispose();
            _showtimeDisposables.Clear();

            ClearLeaderboard();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true only when logged in and connected. Otherwise it writes the localized
        /// no-connection text to the status label as a side effect.
        /// </summary>
        private bool LoggedInPlayFab()
        {
            var networkManager = App.Common.Resolve<CNetworkManager>();
            
            if (_playFab.IsLogged && networkManager.InternetStatus.Value == NetworkManager.InternetStatus.Connected)
                return true;
            else
            {
                _statusText.text = I2.Loc.LocalizationManager.GetTranslation("Лист1/STR_NO_INTERNET_CONNECTION");
                return false;
            }
        }

        private void OnDailyToggle(bool val)
        {
            // Only reacts to a toggle turning on, after the first show, and not while the menu is
            // closing. The weekly and monthly handlers use the same guard.
            if (!_inited || !val || _closeButtonClicked)
                return;

            GetLeadersByResetFreq(StatisticNameEnum.Daily_Points);
        }

        private void OnWeeklyToggle(bool val)
        {
            if (!_inited || !val || _closeButtonClicked)
                return;

            GetLeadersByResetFreq(StatisticNameEnum.Weekly_Points);
        }

        private void OnMonthlyToggle(bool val)
        {
            if (!_inited || !val || _closeButtonClicked)
                return;

            GetLeadersByResetFreq(StatisticNameEnum.Monthly_Points);
        }

        /// <summary>
        /// Clearing also drops the cached around-player list, so a later `WaitBoardAroundPlayer`
        /// waits for data that matches this board. `_currentResetFreq` is kept for the follow-up
        /// around-player request.
        /// </summary>
        private void GetLeadersByResetFreq(StatisticNameEnum statName)
        {
            ClearLeaderboard();
            // `DotProcess` sets `_getProcess` to true, which locks the tabs until the result
            // arrives.
            _dotProcess = Observable.FromCoroutine(DotProcess).Subscribe();
            _currentResetFreq = statName;

            _playFab.Leaderboard.GetLeaderboard.Execute(statName);
        }

        private void GetAndFillLeaderboardFromCloud(List<PlayerLeaderboardEntry> leaderboard)
        {
            // Results that arrive after the menu has started hiding are dropped.
            if (leaderboard == null || State != VisbilityStates.Shown)
                return;

            if (leaderboard.Count == 0)
            {
                // An empty board just ends the loading state and spawns no rows.
                _getProcess.Value = false;
                return;
            }
            else
                _leaderboardElems = new List<UILeaderboardElement>();

            for (int i = 0, j = leaderboard.Count; i < j; i++)
            {
                var entry = leaderboard[i];
                GameObject leaderboardElem = LeanPool.Spawn(_leaderboardElementPrefab, Vector3.zero, Quaternion.identity, _content);
                var element = leaderboardElem.GetComponent<UILeaderboardElement>();

                // `Position` is zero-based and shown plus one, so an entry at Position 0 appears
                // as rank 1. The last argument marks the player's own row.
                element.SetElement(entry.Position + 1, GetEntryName(entry), 
                    entry.StatValue, GetEntryCrest(entry), entry.PlayFabId == _playFab.PlayFabID.Value);
                _leaderboardElems.Add(element);
            }

            // `OffStroke` is applied to the final row of the list.
            _leaderboardElems.LastOrDefault()?.OffStroke();

            // If the player is not in the main list, their neighbourhood is requested. The
            // coroutine polls until `GetLeadersAroundPlayerFromCloud` stores the list, then builds
            // the lower section.
            if (leaderboard.Find(p => p.PlayFabId == _playFab.PlayFabID.Value) == null)
            {
                _playFab.Leaderboard.GetLeaderboardAroundPlayer.Execute(_currentResetFreq);

                _waitLeaders = Observable.FromCoroutine(WaitBoardAroundPlayer)
                    .Subscribe(_ => FillElemsWithDelimiter());
            }
            else
            {
                _getProcess.Value = false;
                // The player is already visible, so the viewport keeps its full default height.
                SetViewportSize(false);
            }
        }

        private void SetViewportSize(bool withDelimiter)
        {
            // Only the height changes. With the default values, 792 shrinks to 396 to leave room
            // for the around-player section.
            _viewport.sizeDelta = withDelimiter ? new Vector2(_viewport.sizeDelta.x, _viewportSizeYWithDelimiter) : new Vector2(_viewport.sizeDelta.x, _viewportDefaultSizeY);
        }

        private void FillElemsWithDelimiter()
        {         
            _getProcess.Value = false;
            int prevPosition = -1;

            _leaderboardElemsAroundPlayer = new List<UILeaderboardElement>();

            // If there are no neighbours, or the last one has a StatValue of 0, no section is
            // built. Loading has already ended above.
            if (_leaderboardAroundPlayer.Count == 0 || _leaderboardAroundPlayer.Last().StatValue == 0)
            {
                SetViewportSize(false);
                return;
            }
            else
                SetViewportSize(true);

            // The loop runs Count + 1 times. Index 0 is the delimiter and index i shows entry i -
            // 1, so 3 neighbours give 4 rows.
            for (int i = 0; i <= _leaderboardAroundPlayer.Count; i++)
            {
                GameObject leaderboardElem = LeanPool.Spawn(_leaderboardElementPrefab, Vector3.zero, Quaternion.identity, _aroundPlayerContent);
                var element = leaderboardElem.GetComponent<UILeaderboardElement>();

                if (i == 0)
                    element.SetAsDelimiter();
                else
                {
                    if (i == 1)
                        prevPosition = _leaderboardAroundPlayer[i - 1].Position + 1;

                    var entry = _leaderboardAroundPlayer[i - 1];
                    element.SetElement(entry.Position + 1, GetEntryName(entry), entry.StatValue, GetEntryCrest(entry), entry.PlayFabId == _playFab.PlayFabID.Value);
                }
                _leaderboardElemsAroundPlayer.Add(element);
            }

            _leaderboardElemsAroundPlayer.LastOrDefault()?.OffStroke();

            // If a main-list row already shows that rank, the two sections overlap, so the last
            // main row is removed. `Find` returns null, which converts to false, when there is no
            // match.
            if (_leaderboardElems.Find(e => e.EntryPosition == prevPosition))
                DespawnLastEntry();
        }

        private void DespawnLastEntry()
        {
            // Returns the last main row to the pool, then reapplies `OffStroke` to the new last
            // row.
            var lastElem = _leaderboardElems.LastOrDefault();
            LeanPool.Despawn(lastElem);
            _leaderboardElems.Remove(lastElem);
            _leaderboardElems.LastOrDefault()?.OffStroke();
        }

        private string GetEntryName(PlayerLeaderboardEntry entry)
        {
            // A null or empty display name falls back to the fixed label "Player".
            if (!string.IsNullOrEmpty(entry.DisplayName))
                return entry.DisplayName;
            else
                return "Player";
        }

        private string GetEntryCrest(PlayerLeaderboardEntry entry)
        {
            // Uses the first profile tag with its first 11 characters cut off, or "C01" when there
            // are no tags. `entry.Profile` must not be null.
            if (entry.Profile.Tags != null && entry.Profile.Tags.Count > 0)
                return entry.Profile.Tags[0].TagValue.Substring(11);
            else
                return "C01";
        }

        private void ClearLeaderboard()
        {
            // Every list is null-checked, so this can be called repeatedly, including before any
            // board has loaded.
            if (_leaderboardElems != null)
            {
                foreach (var elem in _leaderboardElems)
                    LeanPool.Despawn(elem.gameObject);

                _leaderboardElems.Clear();
                _leaderboardElems = null;
            }

            if (_leaderboardElemsAroundPlayer != null)
            {
                foreach (var elem in _leaderboardElemsAroundPlayer)
                    LeanPool.Despawn(elem);

                _leaderboardElemsAroundPlayer.Clear();
                _leaderboardElemsAroundPlayer = null;
            }

            // Nulling the cached list makes `WaitBoardAroundPlayer` wait for a fresh delivery.
            if (_leaderboardAroundPlayer != null)
            {
                _leaderboardAroundPlayer.Clear();
                _leaderboardAroundPlayer = null;
            }

        }

        private void GetLeadersAroundPlayerFromCloud(List<PlayerLeaderboardEntry> leadersAroundPlayer)
        {
            // A null delivery keeps the current value.
            if (leadersAroundPlayer == null)
                return;

            _leaderboardAroundPlayer = leadersAroundPlayer;
        }

        private IEnumerator WaitBoardAroundPlayer()
        {
            // Checks once per frame until the around-player list is set.
            while (_leaderboardAroundPlayer == null)
                yield return null;
        }

        private IEnumerator DotProcess()
        {
            // If a load is already marked in progress, this exits at once and leaves the running
            // animation in place.
            if (_getProcess.Value)
                yield break;

            _getProcess.Value = true;

            // Cycles through four dot stages at 0.25 s each, one second per cycle, until hiding or
            // a finished load sets the flag to false.
            while (_getProcess.Value)
            {
                _statusText.text = string.Empty;
                yield return new WaitForSeconds(0.25f);
                _statusText.text = ".";
                yield return new WaitForSeconds(0.25f);
                _statusText.text = ". .";
                yield return new WaitForSeconds(0.25f);
                _statusText.text = ". . .";
                yield return new WaitForSeconds(0.25f);
            }
        }

        private void ToggleComponents(bool getProcess)
        {
            // The status text is visible only while loading, and the tabs are locked for the same
            // period.
            _statusText.enabled = getProcess;
            _dailyToggle.interactable = !getProcess;
            _weeklyToggle.interactable = !getProcess;
            _monthlyToggle.interactable = !getProcess;
        }
    }
}
