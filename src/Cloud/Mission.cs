/*
 * Holds one mission's identity, progress and reward. It derives completion, a capped progress text
 * and a 0-to-1 fraction from the current and required values.
 */
namespace SyvaNix.WelraTro.Cloud
{
    public class Mission
    {
        public string Id { get; set; }
        public string Description { get; set; }

        public int CurrentProgress { get; set; }
        public int RequiredValueForCompleted { get; set; }
        public bool IsCompleted => CurrentProgress >= RequiredValueForCompleted;
        
        /// <summary>
        /// Caps the shown progress at the target, so 7 of 5 reads 5/5.
        /// </summary>
        public string StringifyProgress => (IsCompleted ? RequiredValueForCompleted : CurrentProgress) + "/" + RequiredValueForCompleted;
        public float ProgressPercentage
        {
            get
            {
                // Zero progress or a zero target gives 0, which also avoids dividing by zero. A
                // zero target makes IsCompleted true while this stays 0. 3 of 4 gives 0.75, and 6
                // of 4 is capped at 1.
                if(CurrentProgress == 0 || RequiredValueForCompleted == 0) return 0;
                
                var percentage = (float)CurrentProgress / RequiredValueForCompleted;
                if (percentage > 1) percentage = 1;
                return percentage;
            }
        }
        

        public StatisticNameEnum MatchingStat { get; set; }
        
        public string RewardId { get; set; }
    }
}
