namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// Snow is the fog slow-down.
    /// </summary>
    public enum DebuffEnum
    {
        Poison,
        Energy,
        Fire,
        Snow
    }
}
