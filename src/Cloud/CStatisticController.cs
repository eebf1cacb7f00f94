/*
 * Collects pending statistic updates, keeping one entry per statistic name. Picks the latest
 * version of each statistic from a list received from the server. Also exposes an input command
 * that carries an int.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using PlayFab.ClientModels;
using UniRx;

namespace SyvaNix.WelraTro.Cloud
{
    public class CStatisticController : Contract<CStatisticController>
    {
        [Output]
        public readonly List<StatisticUpdate> StatisticsForUpdate = new List<StatisticUpdate>();
        
        /// <summary>
        /// The first call for a name adds a new update. After that, names containing "Total"
        /// accumulate (3 then 2 gives 5), while other names are overwritten (3 then 2 gives 2).
        /// </summary>
        public void UpdateStatValue(StatisticNameEnum statName, int amount = 1)
        {
            var stat = StatisticsForUpdate.Find(s => s.StatisticName == statName.ToString());
            if (stat == null)
            {
                var newStat = new StatisticUpdate() {StatisticName = statName.ToString(), Value = amount};
                StatisticsForUpdate.Add(newStat);
            }
            else
            {
                if (stat.StatisticName.Contains("Total")) // Stats with version
                {
                    stat.Value += amount; //Updates value of existing stat
                }
                else
                {
                    stat.Value = amount; //Replaces v0 value with passed
                }
            }
            
            
        }

        public List<StatisticModel> GetOnlyLastVersionsOfStats(List<StatisticModel> stats)
        {
            // Sorts by version ascending, then by value descending within a version, groups by
            // name and keeps each group's last element. The highest version wins, and among
            // entries of that version the lowest value wins.
            return stats.OrderBy(s => s.Version)
                .ThenBy(s => s.Version).ThenByDescending(s => s.Value)
                .GroupBy(s => s.Name)
                .Select(g => g.Last()).ToList();
        }

        [Input]
        public readonly ReactiveCommand<int> UpdateStatistics = new ReactiveCommand<int>();
    }
}
