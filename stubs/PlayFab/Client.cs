// Stand-in for PlayFab's client SDK (PlayFabClientAPI, PlayFabError, settings, the JSON serializer plugin): each call
// answers through its callback two frames later, computed by the in-process PlayFabServer; offline it answers an error.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    /// <summary>
    /// Only a few codes are declared here, and their numbers are implicit, unlike the real
    /// PlayFabErrorCode, whose many members carry fixed values; compare codes by name, not by
    /// number.
    /// </summary>
    public enum PlayFabErrorCode
    {
        Unknown, ServiceUnavailable, NotAuthenticated, AccountNotFound, InvalidParams, NameNotAvailable, ItemNotFound,
        WrongVirtualCurrency, WrongPrice, InsufficientFunds, InvalidReceipt, ReceiptAlreadyUsed, ReceiptCancelled,
        CloudScriptNotFound, InternalServerError
    }

    public class PlayFabError
    {
        public string ApiEndpoint, ErrorMessage;
        public PlayFabErrorCode Error;
        public string GenerateErrorReport() => $"{ApiEndpoint}: {Error}: {ErrorMessage}";
    }

    /// <summary>Thrown by the server's handlers; the client turns it into the error callback.</summary>
    internal sealed class PlayFabException : Exception
    {
        public readonly PlayFabErrorCode Code;
        public PlayFabException(PlayFabErrorCode code, string message) : base(message) { Code = code; }
    }

    /// <summary>
    /// TitleId is only stored here; the real SDK needs it to address the title's API.
    /// </summary>
    public static class PlayFabSettings { public static string TitleId { get; set; } }

    public enum PluginContract { PlayFab_Serializer }

    public interface ISerializerPlugin
    {
        T DeserializeObject<T>(string serialized);
        string SerializeObject(object obj);
    }

    public static class PluginManager
    {
        sealed class Json : ISerializerPlugin
        {
            public T DeserializeObject<T>(string serialized) => JsonConvert.DeserializeObject<T>(serialized);
            public string SerializeObject(object obj) => JsonConvert.SerializeObject(obj);
        }
        static readonly ISerializerPlugin Serializer = new Json();
        /// <summary>
        /// The contract and instance name are ignored and one Newtonsoft-backed serializer is
        /// always returned, whereas the real PluginManager returns the plugin registered for them.
        /// </summary>
        public static T GetPlugin<T>(PluginContract contract, string instanceName = "") => (T)Serializer;
    }

    public static class PlayFabClientAPI
    {
        /// <summary>Frames between a call and its callback.</summary>
        public static int AnswerFrames = 2;
        static readonly List<(int due, Action run)> Pending = new List<(int, Action)>();
        static int _frame;
        static string _session;

        static PlayFabClientAPI()
        {
            Engine.Updated += Pump;
            Engine.Resetting += () => { Pending.Clear(); _session = null; PlayFabServer.Drop(); };
        }

        static void Pump()
        {
            _frame++;
            foreach (var p in Pending.Where(p => p.due <= _frame).ToList()) { Pending.Remove(p); p.run(); }
        }

        public static bool IsClientLoggedIn() => _session != null;

        static void Call<TRes>(string api, Func<string, TRes> serve, Action<TRes> ok, Action<PlayFabError> fail, bool session = true)
        {
            Pending.Add((_frame + AnswerFrames, () =>
            {
                TRes result = default;
                PlayFabError error = null;
                try
                {
                    if (!Engine.Online) throw new PlayFabException(PlayFabErrorCode.ServiceUnavailable, "Cannot reach the server (offline)");
                    if (session && _session == null) throw new PlayFabException(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                    // Any exception while answering reaches the error callback, as
                    // InternalServerError unless it is a PlayFabException; the real
                    // ExecuteCloudScript instead reports script errors in the result's Error field
                    // through the success callback.
                    result = serve(_session);
                }
                catch (PlayFabException e) { error = new PlayFabError { ApiEndpoint = "/Client/" + api, Error = e.Code, ErrorMessage = e.Message }; }
                catch (Exception e) { error = new PlayFabError { ApiEndpoint = "/Client/" + api, Error = PlayFabErrorCode.InternalServerError, ErrorMessage = e.Message }; }
                try { if (error == null) ok?.Invoke(result); else fail?.Invoke(error); }
                catch (Exception e) { Debug.LogException(e); }
            }));
        }

        static void Login(string api, string key, bool? create, GetPlayerCombinedInfoRequestParams info, Action<LoginResult> ok, Action<PlayFabError> fail) =>
            Call(api, _ =>
            {
                var result = PlayFabServer.Login(key, create == true, info);
                _session = result.PlayFabId;
                return result;
            }, ok, fail, false);

        /// <summary>
        /// customData and extraHeaders are ignored in every call here, whereas the real SDK sends
        /// the headers and hands customData back in the result's CustomData.
        /// </summary>
        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Login("LoginWithAndroidDeviceID", "Android:" + request.AndroidDeviceId, request.CreateAccount, request.InfoRequestParameters, resultCallback, errorCallback);

        public static void LoginWithIOSDeviceID(LoginWithIOSDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Login("LoginWithIOSDeviceID", "IOS:" + request.DeviceId, request.CreateAccount, request.InfoRequestParameters, resultCallback, errorCallback);

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Login("LoginWithCustomID", "Custom:" + request.CustomId, request.CreateAccount, request.InfoRequestParameters, resultCallback, errorCallback);

        public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("GetPlayerCombinedInfo", id => new GetPlayerCombinedInfoResult { PlayFabId = id, InfoResultPayload = PlayFabServer.Payload(id, request.InfoRequestParameters) }, resultCallback, errorCallback);

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("GetTitleData", _ => new GetTitleDataResult { Data = PlayFabServer.TitleData() }, resultCallback, errorCallback);

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("GetCatalogItems", _ => new GetCatalogItemsResult { Catalog = PlayFabServer.Catalog() }, resultCallback, errorCallback);

        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("PurchaseItem", id => new PurchaseItemResult { Items = PlayFabServer.Purchase(id, request.ItemId, request.VirtualCurrency, request.Price) }, resultCallback, errorCallback);

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("ValidateGooglePlayPurchase", id => { PlayFabServer.Redeem(id, request.ReceiptJson); return new ValidateGooglePlayPurchaseResult(); }, resultCallback, errorCallback);

        public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<ValidateIOSReceiptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("ValidateIOSReceipt", id => { PlayFabServer.Redeem(id, request.ReceiptData); return new ValidateIOSReceiptResult(); }, resultCallback, errorCallback);

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("UpdatePlayerStatistics", id => { PlayFabServer.UpdateStatistics(id, request.Statistics); return new UpdatePlayerStatisticsResult(); }, resultCallback, errorCallback);

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("GetLeaderboard", _ => new GetLeaderboardResult { Leaderboard = PlayFabServer.Leaderboard(null, request.StatisticName, request.StartPosition, request.MaxResultsCount ?? 10, request.ProfileConstraints) }, resultCallback, errorCallback);

        /// <summary>
        /// The ranking is always centred on the logged-in player, whereas the real call centres on
        /// the request's PlayFabId when it is set.
        /// </summary>
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("GetLeaderboardAroundPlayer", id => new GetLeaderboardAroundPlayerResult { Leaderboard = PlayFabServer.Leaderboard(id, request.StatisticName, 0, request.MaxResultsCount ?? 10, request.ProfileConstraints) }, resultCallback, errorCallback);

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("UpdateUserTitleDisplayName", id => new UpdateUserTitleDisplayNameResult { DisplayName = PlayFabServer.SetDisplayName(id, request.DisplayName) }, resultCallback, errorCallback);

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("UpdateUserData", id => new UpdateUserDataResult { DataVersion = PlayFabServer.UpdateData(id, request.Data, request.KeysToRemove) }, resultCallback, errorCallback);

        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("AddUserVirtualCurrency", id => new ModifyUserVirtualCurrencyResult { VirtualCurrency = request.VirtualCurrency, Balance = PlayFabServer.AddVirtualCurrency(id, request.VirtualCurrency, request.Amount) }, resultCallback, errorCallback);

        /// <summary>FunctionResult is the function's JSON converted to TOut.</summary>
        public static void ExecuteCloudScript<TOut>(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            Call("ExecuteCloudScript", id => new ExecuteCloudScriptResult
            {
                FunctionName = request.FunctionName,
                FunctionResult = PlayFabServer.Run(id, request.FunctionName, request.FunctionParameter).ToObject<TOut>()
            }, resultCallback, errorCallback);
    }
}
