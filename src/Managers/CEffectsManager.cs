/*
 * Declares the request channels for particle effects. EffectsManager subscribes to each command
 * and plays a pooled instance, using the position, rotation and, for most effects, a scale.
 */
using System;
using Common;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    public class CEffectsManager : Contract<CEffectsManager>
    {
        [Input]
        public readonly ReactiveCommand<Tuple<Vector3, Quaternion, Vector3>> SpawnEatFood = new ReactiveCommand<Tuple<Vector3, Quaternion, Vector3>>();

        /// <summary>
        /// The two floats are passed on as eater and victim scale, and the height of the position
        /// is replaced before use.
        /// </summary>
        [Input]
        public readonly ReactiveCommand<Tuple<Vector3, Quaternion, float, float>> SpawnEatPlayer = new ReactiveCommand<Tuple<Vector3, Quaternion, float, float>>();

        [Input]
        public readonly ReactiveCommand<Tuple<Vector3, Quaternion, Vector3>> SpawnPoisonSmoke = new ReactiveCommand<Tuple<Vector3, Quaternion, Vector3>>();

        [Input]
        public readonly ReactiveCommand<Vector3> SpawnPetardExplosion = new ReactiveCommand<Vector3>();

        [Input]
        public readonly ReactiveCommand<Tuple<Vector3, Quaternion, Vector3>> SpawnEatHuman = new ReactiveCommand<Tuple<Vector3, Quaternion, Vector3>>();
    }
}
