using System;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Device settings. Sound, music and vibration are 1 for on and 0 for off; quality is a
    /// QualityPresets value, or -1 until one is chosen.
    /// </summary>
    [Serializable]
    public class PlayerSettings
    {
        public int sound = 1;
        public int music = 1;
        public int vibration = 1;
        public int quality = -1;
    }
}
