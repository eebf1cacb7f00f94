namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// One player's result of a match. Place is 1-based; FoodEatenPercentage is the player's share
    /// of the match's food, in percent.
    /// </summary>
    public struct PlayerMatchResult
    {
        public string Name;
        public int Place;
        public int Points;
        public int Reward;
        public string CrestId;
        public bool IsSelf;
        public int Level;
        public float FoodEatenPercentage;
    }
}
