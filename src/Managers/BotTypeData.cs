using System;
using SyvaNix.WelraTro.Components;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// One kind of bot. Periods and times are in seconds; ViewZoneIncreaseRate is a share of the
    /// base view radius added every ViewZoneIncreasePeriod.
    /// </summary>
    [Serializable]
    public class BotTypeData
    {
        public string NameAdditionTmp;
        public BotDifficulty Difficulty;
        public int BotsCount;
        public float MoveSpeedCoeff;
        public float InvisMoveSpeedCoeff;
        public float ViewZoneRadius;
        public float ViewZoneIncreasePeriod;
        public float ViewZoneIncreaseRate;
        public float PursuitMaxTime;
        public float PursuitCooldown;
        public BotFoodRetargetTypes FoodToPlayerRetarget;
        public bool CanStartEscapeInPursiut;
        public bool CanStartEscapeWhenAttracted;
        public bool RetargetToClosestPlayerInPursuit;
        public bool CanPursueNonPlayers;
        public bool TopLevelFoodFirst;
    }
}
