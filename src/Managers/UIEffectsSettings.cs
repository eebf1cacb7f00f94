using SyvaNix.WelraTro.UI;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Tween settings shared by the reward and match-ended windows.
    /// </summary>
    [CreateAssetMenu(menuName = "Custom/UIEffectsSettings", fileName = "UIEffectsSettings")]
    public class UIEffectsSettings : ScriptableObject
    {
        public GetRewardFxSettings getRewardFxSettings = new GetRewardFxSettings();
        public MatchEndedElemFxSettings matchEndedElemFxSettings = new MatchEndedElemFxSettings();
    }
}
