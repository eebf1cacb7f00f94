namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// None is 0 and the others follow it without gaps, since callers loop over the values from 1.
    /// </summary>
    public enum BadgeTargetType
    {
        None,
        Skin,
        Crest,
        Map,
        GameMode
    }
}
