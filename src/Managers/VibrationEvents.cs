/*
 * Six vibration triggers, declared in the root game namespace rather than Managers.
 */
namespace SyvaNix.WelraTro
{
    public enum VibrationEvents
    {
        Tick,
        EatFood,
        EatPlayer,
        Death,
        BoostTick,
        Damage
    }
}
