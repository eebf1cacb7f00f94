/*
 * Shows the local player's level number and a progress bar toward the next level, driven by the
 * player's reactive Points, Level and SkinType. BindingInfo resolves the player manager
 * asynchronously and subscribes. ClearDisposables ends all three subscriptions. A level change
 * rebuilds the bar's span from the configured level thresholds. A points change refills the bar
 * against that span. The last configured level hides the bar.
 */
using System;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIPlayerInfo : MonoBehaviour
    {
        [SerializeField] private Text _playerLevelText;
        [SerializeField] private Image _progressBackImage;
        [SerializeField] private Image _progressFillImage;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        
        /// <summary>
        /// Span state: _pointsStarted is the threshold of the current level and _pointsDelta is the
        /// width up to the next one. ShowProgress divides by _pointsDelta.
        /// </summary>
        private int _pointsForNextLvl;
        private int _pointsDelta;
        private int _pointsStarted;

        /// <summary>
        /// Latest points value, kept so a new span can be redrawn without waiting for the next
        /// points change.
        /// </summary>
        private int _lastPoints;
        private int _level;

        private CConfig _settings;

        public async void BindingInfo()
        {
            var playerM = await App.Common.ResolveAsync<CPlayerManager>();
            var selfPlayer = playerM.SelfPlayer.Value;

            // Must be set before the Level subscription below, because subscribing fires SetLevel
            // at once and SetLevel reads the config.
            _settings = App.Common.Resolve<CConfig>();
            
            // Points is subscribed before Level, so _lastPoints already holds the current value
            // when SetLevel redraws with it.
            selfPlayer.Points.Subscribe(ShowProgress)
                .AddTo(_disposables);
            
            selfPlayer.Level.Subscribe(SetLevel)
                .AddTo(_disposables);
            
            // A skin change resets progress to count from zero toward the next level's
            // threshold.
            selfPlayer.SkinType.Subscribe(_ => SetPointsForFirstLvlUp())
                .AddTo(_disposables);
        }
        
        public void ClearDisposables()
        {
            _disposables.Clear();
        }
        
        private void SetPointsToNextLevel(int currentLvlPoints, int nextLvlPoints, bool maxLvl = false)
        {
            // At max level both bar images are disabled. ShowProgress then only records points,
            // because it returns early while the fill image is disabled.
            if (maxLvl)
            {
                _progressBackImage.enabled = false;
                _progressFillImage.enabled = false;
                return;
            }
            _pointsForNextLvl = nextLvlPoints;
            _pointsStarted = currentLvlPoints;
            
            _pointsDelta = _pointsForNextLvl - currentLvlPoints;
            // The points are shown against the new span at once, not only at their next change.
            ShowProgress(_lastPoints);
        }

        private void ShowProgress(int points)
        {
            _lastPoints = points;
            if (!_progressFillImage.enabled)
            {
                return;
            }

            // Points below the level's threshold are clamped to an empty bar. Example: start 100,
            // next 300, points 200 gives delta 100 over a span of 200, so 50 percent and a fill of
            // 0.5.
            var delta = points - _pointsStarted;
            if (delta < 0)
            {
                delta = 0;
            }
            
            var currentProgress = (delta * 100f) / _pointsDelta;
            _progressFillImage.fillAmount = currentProgress / 100;
        }
        
        private void SetLevel(int level)
        {
            _level = level;
            // Levels are zero-based internally but shown from 1.
            _playerLevelText.text = (level + 1).ToString();
            
            // Only a level that has a following entry in Levels gets a span; the last entry is
            // treated as max level.
            if (level < _settings.Core.PlayersConfig.Levels.Length - 1)
            {
                SetPointsToNextLevel(_settings.Core.PlayersConfig.Levels[level].Points,
                    _settings.Core.PlayersConfig.Levels[level + 1].Points);
            }
            else
            {
                SetPointsToNextLevel(0, 0, true);
            }
        }
        
        private void SetPointsForFirstLvlUp()
        {
            // Unlike SetPointsToNextLevel, this does not redraw, so the new span from zero shows
            // on the next points change.
            _pointsStarted = 0;
            _pointsForNextLvl = _settings.Core.PlayersConfig.Levels[_level + 1].Points;
            _pointsDelta = _pointsForNextLvl;
        }
    }
}
