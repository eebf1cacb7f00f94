namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// Each name plus "Item" is the server's item class.
    /// </summary>
    public enum ItemType
    {
        Skin,
        Crest,
        Map
    }
}
