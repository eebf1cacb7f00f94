namespace SyvaNix.WelraTro
{
    /// <summary>
    /// Stored as an int in the user data; the default member is the points mode.
    /// </summary>
    public enum GameModes
    {
        Classic,
        Single,
        Multiplay,
        VegetablesWars
    }
}
