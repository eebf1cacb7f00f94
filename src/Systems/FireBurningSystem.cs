/*
 * Sets players on fire near active fire traps and drains their points while they burn. Each frame,
 * UpdatePlayers clears fire from dead players, ends fire once the configured effect time has
 * passed, and ignites eligible players standing within a firing trap's radius. A separate timer
 * fires every effect tick and takes points from each live player who is burning. Burning state and
 * its start time live on PlayerInfoComponent. The public static SetOnFire lets other code ignite a
 * player in the same way.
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
  public class FireBurningSystem : MonoBehaviour
  {
    #region INSPECTOR

    [ShowOnly]
    [SerializeField]
    private float _effectTime;

    [ShowOnly]
    [SerializeField]
    private float _effectTick;

    [ShowOnly]
    [SerializeField]
    private float _tickDamageRatio;

    [ShowOnly]
    [SerializeField]
    private int _maxAffectingLevel;

    #endregion

    #region READONLY

    private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
    private CMatchManager _matchManager;
    private CConfig _config;

    #endregion

    #region STATE

    private List<FireTrap> _fireTraps;

    #endregion

    #region LIFECYCLE

    void OnEnable()
    {
      _matchManager = App.IngameVisibleOnly.Resolve<CMatchManager>();
      _config = App.Common.Resolve<CConfig>();
      // Config values are copied when the component is enabled, so the damage timer keeps the tick
      // length read here.
      _effectTime = _config.Core.FireBurning.EffectTime;
      _effectTick = _config.Core.FireBurning.EffectTick;
      _tickDamageRatio = _config.Core.FireBurning.TickDamageRatio;
      _maxAffectingLevel = _config.Core.FireBurning.MaxAffectingLevel;

      Observable.EveryUpdate()
        .Subscribe(_ => { UpdatePlayers(); })
        .AddTo(_lifetimeDisposables);

      Observable.Interval(TimeSpan.FromSeconds(_effectTick))
        .Subscribe(_ => { UpdateDamage(); })
        .AddTo(_lifetimeDisposables);

      // Traps are gathered once, when the component is enabled.
      _fireTraps = FindObjectsOfType<FireTrap>().ToList();
    }

    void OnDisable()
    {
      _lifetimeDisposables.Clear();
    }

    #endregion

    #region LOGICS

    private void UpdatePlayers()
    {
      _matchManager.AllPlayers.ForEach(player =>
      {
        if (!player.IsAlive.Value)
        {
          if (player.IsOnFire.Value)
          {
            player.IsOnFire.Value = false;
          }

          return;
        }

        if (player.IsOnFire.Value)
        {
          // Burning players are not re-ignited here, so standing in fire does not extend the burn
          // beyond EffectTime from the first ignition.
          if (Time.timeSinceLevelLoad - player.OnFireTimestamp.Value > _effectTime)
          {
            player.IsOnFire.Value = false;
          }

          return;
        }

        // The level cap only blocks ignition; a player who levels up while burning keeps taking
        // damage until the fire ends.
        if (player.Level.Value > _maxAffectingLevel)
          return;

        foreach (var fireTrap in _fireTraps)
        {
          if (!fireTrap.IsFiring)
            continue;

          var sqrDistance = Common.Utils.PlaneDistSquared(fireTrap.transform.position, player.transform.position);

          // The hit radius adds part of the player's size to the trap's coverage and is compared
          // squared on the plane. E.g. BaseSize 2 and SizeCoeff 1.5 give 0.9, plus a
          // CoverageRadius of 1 makes 1.9, so squared distances up to 3.61 ignite.
          var radius = _config.Core.PlayersConfig.BaseSize * player.SizeCoeff.Value * 0.3f + fireTrap.CoverageRadius;

          if (radius * radius >= sqrDistance)
          {
            SetOnFire(player);
            return;
          }
        }
      });
    }

    private void UpdateDamage()
    {
        _matchManager.AllPlayers.ForEach(player =>
        {
          if (!player.IsOnFire.Value)
            return;

          if (!player.IsAlive.Value)
            return;

          // The loss per tick scales with the next level's Points, or with the last level's Points
          // at the top level. E.g. a next level of 1000 and a ratio of 0.02 give 20, and a
          // PoisonResistanceCoeff of 0.25 cuts that to 15.
          var hpLoss = (player.Level.Value == _config.Core.PlayersConfig.Levels.Length - 1
                       ? _config.Core.PlayersConfig.Levels.GetLast().Points
                       : _config.Core.PlayersConfig.Levels[player.Level.Value + 1].Points) * _tickDamageRatio;
          hpLoss -= hpLoss * _config.Core.PlayersConfig.Levels[player.Level.Value].PoisonResistanceCoeff;

          // Points never go below zero, and the int cast truncates the fraction.
          player.Points.Value = (int) Mathf.Max(0, player.Points.Value - hpLoss);
        });
    }

    public static void SetOnFire(PlayerInfoComponent player)
    {
      player.IsOnFire.Value = true;
      player.OnFireTimestamp.Value = Time.timeSinceLevelLoad;

      if (player.IsSelf.Value)
      {
        App.Common.Resolve<CAudio>().OnFire.Execute();
        App.IngameVisibleOnly.Resolve<CMatchManager>().MatchStats.HitFire++;
      }
    }

    #endregion
  }
}
