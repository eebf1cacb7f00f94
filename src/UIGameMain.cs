/*
 * Runs the in-match HUD: the score or food-percentage readout, the match timer, the start and end
 * countdowns, panel switching on each match state, markers for the other players, debuff icons,
 * the respawn panel and the apocalypse banner. OnEnable resolves its services and makes
 * subscriptions that last until OnDisable. OnShowBegin binds everything else to the match's State
 * and RemainingTicks, and OnHideEnd drops those bindings. OnShowBegin reads _userData and _config,
 * so the awaits in OnEnable must have finished before the screen is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.UI;
using Common;
using DG.Tweening;
using I2.Loc;
using Lean.Pool;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SyvaNix.WelraTro
{
    public class UIGameMain : UIBase
    {
        [SerializeField] private Image _backImageForRespawn;
        [SerializeField] private GameObject _topPanel;
        [SerializeField] private GameObject _preparePanel;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Text _pointsText;
        [SerializeField] private Text _timeText;
        [SerializeField] private UIRespawn _uiRespawn;
        [SerializeField] private Transform _debuffPanel;
        [SerializeField] private GameObject _debuffPrefab;
        [SerializeField] private Image _apocalypseImage;
        [FormerlySerializedAs("_countdownText")] [SerializeField] private Text _startCountdownText;
        [SerializeField] private Text _endCountdownText;
        [SerializeField] private Animation _fingerAnim;
        [SerializeField] private UIBotInfo _botInfoPrefab;

        private CMain _mainManager;
        /// <summary>
        /// Resolved on the first show and reused on later shows.
        /// </summary>
        private CMatchManager _match;
        private CConfig _config;
        private CUserDataManager _userData;

        /// <summary>
        /// Null means no player markers exist. BindingBotInfos builds the list once per match, and
        /// OnMatchEnded destroys the markers and sets it back to null.
        /// </summary>
        private List<UIBotInfo> _botInfos;
        /// <summary>
        /// Holds at most one live icon per DebuffEnum value, because Debuff looks an icon up by
        /// type before spawning one.
        /// </summary>
        private List<UIDebuff> _debuffs = new List<UIDebuff>();

        /// <summary>
        /// Subscriptions are split by how long they live: lifetime ones end in OnDisable, showtime
        /// ones in OnHideEnd, and debuff ones when the next StartCountdown rebinds them or in
        /// OnDisable.
        /// </summary>
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        private readonly CompositeDisposable _showtimeDisposables = new CompositeDisposable();
        private readonly CompositeDisposable _debuffDisposables = new CompositeDisposable();

        /// <summary>
        /// Each subscription is made right after the service it needs arrives, so a match end or
        /// click that comes before the next await finishes is still handled.
        /// </summary>
        private async void OnEnable()
        {
            _mainManager = await App.Common.ResolveAsync<CMain>();
            _mainManager.GameScenarios.MatchEnded
                .Subscribe(_ => OnMatchEnded())
                .AddTo(_lifetimeDisposables);

            _config = await App.Common.ResolveAsync<CConfig>();
            _settingsButton.OnClickAsObservable()
                .Subscribe(_ => OnSettingsButtonClick())
                .AddTo(_lifetimeDisposables);

            _userData = await App.Common.ResolveAsync<CUserDataManager>();
        }

        protected override async Task OnShowBegin()
        {
            _apocalypseImage.gameObject.SetActive(false);
            _uiRespawn.ToggleVisibilityRespawnBlock(true);
            UIManager.ToggleBackgroundVisibility.Execute(false);
            // The player is read once per show, and every binding below keeps this instance.
            var player = App.Common.Resolve<CPlayerManager>().SelfPlayer.Value;
            if (_match == null)
                _match = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();

            // The default mode shows raw points and Single shows a percentage. Any other mode
            // leaves the text untouched.
            if (_userData.SelectedMode.Value == default(GameModes))
                player.Points.SubscribeToText(_pointsText)
                    .AddTo(_showtimeDisposables);
            else if (_userData.SelectedMode.Value == GameModes.Single)
            {
                // Percentage of the match's food eaten, e.g. 30 of 200 gives "15.0%". The cast
                // makes the division floating-point. Like the points binding, it is per show.
                player.FoodEaten
                    .Subscribe(val =>
                        _pointsText.text =
                            string.Format("{0:F1}%", (float) val / _match.AllFoods.Count * 100f))
                    .AddTo(_showtimeDisposables);
            }

            // StartCountdown has three separate subscriptions, all per show.
            _match.State
                .Where(s => s == MatchState.StartCountdown)
                .Subscribe(_ => BindingBotInfos(player))
                .AddTo(_showtimeDisposables);

            _match.State
                .Where(state => state == MatchState.StartCountdown)
                .Subscribe(_ => PlayerDebuffsSubscribe(player))
                .AddTo(_showtimeDisposables);

            _match.State
                .Where(state => state == MatchState.StartCountdown)
                .Subscribe(_ =>
                {
                    // On entering the countdown, the respawn backdrop and prepare panel come up
                    // with the finger hint, and the match HUD and respawn panel go away.
                    _backImageForRespawn.enabled = true;
                    _endCountdownText.gameObject.SetActive(false);
                    _preparePanel.SetActive(true);
                    _fingerAnim.Play();

                    if (_topPanel.activeInHierarchy) _topPanel.SetActive(false);
                    if (_uiRespawn.gameObject.activeInHierarchy) _uiRespawn.gameObject.SetActive(false);
                })
                .AddTo(_showtimeDisposables);

            _match.State
                .Where(state => state == MatchState.Game)
                .Subscribe(_ =>
                {
                    // The backdrop stays only if the respawn panel is still open.
                    _backImageForRespawn.enabled = _uiRespawn.gameObject.activeSelf;
                    _preparePanel.SetActive(false);
                    _topPanel.SetActive(true);
                    SetMatchTime();
                })
                .AddTo(_showtimeDisposables);

            _match.State
                .Where(state => state == MatchState.EndCountdown)
                .Subscribe(_ =>
                {
                    _endCountdownText.gameObject.SetActive(true);
                    SetCountdownText(false);
                })
                .AddTo(_showtimeDisposables);

            // This local is captured by the tick handler below, so each show counts down again
            // from PrepareTime. For example, 3 shows "3" and then 2, 1, 0 over three ticks. It
            // counts ticks, whatever their values are.
            int startCountdownLeft = _config.Core.PrepareTime;
            _startCountdownText.text = startCountdownLeft.ToString();

            _match.RemainingTicks
                .Where(_ => _match.State.Value == MatchState.StartCountdown)
                .Subscribe(_ =>
                {
                    startCountdownLeft--;
                    _startCountdownText.text = startCountdownLeft.ToString();
                })
                .AddTo(_showtimeDisposables);

            // The >= relies on the enum order, so Game and every state declared after it keep the
            // timer updated.
            _match.RemainingTicks
                .Where(_ => _match.State.Value >= MatchState.Game)
                .Subscribe(_ => SetMatchTime())
                .AddTo(_showtimeDisposables);

            _match.RemainingTicks
                .Where(_ => _match.State.Value == MatchState.EndCountdown)
                .Subscribe(tick =>
                {
                    // Tick 0 switches to the large "time is over" layout, and any other tick shows
                    // the remaining count.
                    if (tick == 0)
                        SetCountdownText(true);
                    else
                        _endCountdownText.text = tick.ToString();

                })
                .AddTo(_showtimeDisposables);
        }

        /// <summary>
        /// Switches the end-countdown text between two layouts. The large upper number is set when
        /// EndCountdown begins, and the smaller lower translated message appears at the last tick.
        /// </summary>
        private void SetCountdownText(bool timeIsOver)
        {
            if (timeIsOver)
            {
                _endCountdownText.alignment = TextAnchor.LowerCenter;
                _endCountdownText.fontSize = 100;
                _endCountdownText.text = LocalizationManager.GetTranslation("Лист1/STR_TIME_IS_OVER");
            }
            else
            {
                _endCountdownText.alignment = TextAnchor.UpperCenter;
                _endCountdownText.fontSize = 200;
                // Before the first tick arrives, the configured start value is shown.
                _endCountdownText.text = _config.Core.EndCountdownTime.ToString();
            }
        }

        private void SetMatchTime()
        {
            var ticks = _match.RemainingTicks.Value;
            // Divides by 60 to get minutes and seconds, so 125 ticks gives "02 : 05".
            _timeText.text = string.Format("{0:D2} : {1:D2}", ticks / 60, ticks % 60);
        }

        protected override Task OnHideEnd()
        {
            // Clear disposes every showtime subscription but keeps the container usable, so the
            // next OnShowBegin can add to it again.
            _showtimeDisposables.Clear();
            return Task.CompletedTask;
        }

        private void OnDisable()
        {
            // Debuff subscriptions end here as well, because hiding the screen does not stop them.
            _lifetimeDisposables.Clear();
            _debuffDisposables.Clear();
        }

        private void OnSettingsButtonClick()
        {
            // The respawn block is hidden before the current menu is swapped for settings.
            _uiRespawn.ToggleVisibilityRespawnBlock(false);
            UIManager.HideCurrentMenu.Execute();
            UIManager.ShowSettings.Execute(true);
        }

        public void ShowRespawn(Components.PlayerInfoComponent killer)
        {
            // The panel is activated before BingLogic gets the configured respawn time and before
            // the killer is set.
            _uiRespawn.gameObject.SetActive(true);
            _uiRespawn.BingLogic(_config.Core.RespawnTime);
            _uiRespawn.SetKiller(killer);
        }

        private void OnMatchEnded()
        {
            // The markers are destroyed and the list is reset, so the guard in BindingBotInfos
            // lets the next match build them again.
            _uiRespawn.ForceCloseRespawn();
            if (_botInfos != null)
            {
                foreach (var info in _botInfos)
                {
                    Destroy(info.gameObject);
                }

                _botInfos = null;
            }
        }

        /// <summary>
        /// Async void, so callers return at once. The image fades in over 0.5 s while scaling from
        /// 0.1 to full size over 0.6 s on the configured curve. It holds for 5 s, then fades out
        /// over 0.5 s and deactivates when that tween completes.
        /// </summary>
        public async void ShowApocalypse()
        {
            _apocalypseImage.gameObject.SetActive(true);
            _apocalypseImage.DOFade(1, 0.5f);

            _apocalypseImage.transform.localScale = .1f * Vector3.one;
            _apocalypseImage.transform.DOScale(Vector3.one, .6f)
                .SetEase(_config.View.ApocalypseWritingEasingCurve);
            await TimeSpan.FromSeconds(5);
            _apocalypseImage
                .DOFade(0, 0.5f)
                .OnComplete(() => _apocalypseImage.gameObject.SetActive(false));
        }

        private void BindingBotInfos(Components.PlayerInfoComponent player)
        {
            // StartCountdown can fire again during the same match, and this guard keeps the
            // markers from being duplicated.
            if (_botInfos != null)
                return;
            var topPanelRect = _topPanel.transform as RectTransform;

            // The top panel's height plus its distance from its anchor. For example, a height of
            // 120 at y −30 gives 150, and every marker receives this value.
            float offset = topPanelRect.sizeDelta.y + Mathf.Abs(topPanelRect.anchoredPosition.y);
            _botInfos = new List<UIBotInfo>();
            
            // Iterates over a copy of the player list and skips the local player, so there is one
            // marker for each other player.
            foreach (var info in _match.AllPlayers.ToList())
            {
                if (info == player)
                    continue;
                var botInfo = Instantiate(_botInfoPrefab, Vector3.zero, Quaternion.identity);
                // After parenting under the shared holder, the local transform is reset so the
                // marker starts at the holder's origin at unit scale.
                botInfo.transform.SetParent(UIManager.BotInfosHolder.Value);
                botInfo.transform.localPosition = Vector3.zero;
                botInfo.transform.localRotation = Quaternion.identity;
                botInfo.transform.localScale = Vector3.one;
                botInfo.BindingInfo(info, player.transform, offset);
                _botInfos.Add(botInfo);
            }
        }

        private void PlayerDebuffsSubscribe(Components.PlayerInfoComponent player)
        {
            // These are not in the per-show set, so they outlive hiding the screen; each
            // StartCountdown replaces the ones before.
            _debuffDisposables.Clear();
            player.IsPoisoned.Subscribe(val => { Debuff(val, DebuffEnum.Poison); }).AddTo(_debuffDisposables);
            player.IsSpeedBoosted.Subscribe(val => { Debuff(val, DebuffEnum.Energy); }).AddTo(_debuffDisposables);
            player.IsOnFire.Subscribe(val => { Debuff(val, DebuffEnum.Fire); }).AddTo(_debuffDisposables);
            player.IsSlowedByFog.Subscribe(val => { Debuff(val, DebuffEnum.Snow); }).AddTo(_debuffDisposables);
        }

        private void Debuff(bool val, DebuffEnum debuffType)
        {
            // Find returns null when no icon of this type exists. So true with an icon already
            // present, or false with none, changes nothing.
            var debuff = _debuffs.Find(d => d.DebuffType == debuffType);
            //появился
            if (debuff == null & val)
            {
                // The icon is taken from the pool under the debuff panel and tagged with its type,
                // so later lookups can find it.
                debuff = LeanPool
                    .Spawn(_debuffPrefab, Vector3.zero, Quaternion.identity, _debuffPanel)
                    .GetComponent<UIDebuff>();
                debuff.BindingDebuff(debuffType);
                _debuffs.Add(debuff);
            }
            //исчез
            else if (val == false && debuff)
            {
                // The icon's effects are stopped before it leaves the list and goes back to the
                // pool.
                debuff.StopEffects();
                _debuffs.Remove(debuff);
                LeanPool.Despawn(debuff.gameObject);
            }
        }
    }
}
