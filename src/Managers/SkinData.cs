using System;
using System.Collections.Generic;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Switches lists the levels at which the skin moves to its next stage, in rising order.
    /// </summary>
    [Serializable]
    public class SkinData
    {
        public SkinTypes Type;
        public List<int> Switches = new List<int>();
    }
}
