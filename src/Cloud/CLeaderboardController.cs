/*
 * Declares the leaderboard contract. Two input commands carry a statistic name and ask for either
 * the top entries or the entries around the player. Two output properties hold the entry lists
 * that come back.
 */
using Common;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UniRx;

namespace SyvaNix.WelraTro.Cloud
{
    public class CLeaderboardController : Contract<CLeaderboardController>
    {
        [Input]
        public readonly ReactiveCommand<StatisticNameEnum> GetLeaderboard = new ReactiveCommand<StatisticNameEnum>();
        [Input]
        public readonly ReactiveCommand<StatisticNameEnum> GetLeaderboardAroundPlayer = new ReactiveCommand<StatisticNameEnum>();

        [Output]
        public readonly ReactiveProperty<List<PlayerLeaderboardEntry>> Leaders = new ReactiveProperty<List<PlayerLeaderboardEntry>>();
        [Output]
        public readonly ReactiveProperty<List<PlayerLeaderboardEntry>> LeadersAroundPlayer = new ReactiveProperty<List<PlayerLeaderboardEntry>>();
    }
}
