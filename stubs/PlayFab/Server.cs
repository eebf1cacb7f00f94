// Stand-in for the game's PlayFab title on the server side, in process: accounts with coins, inventory, user data,
// tags and statistics; leaderboards; the catalog, title data, statistic definitions and other players from
// PlayFab/seed.json; the title's CloudScript functions written in C#. Accounts are kept as JSON in
// Application.persistentDataPath/playfab-server.json after every change; Engine.Reset drops them from memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    /// <summary>
    /// Every entry point looks the account up through P, which throws AccountNotFound, changes it
    /// and then calls Save, which rewrites the whole State file. St loads again whenever the state
    /// was dropped or persistentDataPath has changed. Load also fills _seed and _title, so
    /// TitleData and Catalog touch St first with the discard. Leaderboards and the display-name
    /// check cover both the stored accounts and the seed's read-only players. Failures are thrown
    /// as PlayFabException carrying a PlayFab error code.
    /// </summary>
    public static class PlayFabServer
    {
        /// <summary>The server's clock (daily rewards, statistic resets); a test may replace it.</summary>
        public static Func<DateTime> UtcNow = () => DateTime.UtcNow;
        public const string FileName = "playfab-server.json";
        /// <summary>Tag values read "title.&lt;4-character title id&gt;.&lt;tag&gt;"; the game drops the first 11 characters.</summary>
        const string TagPrefix = "title.5EED.";
        /// <summary>A Monday: weekly statistics reset on Mondays at 00:00 UTC, daily ones at midnight, monthly on the 1st.</summary>
        static readonly DateTime Monday = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

#pragma warning disable CS0649 // filled by the JSON reader
        sealed class StatDef { public string Name, Aggregation, Reset; }

        sealed class Player
        {
            public string PlayFabId, DisplayName;
            public List<string> Logins = new List<string>(), Tags = new List<string>();
            public Dictionary<string, int> Currency = new Dictionary<string, int>(), Stats = new Dictionary<string, int>(), Versions = new Dictionary<string, int>();
            public List<ItemInstance> Inventory = new List<ItemInstance>();
            public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
            public uint DataVersion;
            public int Streak;
            public DateTime? LastGrant, NextGrant;
        }

        sealed class Seed
        {
            public Dictionary<string, JToken> TitleData;
            public Dictionary<string, int> Currencies;
            public List<StatDef> Statistics;
            public List<CatalogItem> Catalog;
            public List<Player> Players;
        }

#pragma warning restore CS0649
        sealed class State { public List<Player> Players = new List<Player>(); public List<string> Receipts = new List<string>(); public int LastId; }

        static State _state;
        static Seed _seed;
        static Dictionary<string, string> _title;
        static string _path;

        static string FilePath => Path.Combine(Application.persistentDataPath, FileName);
        static State St => _state != null && _path == FilePath ? _state : Load();
        /// <summary>The accounts, then the seed's other players (not stored).</summary>
        static IEnumerable<Player> Everyone => St.Players.Concat(_seed.Players);

        internal static void Drop() => _state = null;

        static State Load()
        {
            _path = FilePath;
            _seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayFab", "seed.json")));
            foreach (var item in _seed.Catalog) item.Tags ??= new List<string>();
            _title = _seed.TitleData.ToDictionary(t => t.Key, t => t.Value.Type == JTokenType.String ? (string)t.Value : t.Value.ToString(Formatting.None));
            return _state = File.Exists(_path) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(_path)) : new State();
        }

        static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonConvert.SerializeObject(_state, Formatting.Indented));
        }

        static T Copy<T>(T o) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(o));
        static PlayFabException Error(PlayFabErrorCode code, string message) => new PlayFabException(code, message);
        static Player P(string id) => St.Players.Find(p => p.PlayFabId == id) ?? throw Error(PlayFabErrorCode.AccountNotFound, "No account " + id);
        static CatalogItem Item(string id) => _seed.Catalog.Find(c => c.ItemId == id) ?? throw Error(PlayFabErrorCode.ItemNotFound, "No catalog item " + id);
        static int Balance(Player p, string code) => p.Currency.TryGetValue(code, out var v) ? v : 0;
        static void AddCurrency(Player p, string code, int amount) => p.Currency[code] = Balance(p, code) + amount;
        static int[] Ints(string key) => JsonConvert.DeserializeObject<int[]>(_title[key]);
        static string Unix(DateTime t) => new DateTimeOffset(DateTime.SpecifyKind(t, DateTimeKind.Utc)).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);

        internal static Dictionary<string, string> TitleData() { _ = St; return new Dictionary<string, string>(_title); }
        internal static List<CatalogItem> Catalog() { _ = St; return Copy(_seed.Catalog); }

        internal static LoginResult Login(string key, bool create, GetPlayerCombinedInfoRequestParams info)
        {
            var p = St.Players.Find(x => x.Logins.Contains(key));
            var created = p == null;
            if (created)
            {
                if (!create) throw Error(PlayFabErrorCode.AccountNotFound, "User not found");
                p = new Player { PlayFabId = (0x5EED0000 + ++_state.LastId).ToString("X16"), Logins = { key }, Currency = new Dictionary<string, int>(_seed.Currencies) };
                _state.Players.Add(p);
                Save();
            }
            return new LoginResult { PlayFabId = p.PlayFabId, NewlyCreated = created, InfoResultPayload = Payload(p.PlayFabId, info) };
        }

        /// <summary>
        /// The GetPlayerStatistics flag is ignored here, and the payload has no statistics list,
        /// unlike PlayFab, which answers that flag with the player's statistics.
        /// </summary>
        internal static GetPlayerCombinedInfoResultPayload Payload(string id, GetPlayerCombinedInfoRequestParams q)
        {
            var p = P(id);
            return q == null ? null : Copy(new GetPlayerCombinedInfoResultPayload
            {
                PlayerProfile = q.GetPlayerProfile ? Profile(p, q.ProfileConstraints) : null,
                UserVirtualCurrency = q.GetUserVirtualCurrency ? p.Currency : null,
                UserInventory = q.GetUserInventory ? p.Inventory : null,
                UserData = q.GetUserData ? p.Data : null,
                TitleData = q.GetTitleData ? _title : null,
            });
        }

        static PlayerProfileModel Profile(Player p, PlayerProfileViewConstraints c) => new PlayerProfileModel
        {
            DisplayName = c == null || c.ShowDisplayName ? p.DisplayName : null,
            Statistics = c?.ShowStatistics == true ? p.Stats.Keys.Where(n => Stat(p, n) != null).Select(n => new StatisticModel { Name = n, Value = p.Stats[n], Version = Version(Def(n)) }).ToList() : null,
            Tags = c?.ShowTags == true ? p.Tags.Select(t => new TagModel { TagValue = TagPrefix + t }).ToList() : null,
        };

        /// <summary>Adds the item to the inventory; a bundle also adds its currencies and items, and a bundle tagged
        /// "consumable" (a coin pack) is used up as it is credited, so only its contents stay.</summary>
        static void Grant(Player p, CatalogItem item, List<ItemInstance> added)
        {
            foreach (var c in item.Bundle?.BundledVirtualCurrencies ?? new Dictionary<string, uint>()) AddCurrency(p, c.Key, (int)c.Value);
            foreach (var id in item.Bundle?.BundledItems ?? new List<string>()) Grant(p, Item(id), added);
            if (item.Bundle != null && item.Tags.Contains("consumable")) return;
            var instance = new ItemInstance { ItemId = item.ItemId, ItemClass = item.ItemClass, DisplayName = item.DisplayName };
            p.Inventory.Add(instance);
            added.Add(instance);
        }

        internal static List<ItemInstance> Purchase(string id, string itemId, string currency, int price)
        {
            var p = P(id);
            var item = Item(itemId);
            if (currency == null || currency == "RM" || item.VirtualCurrencyPrices == null || !item.VirtualCurrencyPrices.TryGetValue(currency, out var cost))
                throw Error(PlayFabErrorCode.WrongVirtualCurrency, $"{itemId} is not sold for {currency}");
            if (cost != price) throw Error(PlayFabErrorCode.WrongPrice, $"{itemId} costs {cost} {currency}, not {price}");
            if (Balance(p, currency) < price) throw Error(PlayFabErrorCode.InsufficientFunds, $"{price} {currency} needed, {Balance(p, currency)} held");
            AddCurrency(p, currency, -price);
            var added = new List<ItemInstance>();
            Grant(p, item, added);
            Save();
            return Copy(added);
        }

        internal static int AddVirtualCurrency(string id, string currency, int amount)
        {
            var p = P(id);
            AddCurrency(p, currency, amount);
            Save();
            return Balance(p, currency);
        }

        /// <summary>A store receipt ({"json": "{\"productId\":...}", "signature": ...} or the inner JSON itself) grants the
        /// catalog item named by productId, once per order.</summary>
        internal static void Redeem(string id, string receipt)
        {
            var p = P(id);
            JObject json;
            try
            {
                // Only the JSON is read and no signature or store check is made, unlike PlayFab,
                // which validates a receipt with Google Play or the App Store before granting
                // anything.
                json = JObject.Parse(receipt);
                if (json["json"] != null) json = JObject.Parse((string)json["json"]);
            }
            catch (Exception) { throw Error(PlayFabErrorCode.InvalidReceipt, "The receipt is not readable"); }
            var productId = (string)json["productId"] ?? throw Error(PlayFabErrorCode.InvalidReceipt, "The receipt names no product");
            if ((int?)json["purchaseState"] == 1) throw Error(PlayFabErrorCode.ReceiptCancelled, "The purchase was cancelled");
            var key = (string)(json["orderId"] ?? json["purchaseToken"] ?? json["transactionId"]) ?? json.ToString(Formatting.None);
            if (_state.Receipts.Contains(key)) throw Error(PlayFabErrorCode.ReceiptAlreadyUsed, "Receipt already used: " + key);
            Grant(p, Item(productId), new List<ItemInstance>());
            _state.Receipts.Add(key);
            Save();
        }

        static StatDef Def(string name) => _seed.Statistics.Find(d => d.Name == name) ?? new StatDef { Name = name, Aggregation = "Last" };

        /// <summary>
        /// Versions here are computed from the calendar: a daily statistic gets the days since
        /// Monday, a weekly one that count divided by 7, and a monthly one Year*12+Month. This is
        /// unlike PlayFab, whose version numbers start at 0 and go up by one at each reset.
        /// </summary>
        static int Version(StatDef d)
        {
            var now = UtcNow();
            var days = (int)(DateTime.SpecifyKind(now, DateTimeKind.Utc) - Monday).TotalDays;
            return d.Reset switch { "Day" => days, "Week" => days / 7, "Month" => now.Year * 12 + now.Month, _ => 0 };
        }

        /// <summary>The player's value of this period's version of the statistic, or null. The seed's players have no
        /// versions: their values always count as this period's.</summary>
        static int? Stat(Player p, string name) =>
            p.Stats.TryGetValue(name, out var v) && (!p.Versions.TryGetValue(name, out var ver) || ver == Version(Def(name))) ? v : null;

        internal static void UpdateStatistics(string id, List<StatisticUpdate> updates)
        {
            var p = P(id);
            foreach (var u in updates ?? new List<StatisticUpdate>())
            {
                var d = Def(u.StatisticName);
                var old = Stat(p, d.Name);
                p.Stats[d.Name] = old == null ? u.Value : d.Aggregation switch
                {
                    "Sum" => old.Value + u.Value, "Max" => Math.Max(old.Value, u.Value), "Min" => Math.Min(old.Value, u.Value), _ => u.Value
                };
                p.Versions[d.Name] = Version(d);
            }
            Save();
        }

        /// <summary>Rows by value, highest first, Position 0-based. Around a player: a window of max rows holding the player
        /// (listed last at 0 when the player has no value yet).</summary>
        internal static List<PlayerLeaderboardEntry> Leaderboard(string around, string stat, int start, int max, PlayerProfileViewConstraints c)
        {
            var rows = Everyone.Where(p => Stat(p, stat) != null).OrderByDescending(p => Stat(p, stat)).ThenBy(p => p.PlayFabId).ToList();
            max = Math.Min(max, 100);
            if (around != null)
            {
                var me = P(around);
                if (!rows.Contains(me)) rows.Add(me);
                start = Math.Max(0, Math.Min(rows.IndexOf(me) - max / 2, rows.Count - max));
            }
            return rows.Skip(start).Take(max).Select((p, i) => new PlayerLeaderboardEntry
            {
                PlayFabId = p.PlayFabId, DisplayName = p.DisplayName, Position = start + i, StatValue = Stat(p, stat) ?? 0, Profile = Profile(p, c)
            }).ToList();
        }

        internal static string SetDisplayName(string id, string name)
        {
            var p = P(id);
            if (name == null || name.Length < 3 || name.Length > 25) throw Error(PlayFabErrorCode.InvalidParams, "DisplayName must be 3 to 25 characters");
            if (Everyone.Any(o => o != p && string.Equals(o.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
                throw Error(PlayFabErrorCode.NameNotAvailable, "Name not available");
            p.DisplayName = name;
            Save();
            return name;
        }

        /// <summary>Stores user data; the value under "CrestID" also becomes the player's tag, which leaderboards show.</summary>
        internal static uint UpdateData(string id, Dictionary<string, string> data, List<string> remove)
        {
            var p = P(id);
            foreach (var kv in data ?? new Dictionary<string, string>()) p.Data[kv.Key] = new UserDataRecord { Value = kv.Value };
            foreach (var key in remove ?? new List<string>()) p.Data.Remove(key);
            // Turning CrestID into a tag is a rule of this server; PlayFab itself does not derive
            // tags from user data.
            if (p.Data.TryGetValue("CrestID", out var crest)) p.Tags = new List<string> { crest.Value };
            p.DataVersion++;
            Save();
            return p.DataVersion;
        }

        /// <summary>Daily check-in: the streak day to collect now and whether it can be collected. The first check-in is
        /// day 1; after the last day, or more than 48 h after the last grant, the streak starts again at day 1.</summary>
        static (int day, bool eligible) Daily(Player p, DateTime now, int days)
        {
            if (p.NextGrant == null) return (1, true);
            if (now < p.NextGrant) return (p.Streak, false);
            return (now - p.LastGrant > TimeSpan.FromHours(48) || p.Streak >= days ? 1 : p.Streak + 1, true);
        }

        /// <summary>The title's CloudScript functions: grantUserItems, checkIn, getDailyReward, getMatchReward.</summary>
        internal static JToken Run(string id, string function, object parameter)
        {
            var p = P(id);
            var args = parameter == null ? new JObject() : parameter is string s ? JToken.Parse(s) : JToken.FromObject(parameter);
            JToken Arg(string name) => (args as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);
            var now = UtcNow();
            switch (function)
            {
                case "grantUserItems":
                {
                    var added = new List<ItemInstance>();
                    foreach (var itemId in Arg("Args")?.ToObject<List<string>>() ?? new List<string>()) Grant(p, Item(itemId), added);
                    Save();
                    return JToken.FromObject(added);
                }
                case "checkIn":
                {
                    var rewards = Ints("DailyRewards");
                    var (day, eligible) = Daily(p, now, rewards.Length);
                    return JObject.FromObject(new { Streak = day, Eligible = eligible, Reward = rewards[day - 1], NextGrant = Unix(p.NextGrant ?? now) });
                }
                case "getDailyReward":
                {
                    var rewards = Ints("DailyRewards");
                    var (day, eligible) = Daily(p, now, rewards.Length);
                    if (eligible)
                    {
                        AddCurrency(p, "CO", rewards[day - 1] * ((bool?)Arg("adsWatched") == true ? 3 : 1));
                        p.Streak = day;
                        p.LastGrant = now;
                        p.NextGrant = now.AddHours(24);
                        Save();
                    }
                    return Balance(p, "CO");
                }
                case "getMatchReward":
                {
                    int place = (int)Arg("Place"), reward;
                    var multiplier = float.Parse(_title["AdRewardMultiplier"], CultureInfo.InvariantCulture);
                    if ((string)Arg("GameMode") == "Single") reward = (int)((int)JArray.Parse(_title["SingleRewards"])[place]["count"] * ((bool?)Arg("Rewarded") == true ? multiplier : 1));
                    else
                    {
                        var rewards = Ints("Rewards");
                        reward = (bool?)Arg("Rewarded") != true ? rewards[place - 1]
                            : place > 2 ? rewards[((int?)Arg("PlaceForFixedReward") ?? 1) - 1] : (int)(rewards[place - 1] * multiplier);
                    }
                    AddCurrency(p, "CO", reward);
                    Save();
                    return JObject.FromObject(new { Reward = reward, Balance = Balance(p, "CO") });
                }
                default: throw Error(PlayFabErrorCode.CloudScriptNotFound, "No CloudScript function " + function);
            }
        }
    }
}
