using PlayFab.ClientModels;
using System.Collections.Generic;
using System;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Components;
using BayatGames.SaveGameFree;

namespace SyvaNix.WelraTro.Systems
{
    /// <summary>
    /// Used for localy store game info.
    /// </summary>
    public static class SaveSystem
    {
        #region Const;
        /// <summary>
        /// Upper bound on the queue kept by SaveMatchData; once an eleventh match is added, the
        /// oldest entry is dropped, so at most 10 are stored.
        /// </summary>
        public const int LastMatchesStoredDataCount = 10;
        private const string KeyUserSettings = "UserSettings";
        private const string KeyCoreData = "Core";
        private const string KeyUserData = "UserData";
        private const string KeyInventoryItems = "InventoryItems";
        private const string KeyCatalog = "CatalogItems";
        private const string KeyVirtualCurrencies = "VirtualCurrencies";
        /// <summary>
        /// The stored key text is spelled differently from the constant name; renaming it would
        /// orphan data already saved under the old key.
        /// </summary>
        private const string KeyItemInstancesData = "ItemIntancesData";
        private const string TotalIncome = "TotalIncome";
        private const string TotalExpenses = "TotalExpenses";
        private const string MatchCount = "MatchCount";
        private const string MissionsData = "MissionsData";
        /// <summary>
        /// The three version parts are stored under separate keys, so a partial save leaves a mix
        /// of old and new parts.
        /// </summary>
        private const string LowestPlayableVersion1 = "lpv1";
        private const string LowestPlayableVersion2 = "lpv2";
        private const string LowestPlayableVersion3 = "lpv3";
        private const string LastMatchesData = "LastMatchesData";
        private const string Notification24h = "24hNotification";
        #endregion

        #region Variables
        /// <summary>
        /// Set by Init on first Save or Load; every storage call goes through those two, so
        /// encoding is always enabled before the first read or write.
        /// </summary>
        private static bool _isInit;
        #endregion

        #region SaveCoreData
        /// <summary>
        /// Saves general core data in passed game data object.
        /// </summary>
        public static void SaveCoreData(CoreData data)
        {
            Save(KeyCoreData, data);
        }

        /// <summary>
        /// Returns saved game data object.
        /// </summary>
        public static CoreData LoadCoreData()
        {
            return Load<CoreData>(KeyCoreData);
        }
        #endregion

        #region SaveSettings
        /// <summary>
        /// Saves passed player setting's object.
        /// </summary>
        public static void SaveSettings(PlayerSettings settings)
        {
            Save(KeyUserSettings, settings);
        }

        /// <summary>
        /// Returns saved player setting data if found. Creates new data if no saved found.
        /// </summary>
        public static PlayerSettings LoadSettings()
        {
            // Missing settings come back as null, which is replaced here by fresh defaults that
            // are saved at once, so later loads find them.
            PlayerSettings settings = Load<PlayerSettings>(KeyUserSettings);

            if (settings != null)
                return settings;

            settings = new PlayerSettings();
            UnityEngine.Debug.Log("Created new player settings.");

            SaveSettings(settings);

            return settings;
        }
        #endregion

        #region SaveUserData
        /// <summary>
        /// Saves passed user Data object.
        /// </summary>
        public static void SaveUserData(UserData userData)
        {
            Save(KeyUserData, userData);
        }

        /// <summary>
        /// Returns saved user data.
        /// </summary>
        public static UserData LoadUserData()
        {
            // As with settings, a first run creates and persists default user data, so this never
            // returns null.
            UserData userData = Load<UserData>(KeyUserData);

            if (userData != null)
                return userData;

            userData = new UserData();
            UnityEngine.Debug.Log("Created user data with default values.");

            SaveUserData(userData);

            return userData;
        }
        #endregion

        #region SaveInventoryItems
        /// <summary>
        /// Saves passed inventory items.
        /// </summary>
        public static void SaveInventoryItems(List<ItemInstance> items)
        {
            Save(KeyInventoryItems, items);
        }

        /// <summary>
        /// Returns saved inventory items.
        /// </summary>
        public static List<ItemInstance> LoadInventoryItems()
        {
            // An empty list is returned but not saved, so the key stays absent until
            // SaveInventoryItems is called.
            List<ItemInstance> items = Load<List<ItemInstance>>(KeyInventoryItems);

            if (items != null)
                return items;

            items = new List<ItemInstance>();

            return items;
        }
        #endregion

        #region SaveItemInstancesData
        /// <summary>
        /// Returns saved item instances data.
        /// </summary>
        public static List<ItemInstanceData> LoadItemInstances()
        {
            List<ItemInstanceData> itemInstancesData = Load<List<ItemInstanceData>>(KeyItemInstancesData);

            if (itemInstancesData != null)
                return itemInstancesData;

            itemInstancesData = new List<ItemInstanceData>();
            return itemInstancesData;
        }

        /// <summary>
        /// Saves passed item instances data to local storage.
        /// </summary>
        public static void SaveItemInstances(List<ItemInstanceData> itemInstancesData)
        {
            Save(KeyItemInstancesData, itemInstancesData);
        }
        #endregion

        #region SaveCatalog
        /// <summary>
        /// Saves passed catalog items to local storage.
        /// </summary>
        public static void SaveCatalog(List<ItemPreview> items)
        {
            Save(KeyCatalog, items);
        }

        /// <summary>
        /// Returns saved catalog items.
        /// </summary>
        public static List<ItemPreview> LoadCatalog()
        {
            List<ItemPreview> items = Load<List<ItemPreview>>(KeyCatalog);

            if (items != null)
                return items;

            items = new List<ItemPreview>();
            return items;
        }
        #endregion

        #region SaveVirtualCurrencies
        /// <summary>
        /// Saves passed virtual currencies data to local storage.
        /// </summary>
        public static void SaveVirtualCurrencies(Dictionary<string, int> currencies)
        {
            Save(KeyVirtualCurrencies, currencies);
        }

        /// <summary>
        /// Returns saved virtual currencies data.
        /// </summary>
        public static Dictionary<string, int> LoadVirtualCurrencies()
        {
            Dictionary<string, int> currencies = Load<Dictionary<string, int>>(KeyVirtualCurrencies);

            if (currencies != null)
                return currencies;

            currencies = new Dictionary<string, int>();
            return currencies;
        }
        #endregion

        #region SaveMatchCount
        /// <summary>
        /// Increases total match count and saves its new value.
        /// </summary>
        /// <returns>New value of total match count.</returns>
        public static int IncAndSaveMatchCount()
        {
            // A missing count loads as 0, so the first call stores and returns 1.
            int newCount = LoadMatchCount() + 1;
            Save(MatchCount, newCount);

            return newCount;
        }
        #endregion

        #region SaveIncome
        /// <summary>
        /// Increases total income and saves its new value.
        /// </summary>
        /// <returns>New value of total income.</returns>
        public static int SaveIncome(int newIncome)
        {
            // Adds to the running total; a negative argument lowers it. The sum is an int and can
            // overflow without any check.
            int income = LoadIncome() + newIncome;
            Save(TotalIncome, income);

            return income;
        }
        #endregion

        #region SaveExpenses
        /// <summary>
        /// Increases total expenses and saves its new value.
        /// </summary>
        /// <returns>New value of total expenses.</returns>
        public static int SaveExpenses(int newExpense)
        {
            // Same accumulation as income, e.g. stored 50 plus 20 saves and returns 70.
            int expenses = LoadExpenses() + newExpense;
            Save(TotalExpenses, expenses);

            return expenses;
        }
        #endregion

        #region SaveMissionsData
        /// <summary>
        /// Saves passed missions data to local storage.
        /// </summary>
        public static void SaveMissionsData(List<MissionLocalData> data)
        {
            Save(MissionsData, data);
        }
        #endregion

        #region LoadIncome
        /// <summary>
        /// Returns saved value of total income from matches.
        /// </summary>
        public static int LoadIncome()
        {
            return Load<int>(TotalIncome);
        }
        #endregion

        #region LoadExpenses
        /// <summary>
        /// Returns saved value of total expenses in matches.
        /// </summary>
        public static int LoadExpenses()
        {
            return Load<int>(TotalExpenses);
        }
        #endregion

        #region LoadMatchCount
        /// <summary>
        /// Returns saved value of total match count.
        /// </summary>
        public static int LoadMatchCount()
        {
            return Load<int>(MatchCount);
        }
        #endregion

        #region LoadMissionsData
        /// <summary>
        /// Returns saved missions data.
        /// Null if no data has been saved.
        /// </summary>
        public static List<MissionLocalData> LoadMissionsData()
        {
            // Unlike the other list loaders, this returns null rather than an empty list when
            // nothing was saved, so callers must check.
            return Load<List<MissionLocalData>>(MissionsData);
        }
        #endregion

        #region LoadLowestPlayableVersion
        /// <summary>
        /// Returns saved lowest playable version tuple.
        /// (Or promts default value of 0, 0, 0 if no saved data was found.)
        /// </summary>
        public static Tuple<int, int, int> LoadLowestPlayableVersion()
        {
            // Each part defaults to 0 when its key is missing, giving (0, 0, 0) on a fresh
            // install.
            return new Tuple<int, int, int>
                (
                Load<int>(LowestPlayableVersion1),
                Load<int>(LowestPlayableVersion2),
                Load<int>(LowestPlayableVersion3)
                );
        }
        #endregion

        #region SaveLowestPlayableVersion
        public static void SaveLowestPlayableVersion(Tuple<int,int,int> version)
        {
            // Throws if version is null, because Item1 is read without a check.
            Save(LowestPlayableVersion1, version.Item1);
            Save(LowestPlayableVersion2, version.Item2);
            Save(LowestPlayableVersion3, version.Item3);
        }
        #endregion

        #region SaveMatchData
        /// <summary>
        /// Saves passed match data locally.
        /// </summary>
        public static void SaveMatchData(PlayerMatchData data)
        {
            // Reads, appends and writes the whole queue each time, so the stored data stays
            // ordered oldest first.
            Queue<PlayerMatchData> lastMatchesData = LoadLastMatchesData();

            // The capacity argument only presizes the queue; the length limit comes from the
            // Dequeue below.
            if (lastMatchesData == null)
                lastMatchesData = new Queue<PlayerMatchData>(LastMatchesStoredDataCount);

            lastMatchesData.Enqueue(data);

            // A single Dequeue is enough because each call adds exactly one entry to a queue that
            // already held at most the limit.
            if (lastMatchesData.Count > LastMatchesStoredDataCount)
                lastMatchesData.Dequeue();

            Save(LastMatchesData, lastMatchesData);
        }
        #endregion

        #region LoadLastMatchesData
        /// <summary>
        /// Returns queue of locally saved match's data.
        /// </summary>
        public static Queue<PlayerMatchData> LoadLastMatchesData()
        {
            return Load<Queue<PlayerMatchData>>(LastMatchesData);
        }
        #endregion

        #region Save24hNotificationAndroidId
        /// <summary>
        /// Saves id of 24 notification.
        /// </summary>
        public static void Save24hNotificationAndroidId(int id)
        {
            Save(Notification24h, id);
        }
        #endregion

        #region Load24NotificationAndroidId
        /// <summary>
        /// Returns Id of 24 notification.
        /// </summary>
        public static int Load24NotificationAndroidId()
        {
            return Load<int>(Notification24h);
        }
        #endregion


        #region UNIVERSAL PRIVATE
        static bool HasKey(string key)
        {
            if (SaveGame.Exists(key))
                return true;

            return false;
        }

        /// <summary>
        /// Missing keys yield default(T): null for reference types and 0 for ints. Callers rely on
        /// this to detect first use.
        /// </summary>
        static T Load<T>(string key)
        {
            if (!_isInit)
                Init();

            if (HasKey(key))
            {
                return SaveGame.Load<T>(key);
            }

            return default(T);
        }

        static void Save<T>(string key, T obj)
        {
            if (!_isInit)
                Init();

            SaveGame.Save<T>(key, obj);
        }

        /// <summary>
        /// Initializes save system.
        /// </summary>
        static void Init()
        {
            // Must run before any SaveGame call. Data written with encoding on will not read back
            // correctly if this setting is later changed.
            SaveGame.Encode = true;
            _isInit = true;
        }
        #endregion
    }
}
