/*
 * Sets the I2 Localization language from the device's system language on every enable: Russian,
 * Spanish and Portuguese get their own codes, and every other language falls back to English.
 */
using UnityEngine;

namespace SyvaNix.WelraTro.Localization
{
    public class LocalizationManager : MonoBehaviour
    {
        private void OnEnable()
        {
            var systemLanguage = Application.systemLanguage;
            if (systemLanguage == SystemLanguage.Russian)
            {
                I2.Loc.LocalizationManager.CurrentLanguage = "RU";
            }
            else if (systemLanguage == SystemLanguage.Spanish)
            {
                I2.Loc.LocalizationManager.CurrentLanguage = "ES";
            }
            else if (systemLanguage == SystemLanguage.Portuguese)
            {
                I2.Loc.LocalizationManager.CurrentLanguage = "PT";
            }
            else
            {
                I2.Loc.LocalizationManager.CurrentLanguage = "EN";
            }
        }
    }
}
