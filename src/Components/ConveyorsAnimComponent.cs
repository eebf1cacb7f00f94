/*
 * Scrolls the main texture left by _speed units per second to animate a moving surface.
 */
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    public class ConveyorsAnimComponent: MonoBehaviour
    {
        [SerializeField] private float _speed;
        private Material _material;

        void Start()
        {
            // Shared material: every renderer using it scrolls, and each instance of this
            // component adds its own step.
            _material = GetComponent<Renderer>().sharedMaterial;
        }

        void Update()
        {
            _material.mainTextureOffset = Vector2.left * _speed * Time.deltaTime + _material.mainTextureOffset;
        }
    }
}
