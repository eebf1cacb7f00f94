using Common;
using UniRx;

namespace SyvaNix.WelraTro.Cloud
{
    /// <summary>
    /// The player's account on the server: profile values read from the login payload, the daily
    /// check-in, and the reward and profile requests.
    /// </summary>
    public class CAccountController : Contract<CAccountController>
    {
        [Output] public readonly ReactiveProperty<string> CrestID = new ReactiveProperty<string>();
        [Output] public readonly ReactiveProperty<string> DisplayName = new ReactiveProperty<string>();
        [Output] public readonly ReactiveProperty<int> Highscore = new ReactiveProperty<int>();
        [Output] public readonly ReactiveProperty<int> HighscoreSingle = new ReactiveProperty<int>();

        [Input] public readonly ReactiveCommand CheckIn = new ReactiveCommand();

        /// <summary>
        /// The last check-in answer; readers set it to null once they have used it.
        /// </summary>
        [Output] public readonly ReactiveProperty<PF_CheckInResult> CheckInResult = new ReactiveProperty<PF_CheckInResult>();

        /// <summary>
        /// True when the reward was tripled by an ad.
        /// </summary>
        [Input] public readonly ReactiveCommand<bool> ExecuteGetDailyReward = new ReactiveCommand<bool>();
        [Input] public readonly ReactiveCommand<PF_MatchResult> ExecuteGetMatchReward = new ReactiveCommand<PF_MatchResult>();
        [Input] public readonly ReactiveCommand<string> UpdateCrestID = new ReactiveCommand<string>();
        [Input] public readonly ReactiveCommand<string> UpdatePlayerName = new ReactiveCommand<string>();
    }
}
