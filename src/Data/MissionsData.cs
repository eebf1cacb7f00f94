/*
 * Defines a mission entry (id, description, the statistic to track, the required value and a
 * reward id) and a ScriptableObject asset, created from the Custom/Missions menu, that lists them.
 */
using System;
using System.Collections.Generic;
using SyvaNix.WelraTro.Cloud;
using UnityEngine;

namespace SyvaNix.WelraTro.Data
{
    [Serializable]
    public class MissionDataElement
    {
        public string MissionId;
        public string Description;
        public StatisticNameEnum MatchingStat;
        public int RequiredValueToCompleted;
        public string RewardId;
    }
    
    [CreateAssetMenu(menuName = "Custom/Missions", fileName = "MissionsData", order = 3)]
    public class MissionsData : ScriptableObject
    {
        [Header("Missions")]
        public List<MissionDataElement> missions;
    }
}
