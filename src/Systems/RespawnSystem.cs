/*
 * Revives dead players after a configured delay. Every fourth frame, newly dead players are moved
 * into _deadPlayers with a countdown of RespawnTime. Once per second, each countdown is
 * decremented, and players whose count reaches zero are respawned. One RespawnData per player is
 * created on enable and reused for every death.
 */
using System;
using System.Collections.Generic;
using Common;
using UniRx;
using UnityEngine;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;

namespace SyvaNix.WelraTro.Systems
{
    internal class RespawnData
    {
        public PlayerInfoComponent Player;
        public int LeftToRespawn;
    }
    
    public class RespawnSystem : MonoBehaviour
    {
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        /// <summary>
        /// Keyed by player Id. Every player in AllPlayers must have been added here on enable,
        /// because UpdatePlayers looks entries up by Id, and Dictionary.Add throws on a duplicate
        /// Id.
        /// </summary>
        private readonly Dictionary<int, RespawnData> _dataPool = new Dictionary<int, RespawnData>();
        private readonly Dictionary<int, RespawnData> _deadPlayers = new Dictionary<int, RespawnData>();
        private readonly List<int> _toRemove = new List<int>();
        private CMatchManager _match;
        private CConfig _config;

        async void OnEnable()
        {
            _match = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();
            App.Common.Resolve<CMain>();
            _config = App.Common.Resolve<CConfig>();
            
            _match.AllPlayers.ForEach(p => _dataPool.Add(p.Id, new RespawnData { Player = p }));

            Observable.IntervalFrame(4)
                .Subscribe(_ => UpdatePlayers())
                .AddTo(_lifetimeDisposables);

            Observable.Interval(TimeSpan.FromSeconds(1))
                .Subscribe(_ => UpdateDeadPlayers())
                .AddTo(_lifetimeDisposables);
        }

        private void OnDisable()
        {
            _dataPool.Clear();
            _deadPlayers.Clear();
            _toRemove.Clear();
            _lifetimeDisposables.Clear();
        }

        private void UpdatePlayers()
        {
            _match.AllPlayers.ForEach(p =>
            {
                if (!p.IsAlive.Value && !_deadPlayers.ContainsKey(p.Id))
                {
                    var data = _dataPool[p.Id];
                    // The countdown is in one-second ticks. With RespawnTime 3 the player revives
                    // on the third tick, which can be up to a second less than three seconds after
                    // it was added, since ticks are not aligned to the death.
                    data.LeftToRespawn = _config.Core.RespawnTime;
                    _deadPlayers.Add(p.Id, data);
                }   
            });
        }

        private void UpdateDeadPlayers()
        {
            foreach (var pair in _deadPlayers)
            {
                pair.Value.LeftToRespawn--;
                if (pair.Value.LeftToRespawn <= 0)
                {
                    // Removal waits until the loop ends, because removing from a dictionary while
                    // enumerating it throws.
                    _toRemove.Add(pair.Key);
                    RespawnPlayer(pair.Value.Player);
                }           
            }
            
            _toRemove.ForEach(id => _deadPlayers.Remove(id));
            _toRemove.Clear();
        }

        /// <summary>
        /// Reviving also clears poison and speed boost. Setting IsAlive fires the PlayerViewSystem
        /// handler, which calls SetAlive as well; this method calls it again directly.
        /// </summary>
        private void RespawnPlayer(PlayerInfoComponent player)
        {
            player.IsAlive.Value = true;
            player.IsPoisoned.Value = false;
            player.IsSpeedBoosted.Value = false;
            player.GetComponent<PlayerViewComponent>().SetAlive();
        }
    }
}
