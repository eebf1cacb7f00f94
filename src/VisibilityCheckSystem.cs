/*
 * Each frame, copies whether renderers are on screen into the IsVisible values of food, players,
 * carts, fridges and collidable meshes. OnEnable resolves the match and map managers, caches the
 * food array, waits, then adds a per-frame subscription to a shared disposable collection.
 * OnDisable raises a counter and clears that collection, and the counter lets a pending OnEnable
 * drop its subscription.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Common;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Components;

namespace SyvaNix.WelraTro
{
    public class VisibilityCheckSystem : MonoBehaviour
    {
        

            private CMatchManager _match;
            /// <summary>
            /// The array reference is captured once per enable, so if the match manager later swaps
            /// in a new array, it is only seen after the next enable.
            /// </summary>
            private FoodInfoComponent[] _food;
            private CMapManager _map;

            readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
            /// <summary>
            /// Raised on each disable; OnEnable keeps a copy before its await and compares
            /// afterwards.
            /// </summary>
            private int _disableCount;
       

        async void OnEnable()
        {
            var disableCount = _disableCount;
            _match = App.IngameVisibleOnly.Resolve<CMatchManager>();
            _food = _match.AllFoodsCached;
            _map = App.Common.Resolve<CMapManager>();

            // Waits two frames before polling starts. If the component is disabled during this
            // wait, no subscription is added afterwards.
            await Observable.IntervalFrame(2).First();
            if (disableCount != _disableCount) return;

            Observable
                .EveryUpdate()
                .Subscribe((f) =>
                {
                    CheckFoodVisibility();
                    CheckPlayersVisibility();
                    CheckCartsVisibility();
                    CheckTilesVisibilty();
                    CheckFridgesVisibility();
                    CheckCollidableMeshesVisibility();
                })
                .AddTo(_lifetimeDisposables);
        }

        void OnDisable()
        {
            _disableCount++;
            // Clear disposes the current subscriptions but leaves the collection usable, so the
            // next OnEnable can add to it again.
            _lifetimeDisposables.Clear();
        }


        void CheckFoodVisibility()
        {
            for (int i = 0; i < _food.Length; i++)
            {
                // Food that is inactive, not alive or without a Rigidbody is skipped and keeps its
                // last IsVisible value.
                if (_food[i].gameObject.activeInHierarchy &&
                    _food[i].IsAlive.Value &&
                        _food[i].Rigidbody != null)
                {
                    _food[i].IsVisible.Value = _food[i].View.Renderer.isVisible;
                }
            }
        }

        void CheckPlayersVisibility()
        {
            _match.AllPlayers.ForEach(
                p =>
                {
                    // Only the first renderer of a player's view decides the player's visibility.
                    p.IsVisible.Value = p.View.Value.Renderers[0].isVisible;
                });
        }

        void CheckTilesVisibilty()
        {
        }

        void CheckCartsVisibility()
        {
            _map.AllCarts.ForEach(
                m =>
                {
                    // Renderer.isVisible is true while any camera renders it, the editor scene
                    // camera included.
                    m.IsVisible.Value = m.FilterRenderer.isVisible;
                });
        }

        void CheckFridgesVisibility()
        {
            _map.AllFridges.ForEach(
                m =>
                {
                    m.IsVisible.Value = m.FilterRenderer.isVisible;
                });
        }

        void CheckCollidableMeshesVisibility()
        {
            _map.AllCollidableMeshes.ForEach(
                m =>
                {
                    m.IsVisible.Value = m.FilterRenderer.isVisible;
                });
        }
    }
}
