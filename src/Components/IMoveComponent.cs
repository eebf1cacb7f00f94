using UniRx;

namespace SyvaNix.WelraTro.Components
{
    /// <summary>
    /// What moves a player: the joystick for the local player, the AI for bots. The view system
    /// sets the speeds by level and blocks input while a player cannot move.
    /// </summary>
    public interface IMoveComponent
    {
        BoolReactiveProperty IsMoving { get; }
        void SetMoveSpeed(float val);
        void SetSpeedMultiplier(float val);
        void SetRotationSpeed(float val);
        void BlockInput(bool val);
    }
}
