/*
 * Applies timed poison to match players. TrySetPoisoned records a timestamp and spawns smoke. A
 * per-frame check then turns IsPoisoned on or off by comparing that stamp with the effect time,
 * and a fixed-interval timer drains points from poisoned living players. Effect time, tick and
 * damage ratio are copied from core config on enable, and all timers stop when the component is
 * disabled.
 */
using System;
using System.Linq;
using Common;
using UniRx;
using UnityEngine;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;

namespace SyvaNix.WelraTro.Systems
{
    public class PoisonSystem : MonoBehaviour
    {
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        
        /// <summary>
        /// These values are copied from config only in OnEnable, so later config changes take
        /// effect only after re-enabling.
        /// </summary>
        [ShowOnly][SerializeField] private float _effectTime;
        [ShowOnly][SerializeField] private float _effectTick;
        [ShowOnly][SerializeField] private float _tickDamageRatio;
        private CMatchManager _matchManager;
        private CConfig _config;

        void OnEnable()
        {
            _matchManager = App.IngameVisibleOnly.Resolve<CMatchManager>();
            _config = App.Common.Resolve<CConfig>();
            _effectTime = _config.Core.Poisoning.EffectTime;
            _effectTick = _config.Core.Poisoning.EffectTick;
            _tickDamageRatio = _config.Core.Poisoning.TickDamageRatio;
            
            Observable.EveryUpdate()
                .Subscribe(_ => UpdatePlayers())
                .AddTo(_lifetimeDisposables);

            // The damage interval is fixed when the component is enabled, so each poisoned player
            // loses points once per tick rather than once per frame.
            Observable.Interval(TimeSpan.FromSeconds(_effectTick))
                .Subscribe(_ => UpdateDamage())
                .AddTo(_lifetimeDisposables);
        }

        void OnDisable()
        {
            _lifetimeDisposables.Clear();
        }

        private void UpdatePlayers()
        {
            _matchManager.AllPlayers.ForEach(player =>
            {
                // Dead players lose poison at once, and its timestamp, so it stays off while dead
                // and after the revival.
                if (!player.IsAlive.Value && player.IsPoisoned.Value)
                {
                    player.IsPoisoned.Value = false;
                    player.PoisonedTimestamp.Value = float.MinValue;
                    return;
                }

                // Poisoned while within EffectTime of the last TrySetPoisoned call; the stat
                // counts each off-to-on change of the self player.
                if (player.IsPoisoned.Value == false
                    && Time.timeSinceLevelLoad - player.PoisonedTimestamp.Value < _effectTime)
                {
                    player.IsPoisoned.Value = true;
                    if (player.IsSelf.Value)
                    App.Common.Resolve<CPlayFabManager>().Statistics
                        .UpdateStatValue(StatisticNameEnum.Total_BePoisoned, 1);
                    return;
                }

                // The test is strictly greater, so at exactly EffectTime after the stamp neither
                // branch changes the flag; it turns off on a later frame.
                if (player.IsPoisoned.Value == true
                    && Time.timeSinceLevelLoad - player.PoisonedTimestamp.Value > _effectTime)
                {
                    player.IsPoisoned.Value = false;
                }
            });
        }

        private void UpdateDamage()
        {
            _matchManager.AllPlayers.ForEach(player =>
            {
                if (!player.IsPoisoned.Value || !player.IsAlive.Value)
                    return;
                
                // Damage is the next level's points, or the last level's at the top level, times
                // the tick ratio. Resistance then removes its share. For example, 1000 points ×
                // 0.02 gives 20, and a resistance of 0.25 leaves 15, so 100 points become 85. The
                // int cast truncates any fraction, and points never go below 0.
                float hpLoss = (player.Level.Value == _config.Core.PlayersConfig.Levels.Length - 1
                                   ? _config.Core.PlayersConfig.Levels.GetLast().Points
                                   : _config.Core.PlayersConfig.Levels[player.Level.Value + 1].Points)
                               * _tickDamageRatio;
                hpLoss -= hpLoss * _config.Core.PlayersConfig.Levels[player.Level.Value].PoisonResistanceCoeff;
                float newHp = player.Points.Value - hpLoss;
                player.Points.Value = (int) Mathf.Max(0, newHp);
            });
        }

        /// <summary>
        /// Players above MaxAffectingLevel are ignored. Each accepted call refreshes the stamp, so
        /// repeated hits extend the poison. Smoke scale is (level + 1) / 2, so level 3 gives 2.
        /// </summary>
        public static void TrySetPoisoned(PlayerInfoComponent player)
        {
            if (player.Level.Value > App.Common.Resolve<CConfig>().Core.Poisoning.MaxAffectingLevel)
                return;
            
            player.PoisonedTimestamp.Value = Time.timeSinceLevelLoad;
            App.Common.Resolve<CEffectsManager>().SpawnPoisonSmoke
                .Execute(new Tuple<Vector3, Quaternion, Vector3>(
                    player.transform.position + Vector3.up * 0.5f,
                    Quaternion.Euler(-90, 0, 0),
                    Vector3.one * (player.Level.Value + 1) / 2f));
        }
    }
}
