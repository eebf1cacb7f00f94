/*
 * Makes objects that block the view between the game camera and the self player transparent. Every
 * 0.1 s a ray is cast from the camera toward the player. Each TransparentableObject it hits is
 * made transparent and given a fresh CheckTime. Any object that has gone unhit for more than 0.1 s
 * is restored and dropped from the list. Disabling restores every object that is still affected.
 */
using System;
using System.Collections.Generic;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using UnityEngine;
using UniRx;

namespace SyvaNix.WelraTro.Systems
{
    [RequireComponent(typeof(SphereCollider))]
    public class TranparencySystem : MonoBehaviour
    {
        #region Variables
        [SerializeField] private LayerMask _layermask;
        [SerializeField] private bool _drawGizmo;
        readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        private GameCamera _gameCamera;
        private Transform _player;
        /// <summary>
        /// Holds at most five hits, so any further hits along the ray are ignored in that pass.
        /// </summary>
        private RaycastHit[] _raycastHits = new RaycastHit[5];
        private readonly List<TransparentableObject> _affectedObjects = new List<TransparentableObject>();
        #endregion

        void OnEnable()
        {
            _gameCamera = FindObjectOfType<GameCamera>();
            var playerManager = App.Common.Resolve<CPlayerManager>();
            _player = playerManager.SelfPlayer.Value.transform;
            Observable.Interval(TimeSpan.FromSeconds(0.1f)).Subscribe(_ =>
            {
                UpdateRaycast();
            }).AddTo(_lifetimeDisposables);
        }

        void OnDisable()
        {
            _lifetimeDisposables.Clear();
            // Without this, objects would stay transparent after the system is disabled.
            _affectedObjects.ForEach(o => o.MakeNormal());
            _affectedObjects.Clear();
        }

        void UpdateRaycast()
        {
            var numberOfHits = Physics.RaycastNonAlloc(_gameCamera.transform.position,
                (_player.transform.position - _gameCamera.transform.position).normalized, _raycastHits, 100, _layermask);
            for (var i = 0; i < numberOfHits; i++)
            {
                // The component is looked up on the parent of the hit collider, not on the
                // collider itself.
                var obj = _raycastHits[i].collider.transform.parent.GetComponent<TransparentableObject>();
                if (obj == null)
                {
                    continue;
                }
                
                // The Contains check makes MakeTransparent run once per object while it stays in
                // the way.
                if (!_affectedObjects.Contains(obj))
                {
                    _affectedObjects.Add(obj);
                    obj.MakeTransparent();
                }

                obj.CheckTime = Time.time;
            }
            
            _affectedObjects.RemoveAll(o =>
            {
                // An object hit in this pass has CheckTime equal to Time.time and is kept. One
                // stamped at 2.0 and missed in later passes is restored once the difference
                // exceeds 0.1, for example at 2.2.
                if (Time.time - o.CheckTime > 0.1f)
                {
                    o.MakeNormal();
                    return true;
                }

                return false;
            });
        }
    }
}
