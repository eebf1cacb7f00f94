// Stand-in for PlayFab's PlayFab.ClientModels: the request/result models the game and its account controller use,
// with the fields the game reads or the in-process server (PlayFabServer) fills.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    /// <summary>
    /// Plain data holders with public fields and no logic. Each request carries what a call asks
    /// for, and each result carries what PlayFabServer builds, usually as JSON round-tripped copies
    /// of its stored lists. The GetPlayerCombinedInfoRequestParams flags choose which payload
    /// fields get filled; the others stay null.
    /// </summary>
    [Serializable]
    public class PlayerProfileViewConstraints { public bool ShowDisplayName, ShowStatistics, ShowTags; }

    /// <summary>Which parts of the account a login or GetPlayerCombinedInfo answers with.</summary>
    [Serializable]
    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetPlayerProfile, GetPlayerStatistics, GetUserVirtualCurrency, GetUserInventory, GetUserData, GetTitleData;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public PlayerProfileModel PlayerProfile;
        public Dictionary<string, int> UserVirtualCurrency;
        public List<ItemInstance> UserInventory;
        public Dictionary<string, UserDataRecord> UserData;
        public Dictionary<string, string> TitleData;
    }

    public class PlayerProfileModel
    {
        public string DisplayName;
        public List<StatisticModel> Statistics;
        public List<TagModel> Tags;
    }

    public class StatisticModel { public string Name; public int Value, Version; }
    public class StatisticUpdate { public string StatisticName; public int Value; }
    public class TagModel { public string TagValue; }
    public class UserDataRecord { public string Value; }

    public class AddUserVirtualCurrencyRequest { public string VirtualCurrency; public int Amount; }
    public class ModifyUserVirtualCurrencyResult { public string VirtualCurrency; public int Balance; }

    public class ItemInstance
    {
        public string ItemId, ItemClass, DisplayName;
    }

    public class CatalogItem
    {
        public string ItemId, ItemClass, CatalogVersion, DisplayName, Description, CustomData, ItemImageUrl;
        public Dictionary<string, uint> VirtualCurrencyPrices, RealCurrencyPrices;
        public List<string> Tags;
        public CatalogItemBundleInfo Bundle;
        public CatalogItemConsumableInfo Consumable;
        public CatalogItemContainerInfo Container;
        public bool CanBecomeCharacter, IsStackable, IsTradable;
    }

    public class CatalogItemBundleInfo { public List<string> BundledItems; public Dictionary<string, uint> BundledVirtualCurrencies; }
    public class CatalogItemConsumableInfo { }
    public class CatalogItemContainerInfo { }
    public class StoreItem { public Dictionary<string, uint> VirtualCurrencyPrices; }

    public class LoginWithAndroidDeviceIDRequest
    {
        public string AndroidDeviceId, AndroidDevice;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithIOSDeviceIDRequest
    {
        public string DeviceId, DeviceModel;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithCustomIDRequest
    {
        public string CustomId;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginResult
    {
        public string PlayFabId;
        public bool NewlyCreated;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class GetPlayerCombinedInfoRequest { public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
    public class GetPlayerCombinedInfoResult { public string PlayFabId; public GetPlayerCombinedInfoResultPayload InfoResultPayload; }
    public class GetTitleDataRequest { }
    public class GetTitleDataResult { public Dictionary<string, string> Data; }
    public class GetCatalogItemsRequest { public string CatalogVersion; }
    public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }

    public class PurchaseItemRequest { public string ItemId, VirtualCurrency, StoreId, CatalogVersion; public int Price; }
    public class PurchaseItemResult { public List<ItemInstance> Items; }

    public class ValidateGooglePlayPurchaseRequest { public string CurrencyCode, ReceiptJson, Signature; public uint? PurchasePrice; }
    public class ValidateGooglePlayPurchaseResult { }
    public class ValidateIOSReceiptRequest { public string CurrencyCode, ReceiptData; public int PurchasePrice; }
    public class ValidateIOSReceiptResult { }

    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult { }

    public class GetLeaderboardRequest
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetLeaderboardAroundPlayerRequest
    {
        public string StatisticName;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId, DisplayName;
        public int Position, StatValue;
        public PlayerProfileModel Profile;
    }

    public class ExecuteCloudScriptRequest { public string FunctionName; public object FunctionParameter; public bool? GeneratePlayStreamEvent; }
    public class ExecuteCloudScriptResult { public string FunctionName; public object FunctionResult; }

    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { public string DisplayName; }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; public List<string> KeysToRemove; }
    public class UpdateUserDataResult { public uint DataVersion; }
}
