namespace SyvaNix.WelraTro.Cloud
{
    /// <summary>
    /// Server currency codes: CO is coins, RM real money, NONE an empty code.
    /// </summary>
    public enum VirtualCurrencyEnum
    {
        NONE,
        CO,
        RM
    }
}
