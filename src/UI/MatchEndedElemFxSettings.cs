using System;
using UnityEngine;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// The scale shake of each match result row, and the delay before the reward button.
    /// </summary>
    [Serializable]
    public class MatchEndedElemFxSettings
    {
        public float duration;
        public Vector3 strength;
        public int vibrato;
        public float randomness;
        public bool fadeOut;
        public float getRewardButtonDelay;
    }
}
