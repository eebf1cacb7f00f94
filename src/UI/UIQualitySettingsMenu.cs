/*
 * Maps three preset buttons to the stored quality setting, so that low, medium and high write 0, 1
 * and 2 to CUserDataManager.QualitySetting. Listeners are added once the user data has resolved on
 * enable and removed again on disable.
 */
using SyvaNix.WelraTro.Managers;
using UnityEngine;
using System;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
  public class UIQualitySettingsMenu : UIBase
  {
    [SerializeField] private Button _lowPresetButton;
    [SerializeField] private Button _mediumPresetButton;
    [SerializeField] private Button _highPresetButton;
    private CUserDataManager _userData;

    private async void OnEnable()
    {
      _userData = await App.Common.ResolveAsync<CUserDataManager>();

      _lowPresetButton.onClick.AddListener(() => { OnSelectPreset(1); });
      _mediumPresetButton.onClick.AddListener(() => { OnSelectPreset(2); });
      _highPresetButton.onClick.AddListener(() => { OnSelectPreset(3); });
    }

    private void OnDisable()
    {
      // RemoveAllListeners drops the runtime listeners added in OnEnable, so the next enable does
      // not stack duplicates.
      _lowPresetButton.onClick.RemoveAllListeners();
      _mediumPresetButton.onClick.RemoveAllListeners();
      _highPresetButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Button numbers 1 to 3 become setting indices 0 to 2; any other value changes nothing.
    /// </summary>
    private void OnSelectPreset(int presetValue)
    {
      switch (presetValue)
      {
        case 1:
          _userData.QualitySetting.Value = 0;
          break;
        case 2:
          _userData.QualitySetting.Value = 1;
          break;
        case 3:
          _userData.QualitySetting.Value = 2;
          break;
      }
    }
  }
}
