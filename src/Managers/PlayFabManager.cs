/*
 * Logs the game into PlayFab and publishes the result through the CPlayFabManager contract. Awake
 * picks the title id from the inspector enum. OnEnable gives the contract a read-only new-profile
 * flag, wires its LoadSettings and UpdatePayload commands to title-data and combined-info
 * requests, and registers it. It then waits for the network contract and starts a login whenever
 * the connection becomes Connected while not logged in. A login takes the custom-id path in test
 * setups or the Android device-id path otherwise, and one shared success handler fills the
 * contract. All subscriptions live in one container that OnDisable clears.
 */
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UniRx;
using Common;

namespace SyvaNix.WelraTro.Managers
{
    public class PlayFabManager : MonoBehaviour
    {
        /// <summary>
        /// Selects which title constant Awake writes into PlayFabSettings.TitleId, so it must be
        /// set before any login request goes out.
        /// </summary>
        [SerializeField] private TitleEnum _titleType;

        [SerializeField] private GetPlayerCombinedInfoRequestParams _loginRequestParams;

        /// <summary>
        /// When true, login uses a fresh random custom id each time and the new-profile flag starts
        /// as true.
        /// </summary>
        [Header("WARNING! This field use only for test.")]
        [SerializeField] private bool _testFirstLaunch;

        /// <summary>
        /// A non-empty value switches login from the device id to this custom id.
        /// </summary>
        [SerializeField] private string _customId;

        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        /// <summary>
        /// Backing store for the contract's LoginWithNewProfile; each successful login overwrites
        /// it with result.NewlyCreated.
        /// </summary>
        private readonly BoolReactiveProperty _loginWithNewProfile = new BoolReactiveProperty();

        private CPlayFabManager _contract;

        private const string DEVELOPMENT_TITLE = "YOUR_DEVELOPMENT_TITLE_ID";
        private const string RELEASE_TITLE = "YOUR_RELEASE_TITLE_ID";

        public enum LoginState
        {
            None, Logged, Error, NotReachable
        }

        public enum TitleEnum
        {
            Development, Release
        }

        private void Awake()
        {
            _loginWithNewProfile.Value = _testFirstLaunch;
            switch (_titleType)
            {
                case TitleEnum.Development:
                    PlayFabSettings.TitleId = DEVELOPMENT_TITLE;
                    break;
                case TitleEnum.Release:
                    PlayFabSettings.TitleId = RELEASE_TITLE;
                    break;
            }
        }

        private async void OnEnable()
        {
            _contract = this.Get<CPlayFabManager>();

            // Assigned before Register below, so code that resolves the contract through
            // App.Common finds this property already set.
            _contract.LoginWithNewProfile = new ReadOnlyReactiveProperty<bool>(_loginWithNewProfile);

            _contract.LoadSettings.Subscribe(x => { LoadSettingsFromTitleData(); }).AddTo(_lifetimeDisposables);
            _contract.UpdatePayload.Subscribe(x => { UpdatePayload(); }).AddTo(_lifetimeDisposables);

            // The contract is registered before the network await, so it can be resolved while no
            // login has been tried yet and LoginState still holds its default, None.
            App.Common.Register(_contract);

            var internetManager = await App.Common.ResolveAsync<CNetworkManager>();
            internetManager.InternetStatus.Subscribe(s =>
            {
                switch (s)
                {
                    case NetworkManager.InternetStatus.None:
                        // None leaves LoginState untouched.
                        break;
                    case NetworkManager.InternetStatus.NotReachable:
                        _contract.LoginState.Value = LoginState.NotReachable;

                        break;
                    case NetworkManager.InternetStatus.Connected:
                        // Only Logged skips the attempt. After a drop, NotReachable overwrites
                        // Logged, so the sequence Connected, NotReachable, Connected logs in
                        // again, and an Error state is retried on the next Connected as well.
                        if (_contract.LoginState.Value != LoginState.Logged)
                        {
                            TryLoginToPlayFab();
                        }
                        break;
                }
            }).AddTo(_lifetimeDisposables);
        }

        private void OnDisable()
        {
            // Clear, not Dispose: the container stays usable, so re-enabling brings back these
            // subscriptions.
            _lifetimeDisposables.Clear();
        }

        private void LoadSettingsFromTitleData()
        {
            var request = new GetTitleDataRequest
            {
            };

            PlayFabClientAPI.GetTitleData(request, result =>
            {
                // The key depends on the build type, and that key must be present in the returned
                // title data.
                string cipherData = result.Data[Debug.isDebugBuild ? "Core_DEBUG" : "Core_RELEASE"];
                string data = BayatGames.SaveGameFree.SaveGame.Encoder.Decode(cipherData, BayatGames.SaveGameFree.SaveGame.EncodePassword);

                // Setting the property pushes the decoded settings to every RemoteCoreData
                // subscriber; on failure it keeps its previous value.
                _contract.RemoteCoreData.Value = Newtonsoft.Json.JsonConvert.DeserializeObject<CoreData>(data);
            }, error =>
            {
                Debug.Log("Got error getting titleData:");
                Debug.Log(error.GenerateErrorReport());
            });
        }

        private void TryLoginToPlayFab()
        {
            // Payload, id and new-profile flag are set before LoginState and OnLogin, so listeners
            // on either see the filled data.
            System.Action<LoginResult> responseHandler = result =>
            {
                _loginWithNewProfile.Value = result.NewlyCreated;
                _contract.Payload.Value = result.InfoResultPayload;
                _contract.PlayFabID.Value = result.PlayFabId;
                _contract.LoginState.Value = LoginState.Logged;
                _contract.OnLogin.Execute();
            };
            System.Action<PlayFabError> errorHandler = error =>
            {
                // Error is not Logged, so the next Connected status starts another attempt.
                _contract.LoginState.Value = LoginState.Error;
                Debug.LogError("Failed to login into PlayFab: " + error.ErrorMessage);
            };

            // Either test field routes to the custom-id login; otherwise the Android device-id
            // request is sent.
            if (_testFirstLaunch || !string.IsNullOrEmpty(_customId))
            {
                Debug.LogError("LOGIN WITH CUSTOM ID FOR TEST!");
                OtherLogin(responseHandler, errorHandler);
            }
            else
            {
                AndroidLogin(responseHandler, errorHandler);
            }
        }

        private void AndroidLogin(System.Action<LoginResult> responseHandler, System.Action<PlayFabError> errorHandler)
        {
            // CreateAccount makes the first login from a device create the player, which comes
            // back as result.NewlyCreated = true.
            var request = new LoginWithAndroidDeviceIDRequest
            {
                CreateAccount = true,
                AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
                AndroidDevice = SystemInfo.deviceModel,
                InfoRequestParameters = _loginRequestParams
            };
            PlayFabClientAPI.LoginWithAndroidDeviceID(
                request,
                responseHandler,
                errorHandler
            );
        }

        /// <summary>
        /// Same request shape as AndroidLogin, using the iOS device-id fields.
        /// </summary>
        private void IOSLogin(System.Action<LoginResult> responseHandler, System.Action<PlayFabError> errorHandler)
        {
            var request = new LoginWithIOSDeviceIDRequest
            {
                CreateAccount = true,
                DeviceId = SystemInfo.deviceUniqueIdentifier,
                DeviceModel = SystemInfo.deviceModel,
                InfoRequestParameters = _loginRequestParams
            };
            PlayFabClientAPI.LoginWithIOSDeviceID(
                request,
                responseHandler,
                errorHandler
            );
        }

        private void OtherLogin(System.Action<LoginResult> responseHandler, System.Action<PlayFabError> errorHandler)
        {
            string id;
            // A test launch draws an 8-character random id, so every login creates a new account;
            // otherwise the configured id is used, with "1" when it is empty.
            if (_testFirstLaunch)
                id = App.Miscellaneous.RandomString(8);
            else
                id = string.IsNullOrEmpty(_customId) ? "1" : _customId;

            var request = new LoginWithCustomIDRequest
            {
                CreateAccount = true,
                CustomId = id,
                InfoRequestParameters = _loginRequestParams
            };
            PlayFabClientAPI.LoginWithCustomID(
                request,
                responseHandler,
                errorHandler
            );
        }

        private void UpdatePayload()
        {
            // Without a live logged-in session the request is skipped silently.
            if (!_contract.IsLogged)
                return;

            // Reuses the login request parameters, so the refreshed payload holds the same
            // sections as the one from login.
            var request = new GetPlayerCombinedInfoRequest
            {
                InfoRequestParameters = _loginRequestParams
            };
            PlayFabClientAPI.GetPlayerCombinedInfo(request, result =>
            {
                _contract.Payload.Value = result.InfoResultPayload;
                Debug.Log("Successfully updated player info payload!");
            }, error =>
            {
                // On failure only the report is logged, and Payload keeps its last value.
                Debug.LogError(error.GenerateErrorReport());
            });
        }
    }
}
