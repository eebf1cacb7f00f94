/*
 * Declares four crash states, with implicit values from 0 (Solid) to 3 (Removed).
 */
namespace SyvaNix.WelraTro.Components
{
    public enum CrashState
    {
        Solid,
        Crashed,
        Dead,
        Removed
    }
}
