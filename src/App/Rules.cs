namespace App
{
    public static class Rules
    {
        /// <summary>
        /// Levels at which every skin moves to its next stage, as in each skin's Switches.
        /// </summary>
        private static readonly int[] SkinSwitchLevels = { 2, 4, 6, 8 };

        /// <summary>
        /// The 0-based skin stage of a player at the level: the number of switch levels reached.
        /// </summary>
        public static int SkinLevelIndexByPlayerLevel(int playerLevel)
        {
            var index = 0;
            foreach (var level in SkinSwitchLevels)
                if (playerLevel >= level) index++;
            return index;
        }
    }
}
