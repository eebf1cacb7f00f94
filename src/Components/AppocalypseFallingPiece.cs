/*
 * Exposes a falling piece's collider and rigidbody, cached in Awake, plus an activation time that
 * other code sets and reads.
 */
using System;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    public class AppocalypseFallingPiece : MonoBehaviour
    {
        [NonSerialized] public float ActivationTimestamp;
        [NonSerialized] public Collider Collider;
        [NonSerialized] public Rigidbody Rigidbody;

        private void Awake() {
            Collider = GetComponent<Collider>();
            Rigidbody = GetComponent<Rigidbody>();
        }
    }
}
