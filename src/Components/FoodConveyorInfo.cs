using System;

namespace SyvaNix.WelraTro.Components
{
    /// <summary>
    /// A food's place on a conveyor. Conveyor is set in the inspector for food registered at
    /// start; the counts and waypoint indexes are runtime state.
    /// </summary>
    [Serializable]
    public class FoodConveyorInfo
    {
        public FoodConveyor Conveyor;
        public bool ForceRegister;
        [NonSerialized] public int EntersCount;
        [NonSerialized] public int ExitsCount;
        [NonSerialized] public int WaypointIndex;
        [NonSerialized] public int PrevWaypointIndex;
    }
}
