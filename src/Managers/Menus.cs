/*
 * Names every menu screen; Loading is value 0, so an unset Menus field means Loading.
 */
namespace SyvaNix.WelraTro.Managers
{
    public enum Menus
    {
        Loading,
        MainMenu,
        GameMain,
        GameMode,
        Map,
        PlayerEditor,
        Leaderboard,
        QualitySettings,
        Settings,
        Store,
        DailyReward,
        GetReward,
        MatchEnded,
        CrestInfo,
        FAQ,
        RateUs
    }
}
