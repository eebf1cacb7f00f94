/*
 * Times and undoes speed boosts for all players in the match. The static SetBoosted stamps the
 * pickup time and applies the multiplier only when a boost starts. While this component is
 * enabled, UpdatePlayers runs every frame and removes the boost from players who died while
 * boosted or whose boost has outlasted the effect time. The config is kept in a static field that
 * is assigned in OnEnable, so SetBoosted depends on an instance having been enabled first.
 */
using System;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Cloud;
using Common;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Systems
{
    public class SpeedBoostSystem : MonoBehaviour
    {
        #region Variables
        [SerializeField, ShowOnly] private float _effectTime;
        readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        private CMatchManager _matchManager;
        private static CConfig _config;
        #endregion

        void OnEnable()
        {
            _matchManager = App.IngameVisibleOnly.Resolve<CMatchManager>();
            _config = App.Common.Resolve<CConfig>();

            _effectTime = _config.Core.SpeedBoost.EffectTime;

            Observable.EveryUpdate().Subscribe(_ => 
            {
                UpdatePlayers();
            }).AddTo(_lifetimeDisposables);
        }

        void OnDisable()
        {
            // Disposes the per-frame subscription so the checks stop while the component is
            // disabled.
            _lifetimeDisposables.Clear();
        }

        void UpdatePlayers()
        {
            _matchManager.AllPlayers.ForEach(player =>
            {
                if (!player.IsAlive.Value && player.IsSpeedBoosted.Value)
                {
                    SetUnboosted(player);
                } else if (player.IsSpeedBoosted.Value && (Time.timeSinceLevelLoad - player.SpeedBoostedTimestamp.Value) > _effectTime)
                {
                    SetUnboosted(player);
                }
            });
        }

        public static void SetBoosted(PlayerInfoComponent player)
        {
            // Refreshing the timestamp on every pickup extends an active boost without stacking
            // the multiplier. With an effect time of 5, pickups at 10 and 13 keep the boost until
            // just after 18.
            player.SpeedBoostedTimestamp.Value = Time.timeSinceLevelLoad;

            if (!player.IsSpeedBoosted.Value)
            {
                player.SpeedMultiplier.Value *= _config.Core.SpeedBoost.BoostRatio;
                player.IsSpeedBoosted.Value = true;

                // The statistic counts only the self player's pickups that start a boost, not those
                // that extend one.
                if (player.IsSelf.Value)
                App.Common.Resolve<CPlayFabManager>().Statistics.UpdateStatValue(StatisticNameEnum.Total_EatenEnergy, 1);
            }
        }

        static void SetUnboosted(PlayerInfoComponent player)
        {
            // Division reverses the multiplication in SetBoosted. For example, 1.0 times a ratio
            // of 1.5 gives 1.5, and dividing by 1.5 gives 1.0 again. It is only reached for
            // boosted players, so each boost is undone once.
            player.SpeedMultiplier.Value /= _config.Core.SpeedBoost.BoostRatio;
            player.IsSpeedBoosted.Value = false;
        }
    }
}
