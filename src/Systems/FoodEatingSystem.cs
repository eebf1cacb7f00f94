/*
 * Detects when players eat food items and applies what follows. A coroutine splits the match's
 * players into three slices and checks one slice per frame. A visible player is tested against
 * food stored by level and against items in its mouth, while any other player is tested only
 * against its bot's chosen food target. Eat marks the food dead at once and either finishes it
 * straight away or pulls it toward the player every frame until close. OnEaten then awards points,
 * applies poison or speed boost, and plays feedback for the local player.
 */
using UnityEngine;
using SyvaNix.WelraTro.Managers;
using UniRx;
using System;
using SyvaNix.WelraTro.Components;
using System.Collections.Generic;
using SyvaNix.WelraTro.Cloud;
using Common;
using System.Collections;

namespace SyvaNix.WelraTro.Systems
{
    public class FoodEatingSystem : MonoBehaviour
    {
        private CMatchManager             _matchManager;
        private CPlayerManager            _playerManager;
        private CEffectsManager           _effectsManager;
        private CConfig                   _config;
        private CMapManager               _map;
        private CAudio _audio;

        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        /// <summary>
        /// Holds the per-frame pull subscriptions started by Eat; clearing it in OnDisable stops
        /// every pull still in progress.
        /// </summary>
        private readonly CompositeDisposable _foodDisappearAnim = new CompositeDisposable();

        private void OnEnable()
        {
            _matchManager  = App.IngameVisibleOnly.Resolve<CMatchManager>();
            _playerManager = App.Common.Resolve<CPlayerManager>();
            _config        = App.Common.Resolve<CConfig>();
            _map           = App.Common.Resolve<CMapManager>();
            _audio         = App.Common.Resolve<CAudio>();
            _effectsManager = App.Common.Resolve<CEffectsManager>();

            // The coroutine's loop tests enabled, so it ends once the component is disabled, and
            // each OnEnable starts a fresh one.
            StartCoroutine(nameof(UpdatePlayers));
        }

        private IEnumerator UpdatePlayers()
        {
            // The split is computed once, when the coroutine starts; with 10 players the slices
            // get 3, 4 and 3 players.
            int firstPlayersPortionCount = _matchManager.AllPlayers.Count / 3;
            if (firstPlayersPortionCount == 0)
            {
                firstPlayersPortionCount = _matchManager.AllPlayers.Count;
            }
            int secondPlayersPortionCount = _matchManager.AllPlayers.Count - (firstPlayersPortionCount * 2);
            // This works out to the same size as the first slice, so any remainder lands in the
            // middle slice.
            int thirdPlayerPortionCount = _matchManager.AllPlayers.Count - firstPlayersPortionCount - secondPlayersPortionCount;

            var firstPlayersPortion = new List<PlayerInfoComponent>();
            var secondPlayersPortion = new List<PlayerInfoComponent>();
            var thirdPlayersPortion = new List<PlayerInfoComponent>();

            // Indices are offset by the sizes of the earlier slices, so the three slices take
            // consecutive runs of AllPlayers.
            firstPlayersPortionCount.Every(i => firstPlayersPortion.Add(_matchManager.AllPlayers[i]));
            secondPlayersPortionCount.Every(i => secondPlayersPortion.Add(_matchManager.AllPlayers[firstPlayersPortionCount + i]));
            thirdPlayerPortionCount.Every(i => thirdPlayersPortion.Add(_matchManager.AllPlayers[firstPlayersPortionCount + secondPlayersPortionCount + i]));

            // Each slice is checked on its own frame, so any one player is checked every third
            // frame.
            while (enabled)
            {
                firstPlayersPortion.ForEach(CheckFoodForPlayer);

                yield return null;

                secondPlayersPortion.ForEach(CheckFoodForPlayer);

                yield return null;

                thirdPlayersPortion.ForEach(CheckFoodForPlayer);

                yield return null;
            }
        }

        private void OnDisable()
        {
            _lifetimeDisposables.Clear();
            _foodDisappearAnim.Clear();
        }

        private void CheckFoodForPlayer(PlayerInfoComponent player)
        {
            if (!player.IsAlive.Value) return;
            if (player.IsVisible.Value)
            {
                // Scans every food level the player can eat, from its own down to 0.
                for (int level = player.Level.Value; level >= 0; level--)
                {
                    if (_matchManager.FoodStorage.TryGetValue(level, out var list))
                    {
                        foreach (var food in list)
                        {
                            // The IsAlive test skips food that Eat has already claimed, including
                            // food claimed earlier in this same pass.
                            if (food.IsAlive.Value && food.gameObject.activeInHierarchy && CanEatNoRb(player, food))
                            {
                                Eat(player, food);
                            }
                        }
                    }
                }

                // Items in the mouth get a second pass: non-magnetic items still need to be within
                // reach, while magnetic ones only need a low enough level.
                player.FoodInMouth.ForEach(f =>
                {
                    if (!f.IsAlive.Value || !f.gameObject.activeInHierarchy) return;
                    if (f.IsNonMagnetic)
                    {
                        if (CanEatNoRb(player, f))
                        {
                            Eat(player, f);
                        }
                    }
                    else if (CanEat(player, f))
                    {
                        Eat(player, f);
                    }
                });

                return;
            }

            // A player that is not visible is checked only against the target its bot picked, and
            // only within reach.
            var ai = player.BotAI.Value;
            if (ai == null || ai.OptimalFoodTarget == null) return;

            if (CanEatNoRb(player, ai.OptimalFoodTarget))
            {
                Eat(player, ai.OptimalFoodTarget);
            }
        }

        private bool CanEatNoRb(PlayerInfoComponent player, FoodInfoComponent food)
        {
            if (player.Level.Value < food.Level) return false;
            // With SizeCoeff 2 and PlayerUnitsRadius 1 the reach is 2.2, so food 2 units away
            // passes, because 4 ≤ 4.84; comparing squared values avoids a square root.
            float playerRadius = 0.2f + player.SizeCoeff.Value * _config.Core.PlayerUnitsRadius;
            return Utils.PlaneDistSquared(player.transform.position, food.transform.position) <= playerRadius * playerRadius;
        }

        private bool CanEat(PlayerInfoComponent player, FoodInfoComponent food)
        {
            return player.Level.Value >= food.Level;
        }

        private void Eat(PlayerInfoComponent player, FoodInfoComponent food)
        {
            // Marking the food dead first keeps every later check from eating it again while the
            // pull runs.
            food.IsAlive.Value = false;

            // Colliders, nav obstacles and physics are switched off so that the food no longer
            // blocks anything and is not pushed while it is pulled toward the player.
            food.Colliders.ForEach(c => c.enabled = false);

            food.NavMeshObstacles.ForEach(o => o.enabled = false);

            if (food.Rigidbody != null)
            {
                food.Rigidbody.isKinematic = true;
            }

            // Human food spawns its effect at twice the normal scale; both effects spawn one unit
            // above the food.
            if(food.IsHuman) 
            _effectsManager.SpawnEatHuman.Execute(Tuple.Create((food.transform.position + Vector3.up), Quaternion.identity, Vector3.one*2));
            else
            _effectsManager.SpawnEatFood.Execute(Tuple.Create((food.transform.position+Vector3.up),Quaternion.identity,Vector3.one));

            if (food.IsNonMagnetic)
            {
                OnEaten(player, food);
            }
            else
            {
                // The Lerp factor is speed divided by the current distance times deltaTime, so
                // each frame the food moves about FoodMagneticSpeed × deltaTime. With speed 10,
                // distance 5 and deltaTime 0.02, t is 0.04 and the food moves 0.2 units. OnEaten
                // runs once ApproxEq with tolerance 1 ends the stream.
                Observable.EveryUpdate()
                          .TakeWhile(_ => !player.transform.position.ApproxEq(food.transform.position, 1))
                          .DoOnCompleted(() => OnEaten(player, food))
                          .Subscribe(__ => food.transform.position = Vector3.Lerp(food.transform.position, player.transform.position, _config.Core.FoodMagneticSpeed / Vector3.Distance(food.transform.position, player.transform.position) * Time.deltaTime))
                          .AddTo(_foodDisappearAnim);
            }
        }

        private void OnEaten(PlayerInfoComponent player, FoodInfoComponent food)
        {
            // Deactivating the object keeps the storage scans from picking it up, because they
            // require activeInHierarchy.
            food.gameObject.SetActive(false);
            player.Points.Value += food.Points;
            player.FoodEaten.Value++;
            if (food.IsPoisoned)
            {
                // Poison and speed boost apply to any eater, bots included; only the feedback
                // below is limited to the local player.
                PoisonSystem.TrySetPoisoned(player);
            }
            if (food.IsSpeedBoost)
            {
                SpeedBoostSystem.SetBoosted(player);
            }
            if (player.IsSelf.Value)
            {
                // Feedback, statistics and match stats apply only to the local player.
                App.Common.Resolve<CPlayFabManager>().Statistics.UpdateStatValue(StatisticNameEnum.Total_EatenFood, 1);
                VibrationManager.Vibrate(food.VibrationType);
                if(food.DoesMakeSound)
                _audio.OnEatFood.Execute();
                if(food.IsPoisoned)
                {
                    _audio.OnEatPoison.Execute();
                    App.IngameVisibleOnly.Resolve<CMatchManager>().MatchStats.HitPoison += 1;
                }
                if(food.IsSpeedBoost)
                {
                    _audio.OnEatBooster.Execute();
                    App.IngameVisibleOnly.Resolve<CMatchManager>().MatchStats.EatEnergy += 1;
                }
            }
        }
    }
}
