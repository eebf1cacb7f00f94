/*
 * Holds the reactive inputs and outputs through which other code reaches PlayFab state: login
 * state, player id, the combined-info payload and remote CoreData. PlayFabManager in this document
 * fills it on enable, wiring LoadSettings and UpdatePayload to its own requests and setting
 * LoginWithNewProfile, while Initialize fetches the sub-controllers exposed as properties.
 */
using Common;
using UniRx;
using SyvaNix.WelraTro.Cloud;

namespace SyvaNix.WelraTro.Managers
{
    public class CPlayFabManager : Contract<CPlayFabManager>
    {
        [Output]
        public ReadOnlyReactiveProperty<bool> LoginWithNewProfile;

        [Output]
        public CLeaderboardController Leaderboard { get; private set; }
        [Output]
        public CStatisticController Statistics { get; private set; }
        [Output]
        public CAccountController Account { get; private set; }
        [Output]
        public CMissionController Missions { get; private set; }
        [Output]
        public CStoreController Store { get; private set; }
        [Output]
        public CUserInventory UserInventory { get; private set; }

        [Output]
        public readonly ReactiveProperty<PlayFabManager.LoginState> LoginState = new ();
        [Output]
        public readonly ReactiveProperty<CoreData> RemoteCoreData = new ();

        [Input]
        public readonly ReactiveCommand LoadSettings = new ();

        [Output]
        public readonly ReactiveCommand OnLogin = new ();

        [Input]
        public readonly ReactiveCommand UpdatePayload = new ();

        [Output]
        public readonly ReactiveProperty<PlayFab.ClientModels.GetPlayerCombinedInfoResultPayload> Payload = new ();

        [Output]
        public readonly StringReactiveProperty PlayFabID = new ();

        /// <summary>
        /// Both checks must hold: after a failed or dropped login LoginState is Error or
        /// NotReachable, so this is false even if the SDK still reports a client session.
        /// </summary>
        [Output]
        public bool IsLogged => PlayFab.PlayFabClientAPI.IsClientLoggedIn() && LoginState.Value == PlayFabManager.LoginState.Logged;

        protected override void Initialize()
        {
            Leaderboard = GetSub<CLeaderboardController>();
            Statistics = GetSub<CStatisticController>();
            Account = GetSub<CAccountController>();
            Missions = GetSub<CMissionController>();
            Store = GetSub<CStoreController>();
            UserInventory = GetSub<CUserInventory>();
        }
    }
}
