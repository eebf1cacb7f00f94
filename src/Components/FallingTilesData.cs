using System;

namespace SyvaNix.WelraTro.Components
{
    /// <summary>
    /// How a floor tile shakes before it falls.
    /// </summary>
    [Serializable]
    public class FallingTilesData
    {
        public bool ShakeRotation;
        public float RotationAmplitude;
        public int RotationVibrato;
        public bool ShakePosition;
        public float PositionApmlitude;
        public int PositionVibrato;
    }
}
