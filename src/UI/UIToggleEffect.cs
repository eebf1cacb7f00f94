/*
 * Shows a shadow image while its toggle is off and hides it while on, following the toggle for as
 * long as the object is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace SyvaNix.WelraTro.UI
{
    public class UIToggleEffect : MonoBehaviour
    {
        [SerializeField] private Image _shadowImage;
        private Toggle _toggle;
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();

        private void OnEnable()
        {
            if (_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
            }

            // The toggle's current value arrives on subscribing, so the shadow matches it right
            // away.
            _toggle.OnValueChangedAsObservable().Subscribe(OnToggleClick).AddTo(_lifeTimeDisposables);
        }
        private void OnDisable()
        {
            _lifeTimeDisposables.Clear();
        }
        private void OnToggleClick(bool val)
        {
            _shadowImage.enabled = !val;
        }
    }
}
