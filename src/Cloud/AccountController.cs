/*
 * Keeps the account contract held by CPlayFabManager in step with PlayFab. Once the manager
 * resolves on enable, every non-null payload rewrites the display name, crest and both highscores,
 * and the contract's commands turn into PlayFab calls. Each call first checks the login and
 * returns silently without one, and failures are only logged. Crest and name changes reach the
 * contract only after the server accepts them, and OnDisable drops every subscription at once.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using PlayFab;
using PlayFab.ClientModels;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Cloud
{
    /// <summary>
    /// Answers the account contract through PlayFab: profile values come from each payload, the
    /// check-in and rewards run as cloud scripts, and a granted reward refreshes the payload.
    /// </summary>
    public class AccountController : MonoBehaviour
    {
        private const string CREST_KEY = "CrestID";

        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        private CPlayFabManager _playFab;
        private CAccountController _contract;

        private async void OnEnable()
        {
            _playFab = await App.Common.ResolveAsync<CPlayFabManager>();
            _contract = _playFab.Account;

            _playFab.Payload.Where(p => p != null).Subscribe(ReadPayload).AddTo(_lifeTimeDisposables);
            // Check-in publishes the script's answer unchanged on CheckInResult, while both reward
            // scripts discard their answers and rely on the refreshed payload instead.
            _contract.CheckIn.Subscribe(_ => RunScript<PF_CheckInResult>("checkIn", null, r => _contract.CheckInResult.Value = r))
                .AddTo(_lifeTimeDisposables);
            // The ad count reaches the script as the field adsWatched of an anonymous object.
            _contract.ExecuteGetDailyReward.Subscribe(ads => RunScript<int>("getDailyReward", new { adsWatched = ads }, _ => _playFab.UpdatePayload.Execute()))
                .AddTo(_lifeTimeDisposables);
            _contract.ExecuteGetMatchReward.Subscribe(result => RunScript<object>("getMatchReward", result, _ => _playFab.UpdatePayload.Execute()))
                .AddTo(_lifeTimeDisposables);
            _contract.UpdateCrestID.Subscribe(UpdateCrestID).AddTo(_lifeTimeDisposables);
            _contract.UpdatePlayerName.Subscribe(UpdatePlayerName).AddTo(_lifeTimeDisposables);
        }

        private void OnDisable()
        {
            _lifeTimeDisposables.Clear();
        }

        private void ReadPayload(GetPlayerCombinedInfoResultPayload payload)
        {
            // A missing profile or name becomes an empty string, but a payload without the crest
            // key leaves the previous CrestID untouched.
            _contract.DisplayName.Value = payload.PlayerProfile?.DisplayName ?? string.Empty;
            if (payload.UserData != null && payload.UserData.TryGetValue(CREST_KEY, out var crest))
                _contract.CrestID.Value = crest.Value;

            var statistics = payload.PlayerProfile?.Statistics;
            _contract.Highscore.Value = StatValue(statistics, StatisticNameEnum.Highscore);
            _contract.HighscoreSingle.Value = StatValue(statistics, StatisticNameEnum.Highscore_Single);
        }

        private static int StatValue(List<StatisticModel> statistics, StatisticNameEnum name)
        {
            // Statistics are matched by the enum member's name, so member names must keep matching
            // the server's statistic names; a missing list or no match gives 0.
            return statistics?.FirstOrDefault(s => s.Name == name.ToString())?.Value ?? 0;
        }

        private void RunScript<T>(string function, object parameter, System.Action<T> onResult)
        {
            if (!_playFab.IsLogged) return;

            var request = new ExecuteCloudScriptRequest { FunctionName = function, FunctionParameter = parameter };
            PlayFabClientAPI.ExecuteCloudScript<T>(request,
                result => onResult((T)result.FunctionResult),
                error => Debug.LogError(error.GenerateErrorReport()));
        }

        private void UpdateCrestID(string crestId)
        {
            if (!_playFab.IsLogged) return;

            var request = new UpdateUserDataRequest { Data = new Dictionary<string, string> { { CREST_KEY, crestId } } };
            PlayFabClientAPI.UpdateUserData(request,
                _ => _contract.CrestID.Value = crestId,
                error => Debug.LogError(error.GenerateErrorReport()));
        }

        private void UpdatePlayerName(string playerName)
        {
            if (!_playFab.IsLogged) return;

            var request = new UpdateUserTitleDisplayNameRequest { DisplayName = playerName };
            PlayFabClientAPI.UpdateUserTitleDisplayName(request,
                _ => _contract.DisplayName.Value = playerName,
                error => Debug.LogError(error.GenerateErrorReport()));
        }
    }
}
