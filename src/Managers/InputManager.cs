/*
 * Turns joystick, keyboard and mouse input into the values of the input contract. Enabling waits
 * for the config and then the UI to resolve before it binds per-frame polling and registers the
 * contract. A counter bumped on each disable lets these async steps notice a disable that happened
 * while they waited, and stop.
 */
using Common;
using System;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    public class InputManager : MonoBehaviour
    {
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

        private Joystick _joystick = null;

        private CInputManager   _contract           = null;
        private Vector2         _halfScreenSize     = Vector2.zero;
        private CConfig         _settings           = null;
        private int             _disableCount;

        private async void OnEnable()
        {
            // Captured before the await; if OnDisable runs meanwhile the counts differ and the
            // rest is skipped, so nothing gets bound after the disable has already cleared the
            // set.
            var disableCount = _disableCount;
            _contract = this.Get<CInputManager>();

            _settings = await App.Common.ResolveAsync<CConfig>();
            if (disableCount != _disableCount) return;

            InitBindings();

            App.IngameVisibleOnly.Register(_contract).AddTo(_lifetimeDisposables);

            _halfScreenSize = Utils.UIScreenSize / 2;
        }

        private void OnDisable()
        {
            _disableCount++;
            // Null while the UI has not resolved yet.
            _joystick?.gameObject.SetActive(false);
            _lifetimeDisposables.Clear();
        }

        private async void InitBindings()
        {
            var disableCount = _disableCount;
            var ui  = await App.Common.ResolveAsync<CUIManager>();
            if (disableCount != _disableCount) return;
            _joystick = ui.Joystick.Value;
            _joystick.gameObject.SetActive(true);

            // The two loops are separate EveryUpdate streams; the keyboard loop adds its axes onto
            // the direction the joystick loop wrote.
            Observable.EveryUpdate()
                .Subscribe(_ => UpdateJoystickInput())
                .AddTo(_lifetimeDisposables);

            Observable.EveryUpdate()
                .Subscribe(_ => UpdateKeyboardInput())
                .AddTo(_lifetimeDisposables);
        }

        private void UpdateTouchInput()
        {
            if (Input.GetMouseButton(0))
            {
                // Subtracting half the screen size measures from the centre, and SignedAngle from
                // up gives degrees, positive counterclockwise: a press straight to the right of
                // centre yields -90.
                var v = Utils.InputToVirtualCoords(Input.mousePosition) - _halfScreenSize;
                _contract.Touch.MoveAngle.Value = Vector2.SignedAngle(Vector2.up, v);
            }
        }

        private void UpdateJoystickInput()
        {
            var h = _joystick.Horizontal;
            var v = _joystick.Vertical;

            _contract.Joystick.LastDirection.Value = new Vector2(h, v);
        }

        private void UpdateKeyboardInput()
        {
            // Example: a joystick value of (0.5, 0) plus a Horizontal axis of 1 gives (1.5, 0);
            // the sum is not clamped.
            var h = _contract.Joystick.LastDirection.Value.x + Input.GetAxis("Horizontal");
            var v = _contract.Joystick.LastDirection.Value.y + Input.GetAxis("Vertical");
            
            _contract.Joystick.LastDirection.Value = new Vector2(h, v);
            
            if (Input.GetKeyDown(KeyCode.E))
            {
                _contract.OnDashButtonPressed.Execute();
            }
        }
    }
}
