using System;

namespace SyvaNix.WelraTro.Cloud
{
    /// <summary>
    /// The server's answer to the daily check-in. NextGrant is the Unix time, in seconds, from
    /// which the next reward can be collected.
    /// </summary>
    [Serializable]
    public class PF_CheckInResult
    {
        public int Streak;
        public bool Eligible;
        public int Reward;
        public string NextGrant;
    }
}
