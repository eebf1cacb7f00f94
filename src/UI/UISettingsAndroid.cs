/*
 * Syncs the settings screen with stored user settings. On each enable it loads music, sound,
 * vibration and quality values into the toggles, then subscribes to them. Music, sound, vibration
 * and the three buttons forward to the UISettingsMenu given to Init, while the quality toggles
 * write QualitySetting directly as 0, 1 or 2. Subscriptions made on one enable are disposed on
 * disable, and each toggle change swaps its image between the green and the default sprite.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using SyvaNix.WelraTro.Managers;

namespace SyvaNix.WelraTro.UI
{
    public class UISettingsAndroid : MonoBehaviour
    {
        [SerializeField]
        private Sprite _defaultToggleSprite;
        [SerializeField]
        private Sprite _greenToggleSprite;

        [SerializeField]
        private Toggle _musicToggle;
        [SerializeField]
        private Toggle _soundToggle;
        [SerializeField]
        private Toggle _vibrationToggle;

        [SerializeField]
        private Button _faqButton;
        [SerializeField]
        private Button _privacyPolicyButton;
        [SerializeField]
        private Button _restorePurchasesButton;

        [SerializeField]
        private Toggle _lowQualityToggle;
        [SerializeField]
        private Toggle _mediumQualityToggle;
        [SerializeField]
        private Toggle _highQualityToggle;

        private readonly CompositeDisposable _showTimeDisposables = new CompositeDisposable();

        private UISettingsMenu _uiSettings;
        private CUserDataManager _userData;
        /// <summary>
        /// Toggles are loaded before subscribing. UniRx's toggle observable also emits the current
        /// isOn on subscribe, so each handler runs once with the loaded value and sets its sprite.
        /// Init must have supplied _uiSettings by then.
        /// </summary>
        private async void OnEnable()
        {
            // Resolved once and kept across later enables.
            if (_userData == null)
            {
                _userData = await App.Common.ResolveAsync<CUserDataManager>();
            }
            // Stored as integers where 1 means on; any other value shows the toggle off.
            _musicToggle.isOn = _userData.MusicSetting.Value == 1;
            _soundToggle.isOn = _userData.SoundSetting.Value == 1;
            _vibrationToggle.isOn = _userData.VibrationSetting.Value == 1;

            LoadQualityToggle();

            _musicToggle.OnValueChangedAsObservable().Subscribe(OnMusicToggle).AddTo(_showTimeDisposables);
            _soundToggle.OnValueChangedAsObservable().Subscribe(OnSoundToggle).AddTo(_showTimeDisposables);
            _vibrationToggle.OnValueChangedAsObservable().Subscribe(OnVibrationToggle).AddTo(_showTimeDisposables);

            _faqButton.OnClickAsObservable().Subscribe(_ => _uiSettings.OnFaqButtonClick()).AddTo(_showTimeDisposables);
            _privacyPolicyButton.OnClickAsObservable().Subscribe(_ => _uiSettings.OnPrivacyPolicyButtonClick()).AddTo(_showTimeDisposables);
            _restorePurchasesButton.OnClickAsObservable().Subscribe(_ => _uiSettings.OnRestorePurchasesButton()).AddTo(_showTimeDisposables);

            _lowQualityToggle.OnValueChangedAsObservable().Subscribe(OnLowQualityToggle).AddTo(_showTimeDisposables);
            _mediumQualityToggle.OnValueChangedAsObservable().Subscribe(OnMediumQualityToggle).AddTo(_showTimeDisposables);
            _highQualityToggle.OnValueChangedAsObservable().Subscribe(OnHighQualityToggle).AddTo(_showTimeDisposables);
        }

        private void OnDisable()
        {
            _showTimeDisposables.Clear();
        }

        public void Init(UISettingsMenu settings)
        {
            _uiSettings = settings;
        }

        /// <summary>
        /// Forwards to the settings menu first, then updates the toggle's sprite.
        /// </summary>
        private void OnMusicToggle(bool val)
        {
            _uiSettings.OnMusicToogle(val);
            ChangeSpriteOnToggle(_musicToggle.image, val);
        }

        private void OnSoundToggle(bool val)
        {
            _uiSettings.OnSoundToogle(val);
            ChangeSpriteOnToggle(_soundToggle.image, val);
        }

        private void OnVibrationToggle(bool val)
        {
            _uiSettings.OnVibrationToggle(val);
            ChangeSpriteOnToggle(_vibrationToggle.image, val);
        }

        /// <summary>
        /// Only a toggle turning on writes the value; one turning off just resets its sprite to the
        /// default.
        /// </summary>
        private void OnLowQualityToggle(bool val)
        {
            if (val)
            {
                _userData.QualitySetting.Value = 0;
            }

            ChangeSpriteOnToggle(_lowQualityToggle.image, val);
        }

        private void OnMediumQualityToggle(bool val)
        {
            if (val)
            {
                _userData.QualitySetting.Value = 1;
            }
            ChangeSpriteOnToggle(_mediumQualityToggle.image, val);
        }

        private void OnHighQualityToggle(bool val)
        {
            if (val)
            {
                _userData.QualitySetting.Value = 2;
            }
            ChangeSpriteOnToggle(_highQualityToggle.image, val);
        }

        /// <summary>
        /// Values outside 0 to 2 leave all three quality toggles unchanged.
        /// </summary>
        private void LoadQualityToggle()
        {
            switch (_userData.QualitySetting.Value)
            {
                case 0: _lowQualityToggle.isOn = true; break;
                case 1: _mediumQualityToggle.isOn = true; break;
                case 2: _highQualityToggle.isOn = true; break;
                default: break;
            }
        }

        private void ChangeSpriteOnToggle(Image targetImage, bool val)
        {
            targetImage.sprite = val ? _greenToggleSprite : _defaultToggleSprite;
        }
    }
}
