/*
 * Slows players who stand in fog traps and restores their speed when they leave. Every third
 * frame, UpdatePlayers checks live players against each trap's radius and calls SetSlowedDown or
 * SetRegular. Those two change SpeedMultiplier only when IsSlowedByFog flips, so each multiply is
 * matched by one divide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using Common;
using UniRx;
using UnityEngine;


namespace SyvaNix.WelraTro.Systems
{
    public class FogSlowdownSystem : MonoBehaviour
    {


        #region INSPECTOR

        [ShowOnly]
        [SerializeField] int _maxAffectingLevel;

        [ShowOnly]
        [SerializeField] float _speedCoeff;
        #endregion

        #region READONLY
        readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        CMatchManager _matchManager;
        CConfig _config;
        #endregion


        #region STATE
        List<FogTrap> _fogTraps;
        #endregion


        #region LIFECYCLE
        void OnEnable()
        {
            _matchManager = App.IngameVisibleOnly.Resolve<CMatchManager>();
            _config = App.Common.Resolve<CConfig>();
            _maxAffectingLevel = _config.Core.Fog.MaxAffectingLevel;
            _speedCoeff = _config.Core.Fog.SpeedCoeff;

            Observable.IntervalFrame(3)
                .Subscribe(_ => { UpdatePlayers(); })
                .AddTo(_lifetimeDisposables);

            _fogTraps = FindObjectsOfType<FogTrap>().ToList();
        }

        void OnDisable()
        {
            _lifetimeDisposables.Clear();
        }
        #endregion


        #region LOGICS
        void UpdatePlayers()
        {
            _matchManager.AllPlayers.ForEach(player =>
            {
                // Players above the level cap are skipped only if they are not already slowed; a
                // slowed player still goes through the loop so SetRegular can restore its speed.
                if (!player.IsAlive.Value || (player.Level.Value > _maxAffectingLevel && !player.IsSlowedByFog.Value))
                    return;

                foreach (var fogTrap in _fogTraps)
                {
                    var sqrDistance = Common.Utils.PlaneDistSquared(fogTrap.transform.position, player.transform.position);
               
                    // Adds 0.1 of BaseSize times SizeCoeff to the trap's coverage radius.
                    var radius = _config.Core.PlayersConfig.BaseSize * player.SizeCoeff.Value * 0.1f + fogTrap.CoverageRadius;
                    // A slowed player above the cap fails the level test at every trap and falls
                    // through to SetRegular.
                    if (radius * radius >= sqrDistance && player.Level.Value <= _maxAffectingLevel)
                    {
                        SetSlowedDown(player);
                        return;
                    }
                }

                SetRegular(player);
            });
        }

        void SetSlowedDown(PlayerInfoComponent player)
        {
            if (!player.IsSlowedByFog.Value)
            {
                player.IsSlowedByFog.Value = true;
                // E.g. a SpeedCoeff of 0.5 takes a multiplier of 1 down to 0.5, and SetRegular
                // divides it back to 1.
                player.SpeedMultiplier.Value *= _speedCoeff;
                if (player.IsSelf.Value)
                {
                    App.Common.Resolve<CAudio>().OnFrize.Execute();
                    App.IngameVisibleOnly.Resolve<CMatchManager>().MatchStats.HitFreeze++;
                }
            }
        }

        void SetRegular(PlayerInfoComponent player)
        {
            if (player.IsSlowedByFog.Value)
            {
                player.IsSlowedByFog.Value = false;
                player.SpeedMultiplier.Value /= _speedCoeff;
            }
        }
        #endregion
    }
}
