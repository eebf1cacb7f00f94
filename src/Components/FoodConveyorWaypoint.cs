using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    /// <summary>
    /// One point of a conveyor's route; the conveyor numbers its waypoints by sibling order.
    /// </summary>
    public class FoodConveyorWaypoint : MonoBehaviour
    {
        /// <summary>
        /// How close, in squared units along the segment, food must come to count as arrived.
        /// </summary>
        public float ReachDistanceCoeff = 0.05f;

        public int Index { get; private set; }

        public void Init(int index)
        {
            Index = index;
        }
    }
}
