/*
 * Detects players near bombs, counts down triggered bombs and applies the blast. OnEnable collects
 * the bombs present in the scene and starts two UniRx timers. One runs every few frames, checks
 * untriggered bombs against player positions and sets IsTriggeredRx. The other runs every fixed
 * interval, decrements the timers of triggered bombs and calls Explode once a timer goes below
 * zero. Explode lowers the points of nearby players, with extra effects for the local player, and
 * can push food rigidbodies. Bomb state lives on each BombInfoComponent, and once IsAliveRx is
 * false neither timer touches that bomb again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using Common;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;


namespace SyvaNix.WelraTro.Systems
{
    public class BombSystem : MonoBehaviour
    {


        #region INSPECTOR
        /// <summary>
        /// Seconds between countdown ticks, and also the amount taken off each triggered bomb's
        /// timer per tick, so the countdown follows this value rather than measured time.
        /// </summary>
        [SerializeField] float _triggeredBombsUpdateInterval = 0.1f;
        [SerializeField] int _calmBombsUpdateFrameInterval = 2;
        #endregion



        #region READONLY
        /// <summary>
        /// Holds both timer subscriptions; OnDisable clears it so they stop and a later OnEnable
        /// can add new ones.
        /// </summary>
        public readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        private CMatchManager _matchManager;
        private CCameraManager _cameraManager;
        private CConfig _config;
        private CAudio _audio;
        
        #endregion


        #region STATE
        List<BombInfoComponent> _bombs;
        #endregion


        #region LIFECYCLE
        void OnEnable()
        {
            // Bombs are gathered once here, so only bombs existing when this component is enabled
            // are ever checked.
            _bombs = FindObjectsOfType<BombInfoComponent>().ToList();
            _matchManager = App.IngameVisibleOnly.Resolve<CMatchManager>();
            _config = App.Common.Resolve<CConfig>();
            _cameraManager = App.Common.Resolve<CCameraManager>();
            _audio = App.Common.Resolve<CAudio>();



            Observable.IntervalFrame(_calmBombsUpdateFrameInterval)
                .Subscribe(_ => { UpdateCalmBombs(); })
                .AddTo(_lifetimeDisposables);

            Observable.Interval(TimeSpan.FromSeconds(_triggeredBombsUpdateInterval))
                .Subscribe(_ => { UpdateTriggeredBombs(); })
                .AddTo(_lifetimeDisposables);
        }

        void OnDisable()
        {
          
            _lifetimeDisposables.Clear();
        }
        #endregion


        #region LOGICS
        void UpdateCalmBombs()
        {
            
            _bombs.ForEach(bomb =>
            {
                if (!bomb.IsAliveRx.Value)
                    return;

                if (bomb.IsTriggeredRx.Value)
                    return;

                foreach (var player in _matchManager.AllPlayers)
                {
                    var vectorToBomb = bomb.transform.position.GetXZ() - player.transform.position.GetXZ();
                    // Measures from the player's edge rather than its center by subtracting the
                    // player's radius, SizeCoeff times PlayerUnitsRadius. E.g. centers 5 apart
                    // with SizeCoeff 2 and radius 1 give 3, which triggers if TriggerRadiusRx
                    // exceeds 3.
                    var distance = vectorToBomb.magnitude - player.SizeCoeff.Value * _config.Core.PlayerUnitsRadius;

                    if (distance < bomb.TriggerRadiusRx.Value)
                    {
                        bomb.IsTriggeredRx.Value = true;
                        // One player within range is enough, so the remaining players are skipped.
                        break;
                    }
                }
            });
        }

        void UpdateTriggeredBombs()
        {
           
            _bombs.ForEach(bomb =>
            {
                if (!bomb.IsAliveRx.Value)
                    return;

                if (!bomb.IsTriggeredRx.Value)
                    return;

                // E.g. a timer of 0.25 with interval 0.1 goes 0.15, 0.05, then about -0.05, so the
                // bomb explodes on the third tick.
                bomb.TimerRx.Value -= _triggeredBombsUpdateInterval;
                if (bomb.TimerRx.Value < 0f)
                {
                    Explode(bomb);
                }
            });
        }
        void Explode(BombInfoComponent bomb)
        {
            
            bomb.GetComponent<BombViewComponent>().Explode();
            // Marking the bomb dead keeps both update loops from triggering or exploding it again.
            bomb.IsAliveRx.Value = false;
            foreach (var player in _matchManager.AllPlayers)
            {
                if (!player.IsAlive.Value)
                    continue;

                // Players above the configured level are ignored by the blast.
                if (player.Level.Value > _config.Core.Bombs.MaxAffectingLevel)
                    continue;

                var vector = bomb.transform.position.GetXZ() - player.transform.position.GetXZ();
                var distance = vector.magnitude;
                distance -= player.SizeCoeff.Value * _config.Core.PlayerUnitsRadius;

                if (distance < bomb.BlastRadius)
                {
                    var ratio = distance / bomb.BlastRadius;
                    // Damage falls off through the DamageSpread curve, sampled at the edge
                    // distance as a fraction of BlastRadius: 0 at the center and close to 1 at the
                    // rim.
                    var damageRatio = bomb.DamageSpread.Evaluate(ratio);

                    var forceDirection = (player.transform.position - bomb.transform.position).normalized;
                  
                    if(player.IsSelf.Value)
                        _audio.OnExplode.Execute();
                    
                    // Points drop by BlastPoints times the curve value but never below the Points
                    // of the player's current level. E.g. 500 points, BlastPoints 200 and a curve
                    // value of 0.5 give 400, unless the level minimum is higher.
                    player.Points.Value = Mathf.Max(
                        _config.Core.PlayersConfig.Levels[player.Level.Value].Points,
                        (int)(player.Points.Value - bomb.BlastPoints * damageRatio));
                    
                    if (player.IsSelf.Value)
                    {
                        // The value passed to the camera shrinks with level: level 0 passes 1.5
                        // and level 2 passes 0.5.
                        _cameraManager.GameCamera.Value.OnExplode(1.5f / (player.Level.Value + 1));
                        App.Common.Resolve<CPlayFabManager>().Statistics.UpdateStatValue(Cloud.StatisticNameEnum.Total_BlowUpOnBomb, 1);
                        App.IngameVisibleOnly.Resolve<CMatchManager>().MatchStats.HitBomb++;
                    }
                }
            }

            if (_config.Core.Bombs.AffectFood)
            {
                // Food compares squared center distance with squared BlastRadius, which ignores
                // food size and needs no square root.
                var sqrRadius = bomb.BlastRadius * bomb.BlastRadius;
                foreach (var food in _matchManager.AllFoods)
                {
                    if (!food.IsAlive.Value)
                        continue;

                    var vector = bomb.transform.position.GetXZ() - food.transform.position.GetXZ();
                    if (vector.sqrMagnitude >= sqrRadius)
                        continue;

                    var foodRigidbody = food.GetComponent<Rigidbody>();
                    // Food without a Rigidbody is skipped. Others get an impulse whose force is
                    // BlastForce divided by FoodAffectDivider.
                    if (foodRigidbody != null)
                        foodRigidbody.AddExplosionForce(
                            bomb.BlastForce / _config.Core.Bombs.FoodAffectDivider,
                            bomb.transform.position,
                            bomb.BlastRadius,
                            _config.Core.Bombs.ExplosionUpdardsModifier, 
                            ForceMode.Impulse);
                }
            }

        }
     
        #endregion





    }
}
