namespace SyvaNix.WelraTro.Items
{
    /// <summary>
    /// States below Buying are not owned: Locked cannot be bought, Unlocked can. Opened is owned
    /// and not selected, Selected is in use.
    /// </summary>
    public enum ItemStoreState
    {
        Locked,
        Unlocked,
        Buying,
        Opened,
        Selected
    }
}
