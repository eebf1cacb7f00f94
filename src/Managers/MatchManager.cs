/*
 * Runs a timed match and turns its end state into ranked results. OnEnable wires the CMatchManager
 * contract: InitEntitiesStorage collects players and foods into level-keyed buckets, and RunMatch
 * starts StartMatchTick, which counts RemainingTicks down once per second while moving State
 * through StartCountdown, Game and EndCountdown. When the count finishes, OnMatchTimerEnded ranks
 * players by points, fills MatchResults, reports statistics and signals the main manager. All
 * subscriptions share _lifetimeDisposables, so OnDisable stops timers and listeners together and
 * then empties the contract's storages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Cloud;
using Common;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// This class handles match logic. Calculates match results and sends it to upper classes.
    /// </summary>
    public class MatchManager : MonoBehaviour
    {
        /// <summary>
        /// Holds every subscription made here, including timers and per-player level listeners;
        /// Clear in OnDisable disposes them but keeps the container usable for the next OnEnable.
        /// </summary>
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        private CMatchManager _contract;

        private CMain _mainManager;
        private CPlayFabManager _playFab;
        private CAudio _audio;
        private CConfig _config;

        private void OnEnable()
        {
            _contract = this.Get<CMatchManager>();

            _playFab = App.Common.Resolve<CPlayFabManager>();
            _mainManager = App.Common.Resolve<CMain>();
            _config = App.Common.Resolve<CConfig>();
            _audio = App.Common.Resolve<CAudio>();

            _contract.InitEntitiesStorage
                .Subscribe(_ => { InitEntitiesStorage(); })
                .AddTo(_lifetimeDisposables);

            // The countdown covers both phases in seconds, e.g. PrepareTime 3 and RoundTime 60
            // give 63 ticks.
            _contract.RemainingTicks.Value = _config.Core.PrepareTime + _config.Core.RoundTime;

            _contract.RunMatch
                .Subscribe(_ => { StartMatchTick(); })
                .AddTo(_lifetimeDisposables);

            _contract.State.Value = MatchState.None;

            _contract.MatchResults.Clear();
            
            App.IngameVisibleOnly.Register(_contract)
                .AddTo(_lifetimeDisposables);
        }

        private void OnDisable()
        {
            _lifetimeDisposables.Clear();

            _contract.State.Value = MatchState.None;

            _contract.FoodStorage.Clear();
            _contract.PlayersStorage.Clear();
            _contract.AllPlayers.Clear();
            _contract.AllFoods.Clear();
            _contract.AllFoodsCached = null;
        }

        /// <summary>
        /// Start match timer. When timer ends call <see cref="MatchManager.OnMatchTimerEnded"/>
        /// </summary>
        private void StartMatchTick()
        {
            // Interval is cold, so each Subscribe below starts its own one-second timer; Take
            // reads RemainingTicks once here, so the 63-tick example still yields 63 ticks while
            // the value is being decremented.
            var matchTickTimer = Observable.Interval(TimeSpan.FromMilliseconds(1000))
                .Take(_contract.RemainingTicks.Value);

            matchTickTimer
                .Subscribe(_ => { _contract.RemainingTicks.Value--; },
                    () =>
                    { // End of match
                        // Waits 1.5 seconds after the last tick, with RemainingTicks at 0, before
                        // building results.
                        Observable.Interval(TimeSpan.FromSeconds(1.5))
                            .First()
                            .Subscribe(_ => OnMatchTimerEnded())
                            .AddTo(_lifetimeDisposables);
                    })
                .AddTo(_lifetimeDisposables);

            // One tick sounds immediately and PrepareTime - 1 more follow on the timer, giving
            // PrepareTime ticks for the start countdown, e.g. 3 for PrepareTime 3.
            _audio.OnTimerTick.Execute();
            matchTickTimer
                .Take(_config.Core.PrepareTime - 1)
                .Subscribe(_ => _audio.OnTimerTick.Execute())
                .AddTo(_lifetimeDisposables);

            _contract.State.Value = MatchState.StartCountdown;
            // A separate timer flips State to Game once PrepareTime ticks have passed.
            matchTickTimer
                .Take(_config.Core.PrepareTime)
                .DoOnCompleted(() => { _contract.State.Value = MatchState.Game; })
                .Subscribe(_ => { })
                .AddTo(_lifetimeDisposables);

            // Fires once, the first time the remaining count is at or below EndCountdownTime, e.g.
            // at 10 of 63.
            _contract.RemainingTicks
                .Where(value => value <= _config.Core.EndCountdownTime)
                .First()
                .Subscribe(_ => { _contract.State.Value = MatchState.EndCountdown; })
                .AddTo(_lifetimeDisposables);

            // Every later change of RemainingTicks, down to 0, sounds a tick while State is
            // EndCountdown.
            _contract.RemainingTicks
                .Where(_ => _contract.State.Value == MatchState.EndCountdown)
                .Subscribe(_ => _audio.OnTimerTick.Execute())
                .AddTo(_lifetimeDisposables);
        }

        /// <summary>
        /// Initialize entities on match start
        /// </summary>
        private void InitEntitiesStorage()
        {
            // Only objects found at the moment of the call are picked up; later spawns are not
            // added.
            var players = GameObject.FindObjectsOfType<PlayerInfoComponent>();
            var foods = GameObject.FindObjectsOfType<FoodInfoComponent>();

            _contract.AllFoodsCached = foods;
            ClearStats(); // Stats should be cleared at this early point because almost everything what uses food info starts on play

            players.ForEach(p =>
            {
                _contract.AllPlayers.Add(p);
                // Each Level emission re-files the player in PlayersStorage through
                // PlayerLevelUpdated.
                p.Level.Subscribe((val) => PlayerLevelUpdated(p, val)).AddTo(_lifetimeDisposables);
            });
            // Foods are bucketed by their level once; a bucket is created with the first food of
            // that level.
            foods.ForEach(f =>
            {
                _contract.AllFoods.Add(f);
                if (!_contract.FoodStorage.ContainsKey(f.Level))
                {
                    _contract.FoodStorage.Add(f.Level, new ReactiveCollection<FoodInfoComponent>());
                }

                _contract.FoodStorage[f.Level].Add(f);
            });
        }

        private void ClearStats()
        {
            _contract.MatchStats.EatenByEnemy = 0;
            _contract.MatchStats.EatenEnemies = 0;
            _contract.MatchStats.HitFire = 0;
            _contract.MatchStats.HitFreeze = 0;
            _contract.MatchStats.HitBomb = 0;
            _contract.MatchStats.HitPoison = 0;
            _contract.MatchStats.FellHole = 0;
            _contract.MatchStats.EatEnergy = 0;
        }

        private void PlayerLevelUpdated(PlayerInfoComponent p, int level)
        {
            // Only the bucket one below the new level is cleared, e.g. going from 2 to 3 removes
            // the player from bucket 2 and adds it to bucket 3; level 1 has no lower bucket.
            if (level > 1 && _contract.PlayersStorage.ContainsKey(level - 1))
            {
                _contract.PlayersStorage[level - 1].Remove(p);
            }

            if (!_contract.PlayersStorage.ContainsKey(level))
            {
                _contract.PlayersStorage.Add(level, new ReactiveCollection<PlayerInfoComponent>());
            }

            _contract.PlayersStorage[level].Add(p);
        }

        /// <summary>
        /// Called on match timer end
        /// </summary>
        private void OnMatchTimerEnded()
        {
            var players = _contract.AllPlayers.ToList();
            // Sorts by descending points; List.Sort is not stable, so players with equal points
            // may come out in any order.
            players.Sort((a, b) => a.Points.Value > b.Points.Value ? -1 : (a.Points.Value < b.Points.Value) ? 1 : 0);

            var config = App.Common.Resolve<CConfig>();
            players.For((p, i) =>
            {
                // Places past the reward table reuse its last entry, e.g. with 3 rewards place 5
                // (i = 4) gets Rewards[2]; the float cast keeps the percentage fractional, e.g. 30
                // of 200 foods gives 15.
                var result = new PlayerMatchResult
                {
                    Name = p.Name.Value,
                    Place = i + 1,
                    Points = p.Points.Value,
                    Reward = i >= config.Core.Rewards.Length ? config.Core.Rewards.Last() : config.Core.Rewards[i],
                    CrestId = p.CrestId.Value,
                    IsSelf = p.IsSelf.Value,
                    Level = p.Level.Value,
                    FoodEatenPercentage = (float)p.FoodEaten.Value / _contract.AllFoods.Count * 100
                };
                // SelfMatchResults keeps the result of the player flagged as self, which
                // StatisticsReport reads.
                if (p.IsSelf.Value)
                {
                    _contract.SelfMatchResults.Value = result;
                }

                _contract.MatchResults.Add(result);
            });

            // Notify upper classes
            _contract.State.Value = MatchState.None;
            // State is reset and statistics sent before MatchEnded is executed for the main
            // manager.
            StatisticsReport();
            _mainManager.GameScenarios.MatchEnded.Execute(true);
        }

        private void StatisticsReport()
        {
            if (App.Common.Resolve<CUserDataManager>().SelectedMode.Value == GameModes.Single)
            {
                // The single-mode highscore is the floored food percentage, e.g. 15.7 becomes 15.
                _playFab.Statistics.UpdateStatValue(StatisticNameEnum.Highscore_Single, Mathf.FloorToInt(_contract.SelfMatchResults.Value.FoodEatenPercentage));
            }

            // Counters are passed 1 per match, while mass and eaten-enemy counts send the same
            // value to both the per-match and total statistics.
            _playFab.Statistics.UpdateStatValue(StatisticNameEnum.Total_MatchesPlayed, 1);

            _playFab.Statistics.UpdateStatValue(StatisticNameEnum.PerMatch_Mass,
                _contract.SelfMatchResults.Value.Points);

            _playFab.Statistics.UpdateStatValue(StatisticNameEnum.Total_Mass,
                _contract.SelfMatchResults.Value.Points);

            _playFab.Statistics.UpdateStatValue(StatisticNameEnum.PerMatch_EatenEnemies,
                _contract.MatchStats.EatenEnemies);

            _playFab.Statistics.UpdateStatValue(StatisticNameEnum.Total_EatenEnemies,
                _contract.MatchStats.EatenEnemies);

            // Sent only when EatenByEnemy stayed at 0 for the match.
            if (_contract.MatchStats.EatenByEnemy == 0)
            {
                _playFab.Statistics.UpdateStatValue(StatisticNameEnum.PerMatch_DontToBeEaten,
                    1);
            }


            // Win statistics apply only when the self player ranked first.
            if (_contract.SelfMatchResults.Value.Place == 1)
            {
                _playFab.Statistics.UpdateStatValue(StatisticNameEnum.Total_MatchesWins,
                    1);

                if (_contract.MatchStats.EatenEnemies == 0)
                {
                    _playFab.Statistics.UpdateStatValue(StatisticNameEnum.Total_WinWithoutEatenEnemies,
                        1);
                }
            }

            StatsManager.SendMatchStats(_contract.MatchStats, _contract.SelfMatchResults.Value);
        }
    }
}
