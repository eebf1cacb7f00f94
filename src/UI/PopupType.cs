/*
 * Five popup kinds, with Information (0) as the default; declared in the root namespace.
 */
namespace SyvaNix.WelraTro
{
    public enum PopupType
    {
        Information,
        Choice,
        Warning,
        Error,
        LoadingProcess
    }
}
