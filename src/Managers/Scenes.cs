namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Scenes loaded by name: each member must equal its scene's name. Stored as an int in the user
    /// data, where a new user's 0 must be a playable map, so the free map comes first.
    /// </summary>
    public enum Scenes
    {
        Party,
        GameSimpleCollisions,
        Menu
    }
}
