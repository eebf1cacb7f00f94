using System;

namespace SyvaNix.WelraTro.Cloud
{
    /// <summary>
    /// A finished match as sent to the server for its reward. Rewarded is whether the ad was
    /// watched.
    /// </summary>
    [Serializable]
    public class PF_MatchResult
    {
        public int Place;
        public bool Rewarded;
        public string GameMode;
        public int PlaceForFixedReward;
    }
}
