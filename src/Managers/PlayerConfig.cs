using System;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Player and bot numbers; a player's level indexes Levels, whose last entry is the top level.
    /// </summary>
    [Serializable]
    public class PlayerConfig
    {
        public float BaseMoveSpeed;
        public float BaseBotMoveSpeed;
        public float BaseRotationSpeed;
        public float BaseSize;
        public float BaseMass;
        public float MassStep;
        public float PlayerDrag;
        public float BotDrag;
        public float DashForce;
        public float EatingOverlapCoeff;
        public int EatStartLevel;
        public PlayerLevelData[] Levels = new PlayerLevelData[0];
    }

    [Serializable]
    public class PlayerLevelData
    {
        /// <summary>
        /// Points needed to reach this level.
        /// </summary>
        public int Points;
        /// <summary>
        /// Points the eater of a player at this level gets.
        /// </summary>
        public int PlayerEatenPoints;
        public float SizeCoeff;
        public float MoveSpeedCoeff;
        public float RotationSpeedCoeff;
        public float CameraAngle;
        public float CameraDistanceCoeff;
        /// <summary>
        /// Share of poison and fire damage removed, e.g. 0.25 removes a quarter.
        /// </summary>
        public float PoisonResistanceCoeff;
    }
}
