/*
 * On every player level change, goes through the pairs of match players and sets whether their
 * skin colliders ignore each other. Players on different levels pass through each other, while
 * players on the same level collide. Listening starts once the match manager has been resolved.
 */
using UniRx;
using UnityEngine;
using Common;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Components;

namespace SyvaNix.WelraTro.Systems
{
    public class PlayerCollisionsSystem : MonoBehaviour
    {
        private CMatchManager _match;

        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

        private async void OnEnable()
        {
            _match = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();
            App.SharedEvents.OnAnyPlayerLevelChanged.Subscribe(OnAnyPlayerLevelChanged).AddTo(_lifetimeDisposables);
        }

        private void OnAnyPlayerLevelChanged(UniRx.Unit noParams)
        {
            _match.AllPlayers.ForEachPair((p1, p2) =>
            {
                var c1 = p1.GetComponent<PlayerCollisionsComponent>().SkinCollider;
                var c2 = p2.GetComponent<PlayerCollisionsComponent>().SkinCollider;
                // The third argument also restores collisions for pairs that are now on the same
                // level.
                Physics.IgnoreCollision(c1, c2, p1.Level.Value != p2.Level.Value);
            });
        }
    }
}
