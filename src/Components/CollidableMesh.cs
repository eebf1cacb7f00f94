/*
 * Switches the inspector-assigned colliders on or off to follow IsVisible, which other code sets
 * while this component is enabled.
 */
using System;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    public class CollidableMesh : MonoBehaviour
    {
        [SerializeField] Collider[] _colliders;
        [SerializeField] Renderer _filterRenderer;
        private IDisposable _physicsStateDisposable;

        public Renderer FilterRenderer => _filterRenderer;

        public BoolReactiveProperty IsVisible=new BoolReactiveProperty();

        void OnEnable()
        {
            // The subscription fires at once with the current value, so colliders start disabled
            // while IsVisible keeps its default false.
            _physicsStateDisposable = IsVisible.Subscribe((value) =>
            {
                if (value == true)
                {
                    EndbleColliders();
                    return;
                }

                DisableColliders();
            });
        }

        private void OnDisable()
        {
            // Disposing stops the tracking; colliders keep whatever state they last had.
            _physicsStateDisposable?.Dispose();
        }

        void EndbleColliders()
        {
            for (int i = 0; i < _colliders.Length; i++)
            {
                _colliders[i].enabled = true;
            }
        }
        
        void DisableColliders()
        {
            for (int i = 0; i < _colliders.Length; i++)
            {
                _colliders[i].enabled = false;
            }
        }
    }
}
