/*
 * Every second frame, checks each living player against players on lower levels and lets it eat
 * those it overlaps closely enough. Eat awards points from the victim's level, kills the victim,
 * spawns the effect, passes on poison and plays feedback for the local player.
 */
using UnityEngine;
using System;
using UniRx;
using Common;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Components;

namespace SyvaNix.WelraTro.Systems
{
    public class PlayerEatingSystem : MonoBehaviour
    {
        private CMatchManager             _matchManager;
        private CUIManager                _uiManager;
        private CEffectsManager           _effectsManager;
        private CPlayerManager            _playerManager;
        private CAudio                    _audio;
        /// <summary>
        /// The config is static so that the static CanEat can read it, which means an instance must
        /// have been enabled before CanEat is called.
        /// </summary>
        private static CConfig _settings;

        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

        private async void OnEnable()
        {
            _matchManager  = App.IngameVisibleOnly.Resolve<CMatchManager>();
            _playerManager = App.Common.Resolve<CPlayerManager>();
            _settings      = App.Common.Resolve<CConfig>();
            _effectsManager = App.Common.Resolve<CEffectsManager>();
            _audio = App.Common.Resolve<CAudio>();

            // _uiManager is assigned only after the subscription has started, once its
            // asynchronous resolve completes.
            Observable.IntervalFrame(2).Subscribe(_ => UpdatePlayers()).AddTo(_lifetimeDisposables);
            _uiManager = await App.Common.ResolveAsync<CUIManager>();
        }

        private void OnDisable()
        {
            _lifetimeDisposables.Clear();
        }

        private void UpdatePlayers()
        {
            foreach (var storage in _matchManager.PlayersStorage.Values)
            {
                storage.ForEach(CheckFoodForPlayer);
            }
        }

        private void CheckFoodForPlayer(PlayerInfoComponent player)
        {
            if (!player.IsAlive.Value) { return; }
            // Starting one level below the player's own means that players on the same level are
            // never scanned as targets.
            for (int level = player.Level.Value - 1; level >= 0; level--)
            {
                if (_matchManager.PlayersStorage.TryGetValue(level, out var list))
                {
                    foreach (var target in list)
                    {
                        if (target.IsAlive.Value && target.gameObject.activeInHierarchy && target != player && CanEat(player, target) & ShouldEat(player, target))
                        {
                            Eat(player, target);
                        }
                    }
                }
            }
        }

        private bool ShouldEat(PlayerInfoComponent by, PlayerInfoComponent victim)
        {
            if (victim.IsUnderfloor.Value || by.IsUnderfloor.Value) return false;
            float distance = Utils.PlaneDistSquared(by.transform.position, victim.transform.position);
            // The reach is the eater's radius minus a share of the victim's radius. With SizeCoeff
            // 3 and 1, unit radius 1 and overlap coefficient 0.5, it is 2.5, so a victim 2 units
            // away is eaten, because 4 < 6.25.
            float eatCheckDistance = by.SizeCoeff.Value * _settings.Core.PlayerUnitsRadius - victim.SizeCoeff.Value * _settings.Core.PlayerUnitsRadius * _settings.Core.PlayersConfig.EatingOverlapCoeff;
            eatCheckDistance *= eatCheckDistance;
            if (distance < eatCheckDistance)
            {
                return true;
            }

            return false;
        }

        public static bool CanEat(PlayerInfoComponent by, PlayerInfoComponent victim)
        {
            // The eater must be on a strictly higher level and at least at EatStartLevel, and both
            // players must be alive.
            return by.IsAlive.Value && victim.IsAlive.Value && by.Level.Value > victim.Level.Value && by.Level.Value >= _settings.Core.PlayersConfig.EatStartLevel;
        }

        private void Eat(PlayerInfoComponent by, PlayerInfoComponent victim)
        {
            by.Points.Value += _settings.Core.PlayersConfig.Levels[victim.Level.Value].PlayerEatenPoints;
            // Setting IsAlive to false keeps the same victim from being eaten again later in this
            // pass.
            victim.IsAlive.Value = false;
            if (victim == _playerManager.SelfPlayer.Value)
            {
                // When the local player is eaten, the respawn screen opens and shows who ate them.
                _uiManager.Respawn.Show.Execute(by);
                _matchManager.MatchStats.EatenByEnemy++;
            }
            else if (by.IsSelf.Value)
            {
                _matchManager.MatchStats.EatenEnemies++;
            }
            _effectsManager.SpawnEatPlayer.Execute(Tuple.Create(victim.transform.position + Vector3.up * by.SizeCoeff.Value, by.transform.rotation, by.SizeCoeff.Value, victim.SizeCoeff.Value));
            victim.GetComponent<PlayerViewComponent>().SetDead();
            if (victim.IsPoisoned.Value)
            {
                PoisonSystem.TrySetPoisoned(by);
            }

            if (by.IsSelf.Value)
            {
                VibrationManager.VibrateEvent(VibrationEvents.EatPlayer);
            }

            if (by.IsSelf.Value || victim.IsSelf.Value)
            {
                _audio.OnEatPlayer.Execute();
            }
        }

    }
}
