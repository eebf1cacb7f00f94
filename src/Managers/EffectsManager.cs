/*
 * Plays short-lived particle effects from pools. On enable it builds one queue of inactive
 * instances per effect type under a shared anchor, subscribes each request command of the effects
 * contract to a spawn method, and registers the contract. Every spawn takes the instance at the
 * front of its queue, moves it into place, plays it and puts it back at the end, so the oldest
 * instance is always the next to be reused. Subscriptions and registration live in one disposable
 * set that is cleared on disable.
 */
using Common;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Each effect type has a fixed-size pool that is filled when the component is first enabled
    /// and reused as a ring after that, across later enables too.
    /// </summary>
    public class EffectsManager : MonoBehaviour
    {
        /// <summary>
        /// Each queue holds every instance of its pool at all times; the spawn methods rotate it
        /// rather than shrink it.
        /// </summary>
        private readonly Queue<ParticleSystem>                  _eatFoodEffectBuffer = new Queue<ParticleSystem>();
        private readonly Queue<Components.PlayerEatenFx>        _eatPlayerEffectBuffer = new Queue<Components.PlayerEatenFx>();
        private readonly Queue<ParticleSystem>                  _poisonSmokeEffectBuffer = new Queue<ParticleSystem>();
        private readonly Queue<ParticleSystem>                  _petardExplosionEffectBuffer = new Queue<ParticleSystem>();
        private readonly Queue<ParticleSystem>                  _eatHumanEffectBuffer = new Queue<ParticleSystem>();
        private readonly CompositeDisposable                    _lifetimeDisposables = new CompositeDisposable();
                                                                
        [SerializeField]
        private ParticleSystem                                  _eatFoodEffect = null;
                                                                
        /// <summary>
        /// Number of instances created for this pool; with zero the queue stays empty, and the
        /// first matching spawn request makes Dequeue throw InvalidOperationException.
        /// </summary>
        [SerializeField]
        private int                                             _eatFoodEffectBufferSize = 0;
                                                                
        [SerializeField]
        private Components.PlayerEatenFx                        _eatPlayerEffect = null;
                                                                
        [SerializeField]
        private int                                             _eatPlayerEffectBufferSize = 0;
                                                                
        [SerializeField]
        private ParticleSystem                                  _poisonSmokeEffect = null;
                                                                
        [SerializeField]
        private int                                             _poisonSmokeEffectBufferSize = 0;
                                                                
        [SerializeField]
        private ParticleSystem                                  _petardExplosionEffect = null;
                                                                
        [SerializeField]
        private int                                             _petardExplosionEffectBufferSize = 0;
                                                                
        [SerializeField]
        private ParticleSystem                                  _eatHumanEffect = null;
                                                                
        [SerializeField]
        private int                                             _eatHumanEffectBufferSize = 0;

        /// <summary>
        /// Parent of every pooled instance, so all of them share its place in the transform
        /// hierarchy.
        /// </summary>
        [SerializeField]
        private Transform                                       _effectsAnchor = null;

        private CEffectsManager _contract = null;

        private void OnEnable()
        {
            _contract = this.Get<CEffectsManager>();

            // Spawn buffers, once
            if (_eatFoodEffectBuffer.Count == 0) _eatFoodEffectBufferSize.Every(   _ => 
                {
                    // Each copy starts inactive under the anchor and is switched on only when
                    // first spawned; the Count check above means a re-enable finds the queue
                    // already full and builds nothing.
                    var effect = Instantiate(_eatFoodEffect, _effectsAnchor);
                    effect.gameObject.SetActive(false);
                    _eatFoodEffectBuffer.Enqueue(effect);
                } );
            if (_eatPlayerEffectBuffer.Count == 0) _eatPlayerEffectBufferSize.Every( _ => 
                {
                    // PlayerEatenFx is pooled as its component, and its particle system is reached
                    // through Effect when it plays.
                    var effect = Instantiate(_eatPlayerEffect, _effectsAnchor);
                    effect.gameObject.SetActive(false);
                    _eatPlayerEffectBuffer.Enqueue(effect);
                } );
            if (_poisonSmokeEffectBuffer.Count == 0) _poisonSmokeEffectBufferSize.Every(   _ => 
                {
                    var effect = Instantiate(_poisonSmokeEffect, _effectsAnchor);
                    effect.gameObject.SetActive(false);
                    _poisonSmokeEffectBuffer.Enqueue(effect);
                } );
            if (_petardExplosionEffectBuffer.Count == 0) _petardExplosionEffectBufferSize.Every(   _ => 
                {
                    var effect = Instantiate(_petardExplosionEffect, _effectsAnchor);
                    effect.gameObject.SetActive(false);
                    _petardExplosionEffectBuffer.Enqueue(effect);
                } );
            if (_eatHumanEffectBuffer.Count == 0) _eatHumanEffectBufferSize.Every( _ => 
                {
                    var effect = Instantiate(_eatHumanEffect, _effectsAnchor);
                    effect.gameObject.SetActive(false);
                    _eatHumanEffectBuffer.Enqueue(effect);
                } );

            // Bind
            _contract.SpawnEatFood
                .Subscribe(val => { SpawnEatFoodEffect(val.Item1, val.Item2, val.Item3); })
                .AddTo(_lifetimeDisposables);

            // Like the food binding above, each subscription unpacks its tuple in item order into
            // the spawn method's parameters, so a caller must build Item1 as the position and
            // Item2 as the rotation.
            _contract.SpawnEatPlayer
                .Subscribe(val => { SpawnEatPlayerEffect(val.Item1, val.Item2, val.Item3, val.Item4); })
                .AddTo(_lifetimeDisposables);

            _contract.SpawnPoisonSmoke
                .Subscribe(val => { SpawnPoisonSmokeEffect(val.Item1, val.Item2, val.Item3); })
                .AddTo(_lifetimeDisposables);

            _contract.SpawnPetardExplosion
                .Subscribe(val => { SpawnPetardExplosion(val); })
                .AddTo(_lifetimeDisposables);

            _contract.SpawnEatHuman
                .Subscribe(val => { SpawnEatHumanEffect(val.Item1, val.Item2, val.Item3); })
                .AddTo(_lifetimeDisposables);

            // Registrate contract
            App.Common.Register(_contract)
                .AddTo(_lifetimeDisposables);
        }

        /// <summary>
        /// Clear disposes the subscriptions and the registration but leaves the set usable, so the
        /// next OnEnable can add to it again; pooled instances are not destroyed.
        /// </summary>
        private void OnDisable()
        {
            _lifetimeDisposables.Clear();
        }

        /// <summary>
        /// Example with a pool of three, A, B and C: the first request plays A and leaves the queue
        /// as B, C, A, so the fourth request moves A to the new spot even if it is still playing.
        /// </summary>
        private void SpawnEatFoodEffect(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            // Taking from the front and adding back at the end keeps the count fixed while moving
            // the next candidate forward.
            var effect = _eatFoodEffectBuffer.Dequeue();        
            effect.gameObject.SetActive(true);
            effect.transform.position = position;
            effect.transform.rotation = rotation;
            // Scale is applied as localScale, relative to the anchor, so the anchor's own scale
            // multiplies it.
            effect.transform.localScale = scale;
            // Passing true plays the child particle systems along with this one.
            effect.Play(true);
            _eatFoodEffectBuffer.Enqueue(effect);
        }

        private void SpawnEatPlayerEffect(Vector3 position, Quaternion rotation, float eaterScale, float victimScale)
        {
            var effect = _eatPlayerEffectBuffer.Dequeue();        
            effect.gameObject.SetActive(true);
            // Height is forced to 0.5 whatever the caller sent; position is a struct copy, so the
            // sender's vector is untouched.
            position.y = 0.5f;
            effect.transform.position = position;
            effect.transform.rotation = rotation;
            // Setup runs before Effect.Play, so whatever it sets is in place when playback starts.
            effect.Setup(eaterScale, victimScale);
            effect.Effect.Play(true);
            _eatPlayerEffectBuffer.Enqueue(effect);
        }

        private void SpawnPoisonSmokeEffect(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            var effect = _poisonSmokeEffectBuffer.Dequeue();        
            effect.gameObject.SetActive(true);
            effect.transform.position = position;
            effect.transform.rotation = rotation;
            effect.transform.localScale = scale;
            effect.Play(true);
            _poisonSmokeEffectBuffer.Enqueue(effect);
        }

        /// <summary>
        /// Only position is set; rotation and scale keep whatever the instance already had, which
        /// here is what Instantiate gave it, since nothing in this class changes them.
        /// </summary>
        private void SpawnPetardExplosion(Vector3 position)
        {
            var effect = _petardExplosionEffectBuffer.Dequeue();        
            effect.gameObject.SetActive(true);
            effect.transform.position = position;
            effect.Play(true);
            _petardExplosionEffectBuffer.Enqueue(effect);
        }

        private void SpawnEatHumanEffect(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            var effect = _eatHumanEffectBuffer.Dequeue();        
            effect.gameObject.SetActive(true);
            effect.transform.position = position;
            effect.transform.rotation = rotation;
            effect.transform.localScale = scale;
            effect.Play(true);
            _eatHumanEffectBuffer.Enqueue(effect);
        }
    }
}
