namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Where a request to load the menu came from.
    /// </summary>
    public enum LoadMenuReferrer
    {
        Start,
        MatchFinish,
        MatchExit
    }
}
