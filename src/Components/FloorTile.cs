/*
 * Makes a floor tile drop under a player when the currently active tier is one of its tiers. On
 * enable it waits for FallingFloorSystem.ActiveTier to turn positive, then either disables itself
 * or starts watching its crash trigger. A living player stepping on it shakes the view and, after
 * _waitTime seconds, turns the tile into a dynamic rigidbody on the FallingFloor layer. State
 * moves from Calm through Triggered to Fallen and is reset to Calm on every enable.
 */
using System;
using System.Collections.Generic;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Serialization;
using Common;

namespace SyvaNix.WelraTro.Components
{
    public class FloorTile : MonoBehaviour
    {
        [SerializeField] private List<int> _tiers;
        [SerializeField] private float _waitTime;
        [SerializeField] private Collider _crashTrigger;
        [SerializeField] private Transform _viewTransform;
        [SerializeField] [ShowOnly] private FloorTileState _state;
        public FloorTileState State=>_state;

        private Rigidbody _rigidbody;
        private IDisposable _fallAwaiterDisposable;
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        private FallingFloorSystem _system;
        
        private CMapManager _mapManager;
        private CConfig _config;
        /// <summary>
        /// Incremented on each disable; compared after the await to tell whether the tile was
        /// disabled while it waited.
        /// </summary>
        private int _disableCount;

        async void OnEnable()
        {
            var disableCount = _disableCount;
            _state = FloorTileState.Calm;
            _config = App.Common.Resolve<CConfig>();

            // Waits until a positive tier is published; the code after this runs only once that
            // happens, and only if the tile was not disabled meanwhile.
            await FallingFloorSystem.ActiveTier.Where(val => val > 0).First().GetAwaiter();
            if (disableCount != _disableCount) return;

            // Setting enabled to false runs OnDisable, which bumps _disableCount and clears
            // subscriptions.
            if (!_tiers.Contains(FallingFloorSystem.ActiveTier.Value))
            {
                enabled = false;
                return;
            }

            enabled = true;
            
            // Compares by FloorTileState's underlying order, so only a tile still before Triggered
            // reacts and later contacts are ignored.
            _crashTrigger.OnTriggerEnterAsObservable().Where(_ => _state < FloorTileState.Triggered).Subscribe(OnPlayerStepsOnTile).AddTo(_lifetimeDisposables);

            _rigidbody = GetComponent<Rigidbody>();
            
            _mapManager = App.Common.Resolve<CMapManager>();
        }

        void OnDisable()
        {
            _disableCount++;
            _fallAwaiterDisposable?.Dispose();
            _lifetimeDisposables.Clear();
        }

        void OnPlayerStepsOnTile(Collider playerCollider)
        {
            if (playerCollider.isTrigger == true)
            {
                return;
            }

            if (playerCollider.attachedRigidbody == null)
            {
                return;
            }

            if (playerCollider.attachedRigidbody.GetComponent<PlayerInfoComponent>().IsAlive.Value == false)
            {
                return;
            }

            MapSetupViewData data = _mapManager.Data.Value.SetupData.ViewData;

            if (data.FloorTiles.ShakeRotation)
            {
                // The shake outlasts the drop by half a second: with _waitTime 1 it runs 1.5 s
                // while the tile starts falling at 1 s.
                _viewTransform.DOShakeRotation(_waitTime + 0.5f, data.FloorTiles.RotationAmplitude, data.FloorTiles.RotationVibrato, 90, true);
            }

            if (data.FloorTiles.ShakePosition)
            {
                _viewTransform.DOShakePosition(_waitTime+0.5f, data.FloorTiles.PositionApmlitude,data.FloorTiles.PositionVibrato,90,false,true);
            }

            _state = FloorTileState.Triggered;
            _fallAwaiterDisposable = Observable.Timer(TimeSpan.FromSeconds(_waitTime)).First().Subscribe((_) =>
            {
                _state = FloorTileState.Fallen;
                // From here gravity moves the tile, and it sits on the FallingFloor layer instead
                // of its own.
                gameObject.layer = LayerMask.NameToLayer("FallingFloor");
                _rigidbody.isKinematic = false;
                _rigidbody.useGravity = true;
            });
        }
    }
}
