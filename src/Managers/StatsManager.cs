/*
 * Sends analytics custom events through DevToDev, each built as a CustomEventParams with a value
 * and, for match events, the map and mode strings. Gold earned and spent, player mass, food
 * percentage and average gold per match are sent as bucket labels from the private range methods,
 * not as raw numbers. Income and expense totals go out at the fifth, tenth and fifteenth match,
 * match results on each SendMatchStats call, and mission completions by comparing live progress
 * from the PlayFab manager with a snapshot kept by SaveSystem. Every member is static, so callers
 * need no instance.
 */
using System;
using System.Collections.Generic;
using App;
using SyvaNix.WelraTro.Systems;
using DevToDev;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    public class StatsManager : MonoBehaviour
    {
        public static int DailyReward;
        
        /// <summary>
        /// Reports only when the saved match count is exactly 5, 10 or 15, and any other count
        /// sends nothing. Each of those counts sends one income event and one expense event, with
        /// thresholds that widen as the count grows. For example, at 10 matches an income of 950 is
        /// sent as "900 - 1199" and expenses of 2500 as "2001-3000".
        /// </summary>
        public static void CheckSendIncomeAndExpenseStats()
        {
            var matchCount = SaveSystem.LoadMatchCount();
            // Returns before loading income and expenses once the count is past the last reporting
            // point.
            if (matchCount > 15)
                return;
            
            var playerGold = SaveSystem.LoadIncome();
            var playerExpenses = SaveSystem.LoadExpenses();
            if (matchCount == 5)
            {
                var incomeRange = GetIncomeRange5(playerGold);

                // Each of these events carries a single string parameter, the bucket label, and
                // the match count shows only in the event name.
                var parametersEarnGold = new CustomEventParams();
                parametersEarnGold.AddParam("string", incomeRange);
                Analytics.CustomEvent(DevToDevEvents.PLAYER_EARN_GOLD_5, parametersEarnGold);

                var expensesRange = GetExpensesRange5(playerExpenses);

                var parametersWastedGold = new CustomEventParams();
                parametersWastedGold.AddParam("string", expensesRange);
                Analytics.CustomEvent(DevToDevEvents.PLAYER_WASTED_GOLD_5, parametersWastedGold);

            }
            else if (matchCount == 10)
            {
                var incomeRange = GetIncomeRange10(playerGold);

                var parametersEarnGold = new CustomEventParams();
                parametersEarnGold.AddParam("string", incomeRange);
                Analytics.CustomEvent(DevToDevEvents.PLAYER_EARN_GOLD_10, parametersEarnGold);

                var expensesRange = GetExpensesRange10(playerExpenses);

                var parametersWastedGold = new CustomEventParams();
                parametersWastedGold.AddParam("string", expensesRange);
                Analytics.CustomEvent(DevToDevEvents.PLAYER_WASTED_GOLD_10, parametersWastedGold);
            }

            else if (matchCount == 15)
            {
                var incomeRange = GetIncomeRange15(playerGold);

                var parametersEarnGold = new CustomEventParams();
                parametersEarnGold.AddParam("string", incomeRange);
                Analytics.CustomEvent(DevToDevEvents.PLAYER_EARN_GOLD_15, parametersEarnGold);

                var expensesRange = GetExpensesRange15(playerExpenses);

                var parametersWastedGold = new CustomEventParams();
                parametersWastedGold.AddParam("string", expensesRange);
                Analytics.CustomEvent(DevToDevEvents.PLAYER_WASTED_GOLD_15, parametersWastedGold);

            }
        }

        public static void SendMatchStats(CMatchManager.CMatchStats matchStats, PlayerMatchResult selfResult)
        {
            // Read synchronously here. The map and mode are turned into strings once and attached
            // to every event after the mode block.
            var userData = App.Common.Resolve<CUserDataManager>();
            var map = userData.SelectedMap.Value.ToString();
            var mode = userData.SelectedMode.Value.ToString();
            
            // Classic and Single each send their own events first. The events after this block
            // are sent for every mode and are tagged with the map and mode names.
            if (userData.SelectedMode.Value == GameModes.Classic)
            {
                // Classic also reports how many times the player was eaten and the final place
                // on this map.
                var parametersDied = new CustomEventParams();
                // The count of times the player was eaten is sent raw, with no map or mode
                // attached.
                parametersDied.AddParam("int", matchStats.EatenByEnemy);
                Analytics.CustomEvent(DevToDevEvents.PLAYER_DIED, parametersDied);

                var parametersPlace = new CustomEventParams();
                parametersPlace.AddParam("int", selfResult.Place);
                parametersPlace.AddParam("string", map);
                Analytics.CustomEvent(DevToDevEvents.PLAYER_GET_PLACE, parametersPlace);
            }
            else if (userData.SelectedMode.Value == GameModes.Single)
            {
                var parametersSoloPoints = new CustomEventParams();
                // Single mode reports the share of food eaten as a ten-point bucket, so 47.5
                // percent is sent as "41-50".
                parametersSoloPoints.AddParam("string", GetPercentageRange(selfResult.FoodEatenPercentage));
                parametersSoloPoints.AddParam("string", map);
                Analytics.CustomEvent(DevToDevEvents.PLAYER_SOLO_POINTS, parametersSoloPoints);
            }
            
            // Six counters from matchStats are sent raw, one event each, followed by the mass
            // bucket and the level.
            var parametersHitFire = new CustomEventParams();
            parametersHitFire.AddParam("int", matchStats.HitFire);
            parametersHitFire.AddParam("string", map);
            parametersHitFire.AddParam("string", mode);
            Analytics.CustomEvent(DevToDevEvents.PLAYER_HIT_FIRE, parametersHitFire);

            var parametersHitFreeze = new CustomEventParams();
            parametersHitFreeze.AddParam("int", matchStats.HitFreeze);
            parametersHitFreeze.AddParam("string", map);
            parametersHitFreeze.AddParam("string", mode);
            Analytics.CustomEvent(DevToDevEvents.PLAYER_HIT_FREEZE, parametersHitFreeze);

            var parametersHitBomb = new CustomEventParams();
            parametersHitBomb.AddParam("int", matchStats.HitBomb);
            parametersHitBomb.AddParam("string", map);
            parametersHitBomb.AddParam("string", mode);
            Analytics.CustomEvent(DevToDevEvents.PLAYER_HIT_BOMB, parametersHitBomb);

            var parametersHitPoison = new CustomEventParams();
            parametersHitPoison.AddParam("int", matchStats.HitPoison);
            parametersHitPoison.AddParam("string", map);
            parametersHitPoison.AddParam("string", mode);
            Analytics.CustomEvent(DevToDevEvents.PLAYER_HIT_POISON, parametersHitPoison);

            

            var parametersFellHole = new CustomEventParams();
            parametersFellHole.AddParam("int", matchStats.FellHole);
            parametersFellHole.AddParam("string", map);
            parametersFellHole.AddParam("string", mode);
            Analytics.CustomEvent(DevToDevEvents.PLAYER_FELL_HOLE, parametersFellHole);

            var parametersEatEnergy = new CustomEventParams();
            parametersEatEnergy.AddParam("int", matchStats.EatEnergy);
            parametersEatEnergy.AddParam("string", map);
            parametersEatEnergy.AddParam("string", mode);
            Analytics.CustomEvent(DevToDevEvents.PLAYER_EAT_ENERGY, parametersEatEnergy);

            var parametersMass = new CustomEventParams();
            // Mass is taken from the player's points and bucketed, so 1500 points go out as "1200
            // - 2000".
            parametersMass.AddParam("string", GetPlayerMassRange(selfResult.Points));
            parametersMass.AddParam("string", map);
            parametersMass.AddParam("string", mode);
            Analytics.CustomEvent(DevToDevEvents.PLAYER_GET_MASS, parametersMass);

            var parametersLevel = new CustomEventParams();
            parametersLevel.AddParam("int", selfResult.Level);
            parametersLevel.AddParam("string", map);
            parametersLevel.AddParam("string", mode);
            Analytics.CustomEvent(DevToDevEvents.PLAYER_GET_LEVEL, parametersLevel);
        }

        public static void SendGetDailyReward(int day)
        {
            var parameters = new CustomEventParams();
            // The day number is sent as its decimal string, so 3 is sent as "3".
            parameters.AddParam("string", day.ToString());
            Analytics.CustomEvent(DevToDevEvents.PLAYER_DAILY_BONUS, parameters);
        }

        public static void SendGoldPerMatch(int totalIncome, int matchesPlayed)
        {
            // Float division keeps fractions, so 1000 gold over 8 matches is 125, sent as
            // "101-150". With zero matches the result is infinity, or NaN when income is also
            // zero, and both fail every comparison and fall through to ">400".
            var goldPerMatch = totalIncome / (float) matchesPlayed;
            var range = GetAvgGoldPerMatchRange(goldPerMatch);
            var parameters = new CustomEventParams();
            parameters.AddParam("string", range);
            Analytics.CustomEvent(DevToDevEvents.PLAYER_GOLD_PER_MATCH, parameters);
        }

        public static async void CheckMissions()
        {
            // This runs as async void, so callers cannot await it, and the checks below start only
            // once the PlayFab manager resolves.
            var playFab = await App.Common.ResolveAsync<CPlayFabManager>();
            var missions = playFab.Missions.MissionsProgress.Value;

            // With no progress yet there is nothing to compare, and the saved snapshot is left as
            // it is.
            if (missions == null || missions.Count == 0)
                return;

            // The snapshot holds one Id and completion flag for each mission.
            var savedMissions = SaveSystem.LoadMissionsData();

            // On first run, or when the missions no longer match the saved list by count or Id, only
            // a snapshot is stored and no events are sent. Missions already completed at that
            // moment are never reported.
            if (savedMissions == null || savedMissions.Count == 0 || missions.Count != savedMissions.Count
                || missions.Exists(m => !savedMissions.Exists(sm => sm.MissionId == m.Id)))
            {
                savedMissions = new List<MissionLocalData>();
                missions.ForEach(m => savedMissions.Add(new MissionLocalData{MissionId = m.Id, IsCompleted = m.IsCompleted}));
                SaveSystem.SaveMissionsData(savedMissions);
                return;
            }
            
            // At this point every live mission Id exists in the saved list, so the Find below
            // always returns an entry.
            missions.ForEach(m =>
            {
                // An event is sent only for a mission that is complete now but was not complete in
                // the snapshot, and the event carries the mission Id.
                if (!m.IsCompleted)
                    return;
                
                var savedMission = savedMissions.Find(sm => sm.MissionId == m.Id);

                if (savedMission.IsCompleted)
                    return;
                    
                savedMission.IsCompleted = true;
                var parameters = new CustomEventParams();
                parameters.AddParam("string", savedMission.MissionId);
                Analytics.CustomEvent(DevToDevEvents.PLAYER_COMPLETE_QUEST, parameters);
            });
            
            // The list is written back once after the loop, whether or not any event was sent.
            SaveSystem.SaveMissionsData(savedMissions);
        }

        /**
         * PlayerMassStats
         */
        private static string GetPlayerMassRange(int mass)
        {
            // Each bound is exclusive, so 299 is "0 - 299" and 300 is "300 - 599", while negative
            // values land in the first bucket.
            if (mass < 300)
                return "0 - 299";
            if (mass < 600)
                return "300 - 599";
            if (mass < 800)
                return "600 - 799";
            if (mass < 1000)
                return "800 - 999";
            if (mass < 1200)
                return "1000 - 1199";
            if (mass < 2000) 
                return "1200 - 2000";
            return "> 2000";
        }
        
        /**
         * Earn Gold 5 match
         */
        private static string GetIncomeRange5(int income)
        {
            // These are the buckets for the fifth match, so 1250 gold is "1000 - 1299".
            if (income < 200)
                return "0 - 199";
            if (income < 500)
                return "200 - 499";
            if (income < 800)
                return "500 - 799";
            if (income < 1000)
                return "800 - 999";
            if (income < 1300)
                return "1000 - 1299";
            if (income < 1500)
                return "1300 - 1500";
            return "> 1500";
        }
        
        /**
         * Earn Gold 10 match
         */
        private static string GetIncomeRange10(int income)
        {
            // The tenth-match buckets are wider and reach up to 3000, so 2500 gold is "2000 -
            // 3000".
            if (income < 300)
                return "0 - 299";
            if (income < 600)
                return "300 - 599";
            if (income < 900)
                return "600 - 899";
            if (income < 1200)
                return "900 - 1199";
            if (income < 1500)
                return "1200 - 1499";
            if (income < 2000)
                return "1500 - 1999";
            if (income < 3000)
                return "2000 - 3000";
            return "> 3000";
        }
        
        /**
         * Earn Gold 15 match
         */
        private static string GetIncomeRange15(int income)
        {
            // The fifteenth-match buckets rise in steps of 500 up to 3000 and then in one step to
            // 5000, so 4200 gold is "3000 - 5000".
            if (income < 500)
                return "0 - 499";
            if (income < 1000)
                return "500 - 999";
            if (income < 1500)
                return "1000 - 1499";
            if (income < 2000)
                return "1500 - 1999";
            if (income < 2500)
                return "2000 - 2499";
            if (income < 3000)
                return "2500 - 2999";
            if (income < 5000)
                return "3000 - 5000";
            return "> 5000";
        }
        
        /**
         * Spent Gold 5 match
         */
        private static string GetExpensesRange5(int expenses)
        {
            // Each bound is one above its label's top, so the top value is included: 1000 is
            // "0-1000" and 1001 is "1001-1500".
            if (expenses < 1001)
                return "0-1000";
            if (expenses < 1501)
                return "1001-1500";
            if (expenses < 2001)
                return "1501-2000";
            if (expenses < 4001)
                return "2001-4000";
            return "> 4000";
        }
        
        /**
         * Spent Gold 10 match
         */
        private static string GetExpensesRange10(int expenses)
        {
            // These match the fifth-match steps up to 2000, then add 2001-3000 and 3001-5000, so
            // 4000 spent is "3001 - 5000".
            if (expenses < 1001)
                return "0-1000";
            if (expenses < 1501)
                return "1001-1500";
            if (expenses < 2001)
                return "1501-2000";
            if (expenses < 3001)
                return "2001-3000";
            if (expenses < 5001)
                return "3001 - 5000";
            return "> 5000";
        }
        
        /**
         * Spent Gold 15 match
         */
        private static string GetExpensesRange15(int expenses)
        {
            // The thresholds and labels are identical to the tenth-match table, so 10 and 15
            // matches share the same buckets.
            if (expenses < 1001)
                return "0-1000";
            if (expenses < 1501)
                return "1001-1500";
            if (expenses < 2001)
                return "1501-2000";
            if (expenses < 3001)
                return "2001-3000";
            if (expenses < 5001)
                return "3001 - 5000";
            return "> 5000";
        }

        private static string GetPercentageRange(float percentage)
        {
            // Ten-point buckets have upper bounds of 11, 21 and so on up to 91, so 10.9 is "0-10"
            // and any value from 91 up, including above 100, is "91-100".
            if (percentage < 11)
                return "0-10";
            if (percentage < 21)
                return "11-20";
            if (percentage < 31)
                return "21-30";
            if (percentage < 41)
                return "31-40";
            if (percentage < 51)
                return "41-50";
            if (percentage < 61)
                return "51-60";
            if (percentage < 71)
                return "61-70";
            if (percentage < 81)
                return "71-80";
            if (percentage < 91)
                return "81-90";
            return "91-100";
        }

        private static string GetAvgGoldPerMatchRange(float gold)
        {
            // 24.9 gives "0-25", 25 gives "26-50", 150.5 gives "101-150", and 401 or more gives
            // ">400".
            if (gold < 25)
                return "0-25";
            if (gold < 51)
                return "26-50";
            if (gold < 76)
                return "51-75";
            if (gold < 101)
                return "76-100";
            if (gold < 151)
                return "101-150";
            if (gold < 201)
                return "151-200";
            if (gold < 301)
                return "201-300";
            if (gold < 401)
                return "301-400";
            return ">400";
        }
    }
}
