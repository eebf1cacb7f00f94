namespace SyvaNix.WelraTro.Components
{
    /// <summary>
    /// A tile goes through the states in this order; callers compare them.
    /// </summary>
    public enum FloorTileState
    {
        Calm,
        Triggered,
        Fallen
    }
}
