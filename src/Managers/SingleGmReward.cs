using System;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// A single-mode reward, earned by eating at least targetInPercent of the match's food.
    /// </summary>
    [Serializable]
    public class SingleGmReward
    {
        public int count;
        public int targetInPercent;
    }
}
