using System;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    /// <summary>
    /// The end-of-match apocalypse of a map. It starts when fewer than Time ticks remain; times
    /// are in seconds, and pieces fall every FallInterval.x to FallInterval.y seconds.
    /// </summary>
    [Serializable]
    public class ApocalypseSettings
    {
        public int Time;
        public float ShakeInterval;
        public float ShakeDuration;
        public float ShakeForce;
        public int ShakeVibrato;
        public int ShakeAdditionalSpawnCount;
        public float AdditionalSpawnRadius;
        public float FallRadius;
        public Vector2 FallInterval;
        public float FallenPiecesLifetime;
    }
}
