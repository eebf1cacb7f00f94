namespace SyvaNix.WelraTro.Components
{
    /// <summary>
    /// Always: any reachable prey pulls the bot off food. IfPlayerCloser: only prey closer than the
    /// food target was when it was chosen.
    /// </summary>
    public enum BotFoodRetargetTypes
    {
        Always,
        IfPlayerCloser
    }
}
