using System.Collections.Generic;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Picks the bots of a match from the configured bot types and the user's difficulty level.
    /// </summary>
    public static class BotsHelper
    {
        /// <summary>
        /// Shares of easy and medium bots for difficulty levels -2 to 2; the rest are hard. Level
        /// -2 is all easy, 0 is a quarter easy and a quarter hard, 2 is three quarters hard.
        /// </summary>
        private static readonly float[] EasyShares = { 1f, 0.5f, 0.25f, 0f, 0f };
        private static readonly float[] MediumShares = { 0f, 0.5f, 0.5f, 0.5f, 0.25f };

        public static List<BotTypeData> GetTypesByDifficulty(BotDifficulty difficulty)
        {
            return App.Common.Resolve<CConfig>().Core.Bots.Types.FindAll(t => t.Difficulty == difficulty);
        }

        /// <summary>
        /// One difficulty per bot of the match, easiest first.
        /// </summary>
        public static BotDifficulty[] GetSchemeByLevel(int difficultyLevel)
        {
            var count = App.Common.Resolve<CConfig>().Core.Bots.TotalCount;
            var level = Mathf.Clamp(difficultyLevel, -2, 2) + 2;
            var easy = Mathf.RoundToInt(count * EasyShares[level]);
            var medium = Mathf.RoundToInt(count * MediumShares[level]);

            var scheme = new BotDifficulty[count];
            for (var i = 0; i < count; i++)
                scheme[i] = i < easy ? BotDifficulty.Easy : i < easy + medium ? BotDifficulty.Medium : BotDifficulty.Hard;
            return scheme;
        }
    }
}
