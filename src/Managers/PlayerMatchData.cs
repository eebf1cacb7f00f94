using System;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// The map and mode of a played match, kept locally for the last few matches.
    /// </summary>
    [Serializable]
    public class PlayerMatchData
    {
        public Scenes Map;
        public GameModes Mode;
    }
}
