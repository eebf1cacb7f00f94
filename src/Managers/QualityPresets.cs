namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Stored as the int quality setting, so the values are fixed.
    /// </summary>
    public enum QualityPresets
    {
        Low = 0,
        Med = 1,
        High = 2
    }
}
