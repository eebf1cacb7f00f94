/*
 * Static helpers that play haptic feedback through MMVibrationManager, and skip all output when
 * the user's vibration setting is 0.
 */
using MoreMountains.NiceVibrations;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    public class VibrationManager : MonoBehaviour
    {
        /// <summary>
        /// Maps game events to haptic types. Death uses Handheld.Vibrate instead, Tick and
        /// EatPlayer both use Warning, and events without a case produce no vibration.
        /// </summary>
        public static void VibrateEvent(VibrationEvents e)
        {
            if (App.Common.Resolve<CUserDataManager>().VibrationSetting.Value == 0)
                return;
            
            switch (e)
            {
                case VibrationEvents.Tick:
                    MMVibrationManager.Haptic(HapticTypes.Warning);
                break;
                case VibrationEvents.EatFood:
                    MMVibrationManager.Haptic(HapticTypes.Selection);
                break;
                case VibrationEvents.EatPlayer:
                    MMVibrationManager.Haptic(HapticTypes.Warning);
                break;
                case VibrationEvents.Death:
                    Handheld.Vibrate();
                break;
                case VibrationEvents.BoostTick:
                    MMVibrationManager.Haptic(HapticTypes.Success);
                break;
                case VibrationEvents.Damage:
                    MMVibrationManager.Haptic(HapticTypes.Failure);
                break;
            }
        }

        /// <summary>
        /// Plays any haptic type directly, with the same vibration setting check as VibrateEvent.
        /// </summary>
        public static void Vibrate(HapticTypes type)
        {
            if (App.Common.Resolve<CUserDataManager>().VibrationSetting.Value == 0)
                return;
            
            MMVibrationManager.Haptic(type);
        }
    }
}
