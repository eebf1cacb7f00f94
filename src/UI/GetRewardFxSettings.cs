using System;
using UnityEngine;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// The punch of the triple-reward button, and when and how fast the collect button appears.
    /// </summary>
    [Serializable]
    public class GetRewardFxSettings
    {
        public Vector3 punch;
        public float duration;
        public int vibrato;
        public float elasticity;
        public float collectButtonDelay;
        public float collectButtonFadeDuration;
    }
}
