/*
 * Holds the analytics event names as string constants, each the lower-case form of its constant's
 * name. Being const, each value is compiled into the code that uses it, so renaming an event means
 * changing the string and not only the identifier.
 */
namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Names of the analytics events.
    /// </summary>
    public static class DevToDevEvents
    {
        /// <summary>
        /// Each value must stay unique, or two constants would name the same event.
        /// </summary>
        public const string PLAYER_BUY_MAP = "player_buy_map";
        public const string PLAYER_BUY_SKIN = "player_buy_skin";
        public const string PLAYER_CLICK_FREE_COINS = "player_click_free_coins";
        public const string PLAYER_CLICK_STARTER_PACK = "player_click_starter_pack";
        public const string PLAYER_COMPLETE_QUEST = "player_complete_quest";
        public const string PLAYER_DAILY_BONUS = "player_daily_bonus";
        public const string PLAYER_DIED = "player_died";
        /// <summary>
        /// Earn and waste events come as three fixed constants each, one per suffix; nothing here
        /// builds a name from a number, so any other amount needs its own constant.
        /// </summary>
        public const string PLAYER_EARN_GOLD_5 = "player_earn_gold_5";
        public const string PLAYER_EARN_GOLD_10 = "player_earn_gold_10";
        public const string PLAYER_EARN_GOLD_15 = "player_earn_gold_15";
        public const string PLAYER_WASTED_GOLD_5 = "player_wasted_gold_5";
        public const string PLAYER_WASTED_GOLD_10 = "player_wasted_gold_10";
        public const string PLAYER_WASTED_GOLD_15 = "player_wasted_gold_15";
        public const string PLAYER_EAT_ENERGY = "player_eat_energy";
        public const string PLAYER_FELL_HOLE = "player_fell_hole";
        public const string PLAYER_GET_LEVEL = "player_get_level";
        public const string PLAYER_GET_MASS = "player_get_mass";
        public const string PLAYER_GET_PLACE = "player_get_place";
        public const string PLAYER_GET_SKIN = "player_get_skin";
        public const string PLAYER_GOLD_PER_MATCH = "player_gold_per_match";
        public const string PLAYER_HIT_BOMB = "player_hit_bomb";
        public const string PLAYER_HIT_FIRE = "player_hit_fire";
        public const string PLAYER_HIT_FREEZE = "player_hit_freeze";
        public const string PLAYER_HIT_POISON = "player_hit_poison";
        public const string PLAYER_LEAVE_GAME = "player_leave_game";
        public const string PLAYER_PRESS_BANK = "player_press_bank";
        public const string PLAYER_PRESS_COLLECT = "player_press_collect";
        public const string PLAYER_PRESS_FAQ = "player_press_faq";
        public const string PLAYER_PRESS_RATINGS = "player_press_ratings";
        public const string PLAYER_PRESS_SETTINGS = "player_press_settings";
        public const string PLAYER_PRESS_SKINS = "player_press_skins";
        public const string PLAYER_SOLO_POINTS = "player_solo_points";
        public const string PLAYER_START_GAME = "player_start_game";
        /// <summary>
        /// This is one fixed event name, and the x3 is part of the name only.
        /// </summary>
        public const string PLAYER_WATCH_ADS_X3 = "player_watch_ads_x3";
    }
}
