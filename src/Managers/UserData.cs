using System;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// The user's progress, saved locally. A new instance holds a first run's values: the first map
    /// and mode, difficulty 0 (of -2..2), ads on, and an empty name that is shown as "Player".
    /// </summary>
    [Serializable]
    public class UserData
    {
        public string playerName = string.Empty;
        public string crestId = "C01";
        public string skinId;
        public int softCurrency;
        public int highscore;
        public int highscoreSingle;
        public int selectedMap;
        public int selectedMode;
        public int difficultyLevel;
        public int indexColorOfFifthDayBox;
        public int nextRequestAboutRateUs;
        /// <summary>
        /// Unix time, in seconds, of the last daily reward.
        /// </summary>
        public string timestamp;
        public bool firstMatchPlayed;
        public bool comicsViewed;
        public bool informedAboutDailyReward;
        public bool informedAboutGameplay;
        public bool gaveRating;
        public bool showAds = true;
        public bool showButtonsInMainMenu;
    }
}
