// Stand-in for the Nice Vibrations haptics plug-in (MoreMountains.NiceVibrations): haptics are recorded, not felt.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes { Selection, Success, Warning, Failure }

    public static class MMVibrationManager
    {
        /// <summary>Every haptic asked for, in order. Cleared on Engine.Reset.</summary>
        public static readonly List<HapticTypes> Haptics = new List<HapticTypes>();
        static MMVibrationManager() { Engine.Resetting += Haptics.Clear; }

        public static void Haptic(HapticTypes type) => Haptics.Add(type);
    }
}
