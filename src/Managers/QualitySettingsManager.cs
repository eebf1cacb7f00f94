/*
 * Chooses a graphics preset from the saved user setting, or from system memory when that setting
 * is -1, and applies it through Unity's quality level, the physics step and an FPS counter's
 * scale. OnEnable awaits the config and user data services, subscribes to the setting and to the
 * contract's map setup, and only then registers the contract. OnDisable bumps a counter and clears
 * the subscriptions, so an OnEnable still waiting on its awaits stops early.
 */
using System;
using App;
using SyvaNix.WelraTro.Components;
using CodeStage.AdvancedFPSCounter;
using Common;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    public class QualitySettingsManager : MonoBehaviour
    {
        /// <summary>
        /// Cleared, not disposed, on disable, so it can take new subscriptions when the component
        /// is enabled again.
        /// </summary>
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        private CQualitySettingsManager _contract;
        private CConfig _settings;
        private int _defaultScreenX;
        private int _defaultScreenY;
        private AFPSCounter _fpsCounter;
        private int _disableCount;

        /// <summary>
        /// Nothing below the awaits runs until the config and user data resolve, so the
        /// subscriptions start late and the contract is registered last; a disable before then
        /// stops them.
        /// </summary>
        private async void OnEnable()
        {
            var disableCount = _disableCount;
            // This is null when the scene has no counter, which is why each preset checks it
            // before use.
            _fpsCounter = FindObjectOfType<AFPSCounter>();
            _contract = this.Get<CQualitySettingsManager>();

            _settings = await App.Common.ResolveAsync<CConfig>();

            _defaultScreenX = Screen.width;
            _defaultScreenY = Screen.height;

            var userData = await App.Common.ResolveAsync<CUserDataManager>();
            if (disableCount != _disableCount) return;

            userData.QualitySetting.Subscribe(val =>
            {
                // -1 means no preset has been chosen yet, so the memory-based pick is written back
                // to the setting. Because val is still -1, none of the checks below apply a preset
                // in this call.
                if (val == -1)
                {
                    userData.QualitySetting.Value = (int) GetAutosettings();
                }
                if(val == 0)
                    ActivateLowPreset();
                if (val == 1)
                    ActivateMediumPreset();
                if (val == 2)
                    ActivateHighPreset();
            }).AddTo(_lifetimeDisposables);

            _contract.CheckMapSetup.Subscribe(setup =>
            {
                // Point lights are off for settings 0 and 1, on for 2, and left untouched for any
                // other value.
                if (userData.QualitySetting.Value == 0)
                    setup.PointLights.ForEach(l => l.enabled = false);
                else if (userData.QualitySetting.Value == 1)
                    setup.PointLights.ForEach(l => l.enabled = false);
                else if (userData.QualitySetting.Value == 2)
                    setup.PointLights.ForEach(l => l.enabled = true);
                
            }).AddTo(_lifetimeDisposables);
            
            _contract.OnLoadMenu.Subscribe(_ =>
            {
            }).AddTo(_lifetimeDisposables);
            
            _contract.OnLoadGame.Subscribe(_ =>
            {
            }).AddTo(_lifetimeDisposables);
            App.Common.Register(_contract);
        }

        private void OnDisable()
        {
            _disableCount++;
            _lifetimeDisposables.Clear();
        }

        private QualityPresets GetAutosettings()
        {
            Debug.LogError("Getting auto settings " + SystemInfo.systemMemorySize);
            // systemMemorySize is in megabytes, so 1024 gives Low, 2048 gives Med and 4096 gives
            // High.
            if (SystemInfo.systemMemorySize < 1400)
            {
                return QualityPresets.Low;
            }
            if (SystemInfo.systemMemorySize < 2980)
            {
                return QualityPresets.Med;
            }
            return QualityPresets.High;
        }

        /// <summary>
        /// Sets level 0 with expensive changes applied and a physics step of 0.04 s, which is 25
        /// fixed updates per second.
        /// </summary>
        private async void ActivateLowPreset()
        {
            QualitySettings.SetQualityLevel(0, true);
            Time.fixedDeltaTime = 0.04f;
            // Waits 200 ms, then scales the counter to twice the fixed DPI factor, so a factor of
            // 1.5 gives 3.
            await TimeSpan.FromMilliseconds(200);
            if (_fpsCounter != null)
                _fpsCounter.ScaleFactor = 2f * QualitySettings.resolutionScalingFixedDPIFactor;
        }

        /// <summary>
        /// Sets level 1 and a step of 0.03 s, about 33 fixed updates per second.
        /// </summary>
        private async void ActivateMediumPreset()
        {
            QualitySettings.SetQualityLevel(1, true);
            Time.fixedDeltaTime = 0.03f;
            await TimeSpan.FromMilliseconds(200);
            if (_fpsCounter != null)
                _fpsCounter.ScaleFactor = 2f * QualitySettings.resolutionScalingFixedDPIFactor;
        }

        /// <summary>
        /// Sets level 2 and a step of 0.02 s, which is 50 fixed updates per second.
        /// </summary>
        private async void ActivateHighPreset()
        {
            QualitySettings.SetQualityLevel(2, true);
            Time.fixedDeltaTime = 0.02f;
            await TimeSpan.FromMilliseconds(200);
            if (_fpsCounter != null)
                _fpsCounter.ScaleFactor = 2f * QualitySettings.resolutionScalingFixedDPIFactor;
        }
    }
}
