namespace SyvaNix.WelraTro.Cloud
{
    /// <summary>
    /// The server's statistics, named as on the server; names containing "Total" accumulate. The
    /// member count is compared with the server's statistic count, so there is one member per
    /// statistic and no other.
    /// </summary>
    public enum StatisticNameEnum
    {
        Daily_Points,
        Weekly_Points,
        Monthly_Points,
        Highscore,
        Highscore_Single,
        PerMatch_DontToBeEaten,
        PerMatch_EatenEnemies,
        PerMatch_Mass,
        Total_BePoisoned,
        Total_BlowUpOnBomb,
        Total_EatenEnemies,
        Total_EatenEnergy,
        Total_EatenFood,
        Total_Mass,
        Total_MatchesPlayed,
        Total_MatchesWins,
        Total_ReachMaxLevel,
        Total_WinWithoutEatenEnemies
    }
}
