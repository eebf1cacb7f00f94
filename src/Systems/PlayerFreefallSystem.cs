/*
 * Every two frames, checks the height of each player in the match. A player below -5 is marked as
 * under the floor once, and a player below -25 is respawned. Respawning clears the falling,
 * underfloor and alive flags, turns off custom gravity, and freezes tilt and vertical movement. It
 * then places the player at ground level on the nearest respawn point, which is gathered once when
 * the component is enabled. For the local player it also opens the respawn UI and counts the fall
 * in the match stats.
 */
using System;
using Common;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Systems
{
    public class PlayerFreefallSystem : MonoBehaviour
    {
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        private readonly CompositeDisposable _deathAwaiters = new CompositeDisposable();
        
        private float _fallTime = 4f;
        private Managers.CMatchManager _matchManager;
        private Managers.CUIManager _uiManager;

        private Components.FallRespawnPoint[] _allRespawnPoints;

        private async void OnEnable()
        {
            // Resolved synchronously before polling starts, since UpdatePlayers reads its player
            // list.
            _matchManager = App.IngameVisibleOnly.Resolve<Managers.CMatchManager>();

            // The subscription lives in _lifetimeDisposables, so OnDisable stops the polling.
            Observable.IntervalFrame(2).Subscribe(a => UpdatePlayers()).AddTo(_lifetimeDisposables);

            _uiManager = await App.Common.ResolveAsync<Managers.CUIManager>();

            _allRespawnPoints = FindObjectsOfType<Components.FallRespawnPoint>();
        }

        private void OnDisable()
        {
            // Clear disposes the current subscriptions but leaves the collections usable, so
            // enabling the component again can subscribe afresh.
            _lifetimeDisposables.Clear();
            _deathAwaiters.Clear();
        }

        private void UpdatePlayers()
        {
            _matchManager.AllPlayers
                .ForEach(p =>
                {
                    // The deeper threshold is checked first: at y = -30 the player is respawned
                    // and skips underfloor marking, while at y = -10 only IsUnderfloor is set.
                    if (p.transform.position.y < -25)
                    {
                        RespawnPlayer(p);
                        return;
                    }

                    // The guard writes the reactive flag only once per fall rather than every
                    // poll.
                    if (!p.IsUnderfloor.Value && p.transform.position.y < -5)
                    {
                        p.IsUnderfloor.Value = true;
                    }
                });
        }

        private void RespawnPlayer(Components.PlayerInfoComponent player)
        {
            player.IsFalling.Value = false;
            player.IsUnderfloor.Value = false;
            player.IsAlive.Value = false;
            player.GetComponent<CustomGravityComponent>().enabled = false;


            // This replaces any earlier constraints, and with gravity disabled it holds the player
            // at the y = 0 set below.
            player.Rigidbody.Value.constraints =
                RigidbodyConstraints.FreezeRotationX |
                RigidbodyConstraints.FreezeRotationZ |
                RigidbodyConstraints.FreezePositionY;

            // Only the local player triggers the respawn UI and the fell-hole statistic.
            if (player.IsSelf.Value)
            {
                _uiManager.Respawn.Show.Execute(player);
                App.IngameVisibleOnly.Resolve<Managers.CMatchManager>().MatchStats.FellHole += 1;
            }

            var closestTileDistance = float.MaxValue;
            Components.FallRespawnPoint closestPoint = null;
            _allRespawnPoints.ForEach(t =>
            {
                var distance = Utils.PlaneDistSquared(player.transform.position, t.transform.position);
            
                // Comparing squared plane distances keeps the same ordering as real distances, and
                // strict less-than keeps the first point on ties.
                if (distance < closestTileDistance)
                {
                    closestTileDistance = distance;
                    closestPoint = t;
                }
            });
        
            player.transform.rotation = Quaternion.identity;
            // If no respawn points were found, the player goes 30 units forward of the origin.
            if (closestPoint != null)
            player.transform.position =
                new Vector3(closestPoint.transform.position.x, 0, closestPoint.transform.position.z);
            else
            player.transform.position = Vector3.zero + Vector3.forward * 30f;
        }
    }
}
