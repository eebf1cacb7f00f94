/*
 * Moves a cart through Solid, Crashed, Dead and Removed after something enters its crash trigger.
 * While Solid, IsVisible (set by other code) switches all its colliders and its rigidbody physics
 * on or off. A crash swaps the solid model for the breakable one after _crashTimeout seconds,
 * turns off the breakable colliders _crashedLifespan seconds later, and deactivates the object
 * three seconds after that. OnEnable resets everything to Solid and OnDisable cancels any pending
 * timers.
 */
using System;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using Common;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Serialization;

namespace SyvaNix.WelraTro.Components
{
    public class FoodCart : MonoBehaviour
    {
        [SerializeField] Rigidbody _cartRigidbody;
        [SerializeField] Collider _crashTrigger;
        [SerializeField] GameObject _solidAnchor;
        [SerializeField] GameObject _breakableAnchor;
        [SerializeField] Renderer _filterRenderer;
        [SerializeField, Range(0f, 10f)] float _crashTimeout;
        [SerializeField, Range(0f, 10f)] float _crashedLifespan;

        private IDisposable _crashCollisionDetection;
        private IDisposable _crashAwaiter;
        private IDisposable _lifespanAwaiter;
        private IDisposable _deathAwaiter;
        [SerializeField, ShowOnly] protected CrashState _state;
        private IDisposable _physicsStateDisposable;
        private Collider[] _colliders;

        public Renderer FilterRenderer => _filterRenderer;

        public BoolReactiveProperty IsVisible=new BoolReactiveProperty();

        protected virtual void OnEnable()
        {
            _state = CrashState.Solid;
            _solidAnchor.SetActive(true);
            _breakableAnchor.SetActive(false);
            
            CacheColliders();
            _crashTrigger.enabled = true;
            
            _crashCollisionDetection = _crashTrigger.OnTriggerEnterAsObservable().Subscribe(CheckCrash);
            
            // TakeWhile checks the state on each change, so once the cart has crashed the next
            // change ends the subscription without being applied. The first value arrives on
            // subscribe, so physics starts off while IsVisible is false.
            _physicsStateDisposable = IsVisible.TakeWhile(_=>_state==CrashState.Solid).Subscribe((value) =>
            {
                if (value == true)
                {
                    EnablePhysics();
                    return;
                }

                DisablePhysics();
            });
        }

        protected void CheckCrash(Collider other)
        {
            // Any collider entering ends detection, so a cart crashes at most once per enable.
            _crashCollisionDetection.Dispose();
            _crashTrigger.enabled = false;
            
            if (_state != CrashState.Solid)
            {
                return;
            }

            // With _crashTimeout 2 and _crashedLifespan 5 the cart breaks 2 s after contact, its
            // colliders go off at 7 s and the object is deactivated at 10 s.
            _crashAwaiter = Observable.Timer(TimeSpan.FromSeconds(_crashTimeout)).First().Subscribe((_) =>
            {
                _solidAnchor.SetActive(false);
                _breakableAnchor.SetActive(true);

                _state = CrashState.Crashed;
                _cartRigidbody.isKinematic = true;
                
               
                _lifespanAwaiter = Observable.Timer(TimeSpan.FromSeconds(_crashedLifespan)).First().Subscribe((__) =>
                {
                    _state = CrashState.Dead;
                    _breakableAnchor.GetComponentsInChildren<Collider>().ForEach(c => { c.enabled = false; });

                    _deathAwaiter = Observable.Timer(TimeSpan.FromSeconds(3)).First().Subscribe((___) =>
                    {
                        // Unity's overloaded == reports a destroyed object as null, so a cart
                        // destroyed during the wait is left alone.
                        if (gameObject==null)
                        {
                            return;
                        }
                        
                        _state = CrashState.Removed;
                        gameObject.SetActive(false);
                    });
                });
            });
        }

        /// <summary>
        /// Cancelling the timers halts a crash in progress; the next OnEnable starts over from
        /// Solid.
        /// </summary>
        protected virtual void OnDisable()
        {
            _crashCollisionDetection?.Dispose();
            _crashAwaiter?.Dispose();
            _lifespanAwaiter?.Dispose();
            _deathAwaiter?.Dispose();
            _physicsStateDisposable?.Dispose();
        }

         protected virtual void CacheColliders()
        {
             // Includes inactive children, so colliders under the hidden breakable anchor are
             // cached and toggled too.
             _colliders = GetComponentsInChildren<Collider>(true);
        }
        
        protected virtual void DisablePhysics()
        {
            _colliders.ForEach(c=>
            {
                c.enabled = false;
            });

            _cartRigidbody.isKinematic = true;
        }
        
        protected virtual void EnablePhysics()
        {
            _colliders.ForEach(c=>
            {
                c.enabled = true;
            });
            
            _cartRigidbody.isKinematic = false;
        }
    }
}
