/*
 * Only exposes an inspector-set coverage radius for other code to read; its OnEnable does nothing.
 */
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    public class FogTrap : MonoBehaviour
    {
        [Header("Effect")]
        [SerializeField] private float _coverageRadius;
        
        public float CoverageRadius => _coverageRadius;
        
        void OnEnable()
        {
          
        }
    }
}
