using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    /// <summary>
    /// A point on a skin's outline (or its centre) that looks for floor straight below it.
    /// </summary>
    public class SkinShapePoint : MonoBehaviour
    {
        public bool IsCenter;
        [SerializeField] private float _rayLength = 3f;

        /// <summary>
        /// Set by the last DoRaycast: true when no floor was found below the point.
        /// </summary>
        public bool CanFall { get; private set; }

        /// <summary>
        /// Casts down from just above the point, past falling floor tiles and triggers; returns CanFall.
        /// </summary>
        public bool DoRaycast()
        {
            CanFall = !Physics.Raycast(transform.position + Vector3.up, Vector3.down, out _, _rayLength,
                ~(1 << LayerMask.NameToLayer("Ignore Raycast") | 1 << LayerMask.NameToLayer("FallingFloor")),
                QueryTriggerInteraction.Ignore);
            return CanFall;
        }
    }
}
