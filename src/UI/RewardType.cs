/*
 * Reward sources; None (0) is the default and names no source.
 */
namespace SyvaNix.WelraTro.UI
{
    public enum RewardType
    {
        None,
        Match,
        Daily,
        PurchaseItem
    }
}
