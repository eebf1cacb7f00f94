using System;
using System.Collections.Generic;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Gameplay numbers; also sent by the server as JSON and cached locally. Times are in seconds;
    /// the match times count whole ticks.
    /// </summary>
    [Serializable]
    public class CoreData
    {
        public int PrepareTime;
        public int RoundTime;
        public int EndCountdownTime;
        public int RespawnTime;

        public float PlayerUnitsRadius;
        public PlayerConfig PlayersConfig = new PlayerConfig();
        public BotsData Bots = new BotsData();
        public MapData Map = new MapData();

        public float CameraBaseDistance;
        public float CameraOffset;

        public BombsData Bombs = new BombsData();
        public EffectData FireBurning = new EffectData();
        public EffectData Poisoning = new EffectData();
        public FogData Fog = new FogData();
        public SpeedBoostData SpeedBoost = new SpeedBoostData();
        public int FallingFloorMaxTier;
        public float FoodMagneticSpeed;

        /// <summary>
        /// Reward per place, best first; places past the end get the last one.
        /// </summary>
        public int[] Rewards = new int[0];
        public int PlaceForFixedAdsVideoReward;
        public float AdRewardMultiplier;
        public SingleGmReward[] SingleRewards = new SingleGmReward[0];

        public float CheckOnOpenWindowTimeout;
        public float DurationCheckOnLoadMenu;
        public float DurationCheckOnMatchEnded;

        /// <summary>
        /// Seconds each comic page stays before the next, one per page.
        /// </summary>
        public float[] IntervalsBetweenComics = new float[0];
        public float SkipIntervalBetweenComics;
        public string PrivacyPolicyURL;

        [Serializable]
        public class BotsData
        {
            public bool Enabled;
            /// <summary>
            /// Bots in a match, not counting the player.
            /// </summary>
            public int TotalCount;
            public bool SpawnAccordingToUserSkill;
            public bool LogDifficultyLevels;
            public List<BotTypeData> Types = new List<BotTypeData>();
            public float MinStartDelay;
            public float MaxStartDelay;
            /// <summary>
            /// At or below this level a bot hunts no one.
            /// </summary>
            public int PeaceLevel;
            public int AttractedBotsCount;
            /// <summary>
            /// Measured edge to edge.
            /// </summary>
            public float AttractionRadius;
            public float AttractionRadiusCheckInterval;
            public float MaxAttractionTime;
            public float AttractionCooldown;
        }

        [Serializable]
        public class MapData
        {
            public float XSizeUnits;
            public float ZSizeUnits;
        }

        [Serializable]
        public class BombsData
        {
            public bool AffectFood;
            public float FoodAffectDivider;
            public float ExplosionUpdardsModifier;
            public float CameraShakeForce;
            public int MaxAffectingLevel;
        }

        /// <summary>
        /// A damage over time: a tick every EffectTick for EffectTime, each taking TickDamageRatio of
        /// a level's points.
        /// </summary>
        [Serializable]
        public class EffectData
        {
            public float EffectTime;
            public float EffectTick;
            public float TickDamageRatio;
            public int MaxAffectingLevel;
        }

        [Serializable]
        public class FogData
        {
            public float SpeedCoeff;
            public int MaxAffectingLevel;
        }

        [Serializable]
        public class SpeedBoostData
        {
            public float BoostRatio;
            public float EffectTime;
        }
    }
}
