/*
 * Moves each living player up or down one level every frame by comparing its points with the
 * thresholds in the configured level table. Each change raises OnAnyPlayerLevelChanged. Checking
 * starts only after the match manager has been resolved asynchronously.
 */
using UnityEngine;
using UniRx;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Components;

namespace SyvaNix.WelraTro.Systems
{
    public class LevelUpSystem : MonoBehaviour
    {
        private CConfig        _config;
        private CMatchManager _match;
        private CompositeDisposable _disposables = new CompositeDisposable();

        private async void OnEnable()
        {
            _config = App.Common.Resolve<CConfig>();
            _match = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();
            Observable.EveryUpdate().Subscribe(_ => CheckLevels()).AddTo(_disposables);
        }
        private void OnDisable()
        {
            _disposables.Clear();
        }

        private void CheckLevels()
        {
            foreach (var p in _match.AllPlayers)
            {
                if (p.IsAlive.Value)
                {
                    // Only one step is taken per frame. With thresholds 0, 10 and 25, a level-0
                    // player holding 30 points reaches level 1 this frame and level 2 on the next.
                    // Level 0 is never lowered, and the top level is never raised.
                    if (p.Level.Value < _config.Core.PlayersConfig.Levels.Length - 1
                      && p.Points.Value >= _config.Core.PlayersConfig.Levels[p.Level.Value + 1].Points)
                    {
                        MakeLevelUp(p);
                    }
                    else if (p.Points.Value < _config.Core.PlayersConfig.Levels[p.Level.Value].Points
                      && p.Level.Value > 0)
                    {
                        MakeLevelDown(p);
                    }
                }
            }
        }


        private void MakeLevelUp(PlayerInfoComponent player)
        {
            player.Level.Value++;
            App.SharedEvents.OnAnyPlayerLevelChanged.Execute();
        }

        private void MakeLevelDown(PlayerInfoComponent player)
        {
            player.Level.Value--;
            App.SharedEvents.OnAnyPlayerLevelChanged.Execute();
        }
    }
}
