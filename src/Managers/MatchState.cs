namespace SyvaNix.WelraTro
{
    /// <summary>
    /// A match runs through the states in this order and back to None; callers compare them.
    /// </summary>
    public enum MatchState
    {
        None,
        StartCountdown,
        Game,
        EndCountdown
    }
}
