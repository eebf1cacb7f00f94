using System;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Local copy of a mission's completion.
    /// </summary>
    [Serializable]
    public class MissionLocalData
    {
        public string MissionId;
        public bool IsCompleted;
    }
}
