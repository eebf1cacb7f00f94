/*
 * Three daily reward states: Blocked (0, the default), ReadyToCollect and Collected.
 */
namespace SyvaNix.WelraTro.UI
{
    public enum DailyRewardState
    {
        Blocked,
        ReadyToCollect,
        Collected
    }
}
