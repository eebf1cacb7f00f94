namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// A menu cycles through the states in this order; callers compare them.
    /// </summary>
    public enum VisbilityStates
    {
        Hidden,
        Showing,
        Shown,
        Hiding
    }
}
