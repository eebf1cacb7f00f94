/*
 * Exposes player input as reactive values: InputManager writes the joystick direction every frame
 * and fires the dash command, while the nested contracts group the touch and joystick data.
 */
using Common;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    public class CInputManager : Contract<CInputManager>
    {
        public class CTouch : Contract<CTouch>
        {
            [Output]
            public readonly FloatReactiveProperty MoveAngle = new FloatReactiveProperty();
        }

        public class CJoystick : Contract<CJoystick>
        {
            [Output]
            public readonly ReactiveProperty<Vector2> LastDirection = new ReactiveProperty<Vector2>();
        }

        [Output]
        public readonly ReactiveCommand OnDashButtonPressed = new ReactiveCommand();

        public CTouch                       Touch       { get; private set; }
        public CJoystick                    Joystick    { get; private set; }

        /// <summary>
        /// Touch and Joystick stay null until this runs, so read them only after initialization.
        /// </summary>
        protected override void Initialize()
        {
            Touch       = this.GetSub<CTouch>();
            Joystick    = this.GetSub<CJoystick>();
        }
    }
}
