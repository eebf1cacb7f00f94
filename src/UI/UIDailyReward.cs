/*
 * Runs the daily check-in reward screen. SetupDailyRewards takes a check-in result and sets each
 * day element to collected, ready or blocked. It then either enables the collect button or starts
 * a countdown to the next grant. The first time, an info panel covers the rewards until OK is
 * pressed and the informed flag is saved. Click subscriptions made in OnEnable live in a composite
 * disposable cleared in OnDisable. OnShowEnd starts the looping box shake and glow, and
 * OnHideBegin stops the tweens, timer and glow and resets the animated transforms.
 */
using System.Globalization;
using System.Threading.Tasks;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Managers;
using DG.Tweening;
using I2.Loc;
using Lean.Pool;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIDailyReward : UIBase
    {
        #region Editor Fields

        [Header("FX settings")]
        [SerializeField] float _shakeBoxDuration = 3f;
        [SerializeField] int _shakeBoxVibrato = 3;
        [SerializeField] float _shakeBoxRandomness = 90f;
        [SerializeField] Vector3 _shakeStrength;
        [SerializeField] Vector3 _endRotateValue;
        [SerializeField] float _rotateCoinDuration = 1f;

        [Space(height: 5f)]
        [SerializeField] ParticleSystem _fxGlowBox;
        [SerializeField] ParticleSystem _coinWithFx;
        
        [SerializeField] Button _collectButton;
        [SerializeField] Text _collectButtonText;
        [SerializeField] Image _neonImageOnButton;
        [SerializeField] List<UIDailyRewardElement> _dailyRewards;
        [SerializeField] Image _boxImage;
        [SerializeField] List<Sprite> _fifthDayBoxes;

        [SerializeField] Button _infoOKButton;
        [SerializeField] GameObject _rewardPanel;
        [SerializeField] GameObject _infoPanel;

        #endregion

        #region Fields

        /// <summary>
        /// Reward from the last check-in result; passed to the reward screen when the player
        /// collects.
        /// </summary>
        int _rewardAmount;
        /// <summary>
        /// Element marked ReadyToCollect; while it is non-null, SetupDailyRewards refreshes only
        /// the buttons and keeps the day states as they are. The close button and a collect both
        /// clear it.
        /// </summary>
        UIDailyRewardElement _currentReward;
        /// <summary>
        /// Mirrors the result's Eligible flag and gates OnCollectButtonClick.
        /// </summary>
        bool _canCollect;
        CUserDataManager _userData;
        /// <summary>
        /// Holds every subscription made while enabled, including the countdown's; cleared in
        /// OnDisable.
        /// </summary>
        readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        /// <summary>
        /// Interval subscription of the running countdown; disposed on hide and on disable.
        /// </summary>
        IDisposable _timer;
        readonly SerialDisposable _infoOKClick = new SerialDisposable();
        Tween _shakeTween;
        Tween _coinTween;
        /// <summary>
        /// Coin image currently spinning; remembered so OnHideBegin can reset its rotation.
        /// </summary>
        Transform _currentDayForAnimatedCoin;

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// The await comes after the subscriptions, so the buttons are wired at once while
        /// _userData stays null until the resolve completes; SetupDailyRewards and collecting both
        /// read _userData.
        /// </summary>
        async void OnEnable()
        {
            // Clearing _currentReward makes the next SetupDailyRewards rebuild the day states
            // instead of stopping early.
            CloseButton.OnClickAsObservable().Subscribe(_ =>
            {
                ShowHideFX(false);
                _currentReward = null;
            }).AddTo(_lifeTimeDisposables);
            
            _collectButton.OnClickAsObservable().Subscribe(_ =>
            {
                OnCollectButtonClick();
            }).AddTo(_lifeTimeDisposables);

            _userData = await App.Common.ResolveAsync<CUserDataManager>();
        }
        
        void OnDisable()
        {
            _timer?.Dispose();
            _lifeTimeDisposables.Clear();
        }

        #endregion

        #region UIBase

        protected override Task OnShowEnd()
        {
            ShowHideFX(true);
            // Looping with int.MaxValue keeps the shake running until OnHideBegin kills the stored
            // tween.
            _shakeTween = _boxImage.rectTransform
                .DOShakeScale(_shakeBoxDuration, _shakeStrength, _shakeBoxVibrato, _shakeBoxRandomness)
                .SetLoops(int.MaxValue);
            return Task.CompletedTask;
        }

        protected override Task OnHideBegin()
        {
            ShowHideFX(false);
            
            _timer?.Dispose();

            // Killing a tween leaves the transform where the animation stopped, so scale and coin
            // rotation are reset by hand afterwards.
            _shakeTween.Kill();
            _coinTween.Kill();
            
            _boxImage.transform.localScale = Vector3.one;
            if (_currentDayForAnimatedCoin != null)
            {
                _currentDayForAnimatedCoin.localRotation = Quaternion.identity;
            }
            
            return Task.CompletedTask;
        }
        
        #endregion

        void OnCollectButtonClick()
        {
            if (!_canCollect)
            {
                return;
            }

            // Cleared before anything else so a second click during the menu transition grants
            // nothing.
            _canCollect = false;
            
            UIManager.CloseCurrentMenu.Execute(false);
            UIManager.GetReward.ShowReward.Execute(_rewardAmount);
            
            // Range with ints excludes the upper bound, so the index is 0 to Count-1; the next
            // SetupDailyRewards uses it to pick the fifth-day box sprite.
            _userData.IndexColorOfFifthDayBox.Value = UnityEngine.Random.Range(0, _dailyRewards.Count);
            
            _userData.SaveUserData.Execute();
            
            _currentReward = null;
            
            //Disable day reward notif for green cross
            App.Common.Resolve<CPlayFabManager>().Account.CheckInResult.Value = null;
        }

        /// <summary>
        /// Needs _userData already resolved by OnEnable.
        /// </summary>
        public void SetupDailyRewards(PF_CheckInResult result)
        {
            // The reward panel is still set up below, behind the info panel, so it is ready once
            // OK is pressed.
            if (!_userData.InformedAboutDailyReward.Value)
            {
                _infoPanel.SetActive(true);
                ShowHideFX(false);
                _rewardPanel.SetActive(false);
                CloseButton.gameObject.SetActive(false);
                CurrencyPanel.SetActive(false);
                
                // Each call while uninformed replaces the OK button's handler, so only one runs.
                _infoOKClick.Disposable = _infoOKButton.OnClickAsObservable().Subscribe(_ =>
                {
                    _userData.InformedAboutDailyReward.Value = true;
                    _userData.SaveUserData.Execute();
                    _infoPanel.SetActive(false);
                    _rewardPanel.SetActive(true);
                    ShowHideFX(true);
                });
            }
            
            var streak = result.Streak;
            _canCollect = result.Eligible;
            _rewardAmount = result.Reward;
            _boxImage.sprite = _fifthDayBoxes[_userData.IndexColorOfFifthDayBox.Value];

            // Runs before the early return, so the button text and countdown refresh even when the
            // day states are kept.
            BindingButtons(result.NextGrant);
            
            if (_currentReward != null)
            {
                return;
            }

            //if zero day or has fifth day
            if ((streak == 5 && !_canCollect) || streak == 0)
            {
                foreach (var dailyReward in _dailyRewards)
                {
                    dailyReward.SetupByState(DailyRewardState.Blocked);
                }
                return;
            }

            if (_canCollect)
            {
                // For example, streak 3 and eligible: days 1 and 2 become Collected, day 3 becomes
                // ReadyToCollect and _currentReward, and day 4 onward stays Blocked.
                for (var i = 0; i < _dailyRewards.Count; i++)
                {
                    var day = i + 1;
                    if (day < streak)
                    {
                        _dailyRewards[i].SetupByState(DailyRewardState.Collected);
                    }
                    else if (day == streak)
                    {
                        _currentReward = _dailyRewards[i];
                        _dailyRewards[i].SetupByState(DailyRewardState.ReadyToCollect);
                    }
                    else
                    {
                        _dailyRewards[i].SetupByState(DailyRewardState.Blocked);
                    }
                }
            }
            else
            {
                // For example, streak 3 and not eligible: days 1 to 3 are Collected and the rest
                // Blocked; SetDayForCoinFx(3) then uses index 3, which is day 4.
                for (var i = 0; i < _dailyRewards.Count; i++)
                {
                    var day = i + 1;
                    var state = day <= streak ? DailyRewardState.Collected : DailyRewardState.Blocked;
                    _dailyRewards[i].SetupByState(state);
                }

                SetDayForCoinFx(streak);
            }
        }

        void BindingButtons(string nextGrant)
        {
            // While a reward can be collected, the close button is hidden and the collect button
            // is live with its glow; otherwise the button shows the countdown.
            CloseButton.gameObject.SetActive(!_canCollect);
            _collectButton.interactable = _canCollect;
            _neonImageOnButton.enabled = _canCollect;
            
            if (_canCollect)
            {
                _collectButtonText.text = LocalizationManager.GetTranslation("Лист1/STR_COLLECT");
                return;
            }

            BindTimerToNextReward(nextGrant);
        }

        void SaveTimestamp()
        {
            _userData.Timestamp.Value = App.Miscellaneous.ConvertDateTimeToUnixTimestamp(DateTime.Now).ToString(CultureInfo.InvariantCulture);
            _userData.SaveUserData.Execute();
        }

        void RunTimer(TimeSpan diff)
        {
            // ReactiveProperty emits its current value on subscribe, so the text shows the
            // starting time at once, then drops one second per tick.
            var timer = new ReactiveProperty<TimeSpan>(diff);
            _timer = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe((_) =>
            {
                timer.Value -= TimeSpan.FromSeconds(1);
            }).AddTo(_lifeTimeDisposables);

            timer.Subscribe((TimeSpan val) =>
            {
                // Only hours, minutes and seconds are formatted, so whole days are not shown: 1
                // day 2 h 5 min 9 s reads "02:05:09".
                _collectButtonText.text = $"{val.Hours:D2}:{val.Minutes:D2}:{val.Seconds:D2}";
            }).AddTo(_lifeTimeDisposables);
        }

        void BindTimerToNextReward(string nextGrant)
        {
            var dt = App.Miscellaneous.UnixTimestampToDateTime(nextGrant);
            
            // The time left is the next-grant time minus the current time in UTC.
            var currentTime = DateTime.Now.ToUniversalTime();
            var diff = dt - currentTime;
            
            RunTimer(diff);
        }

        void ShowHideFX(bool show)
        {
            // Hiding deactivates the glow object; showing reactivates it and calls Play to restart
            // the particles.
            _fxGlowBox.gameObject.SetActive(show);
            if (show)
            {
                _fxGlowBox.Play();
            }
        }

        /// <summary>
        /// Parents the looping coin effect to the given element and spins that element's coin
        /// image. Negative days and fifth-day elements are skipped. Incremental loops add rotation
        /// on each pass instead of jumping back.
        /// </summary>
        void SetDayForCoinFx(int day)
        {
            if (day < 0)
            {
                return;
            }
            
            if (_dailyRewards[day].IsFifthDay)
            {
                return;
            }
            
            _coinWithFx.transform.SetParent(_dailyRewards[day].transform);
            _coinWithFx.transform.localPosition = _dailyRewards[day].CoinImage.transform.localPosition;
            _currentDayForAnimatedCoin = _dailyRewards[day].CoinImage.rectTransform;
            _coinTween = _currentDayForAnimatedCoin
                .DORotate(_endRotateValue, _rotateCoinDuration, RotateMode.FastBeyond360)
                .SetLoops(int.MaxValue, LoopType.Incremental);
        }
    }
}
