/*
 * Decides whether notification badges appear for skins, crests, maps and game modes by combining a
 * saved list of item instances with the player's store inventory, the store catalog, soft currency
 * and recent match history. OnEnable resolves the user data and PlayFab services, merges the
 * inventory into the saved list and waits a delay. It then marks itself initialized and merges
 * again each time a payload with a player profile arrives. Callers use DoBadge for each target
 * type, which routes to a check method that shows or hides every UIBadge tagged with that type.
 * Viewed and replace flags are saved after each change, so they persist across sessions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using PlayFab;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.UI
{
    public class BadgeController : MonoBehaviour
    {
        /// <summary>
        /// Seconds to wait after the first inventory merge before IsInitialized turns true and
        /// DoBadge starts working.
        /// </summary>
        [SerializeField] private float _initializeDelay = 2;
        [SerializeField] private List<UIBadge> _badges;
        /// <summary>
        /// DoBadge refuses to run until this is true, which OnEnable sets only after the services
        /// resolve and the delay passes.
        /// </summary>
        public readonly BoolReactiveProperty IsInitialized = new BoolReactiveProperty();
        private CUserDataManager _userData;
        private CUserInventory _inventory;
        private CStoreController _store;
        /// <summary>
        /// Loaded from the save in Awake and may be null or empty there, which makes the first
        /// merge rebuild it from scratch.
        /// </summary>
        private List<ItemInstanceData> _itemInstancesData;
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        /// <summary>
        /// Counts disables so an OnEnable still suspended at an await can tell that the object was
        /// disabled meanwhile.
        /// </summary>
        private int _disableCount;

        private void Awake()
        {
            _itemInstancesData = SaveSystem.LoadItemInstances();
        }

        private async void OnEnable()
        {
            // Captured before the first await so the later comparison detects any disable that
            // happened during the waits.
            var disableCount = _disableCount;
            _userData = await App.Common.ResolveAsync<CUserDataManager>();

            CPlayFabManager playFab = await App.Common.ResolveAsync<CPlayFabManager>();
            _inventory = playFab.UserInventory;
            _store = playFab.Store;

            // At this point the inventory is resolved, so a null or empty saved list is rebuilt
            // and a non-empty one only gains new items.
            UpdateItemInstancesData(_itemInstancesData == null || _itemInstancesData.Count == 0);

            await Observable.Timer(System.TimeSpan.FromSeconds(_initializeDelay));
            // A disable during the waits leaves the rest to the next OnEnable.
            if (disableCount != _disableCount) return;
            IsInitialized.Value = true;

            // This subscription is added to the lifetime disposables, which OnDisable clears, so
            // each enable holds one live subscription at most.
            playFab.Payload
                   .Subscribe(val =>
                    {
                        // Payloads without a player profile carry nothing to merge and are
                        // ignored.
                        if (val?.PlayerProfile == null)
                        {
                            return;
                        }

                        UpdateItemInstancesData(
                            _itemInstancesData == null || _itemInstancesData.Count == 0);
                    })
                   .AddTo(_lifeTimeDisposables);
        }

        private void OnDisable()
        {
            _disableCount++;
            _lifeTimeDisposables.Clear();
        }

        /// <summary>
        /// With createNew the list is replaced by one entry per inventory item plus three default
        /// entries, of which the map entry starts unviewed. Otherwise only inventory items whose
        /// ItemId is not yet present are appended, so existing entries keep their viewed and
        /// replace flags. Both paths save the list.
        /// </summary>
        private void UpdateItemInstancesData(bool createNew)
        {
            if (createNew)
            {
                _itemInstancesData = new List<ItemInstanceData>();
                foreach (var item in _inventory.Items)
                {
                    var itemInstance = new ItemInstanceData(item);
                    _itemInstancesData.Add(itemInstance);
                }


                //Стандартные
                _itemInstancesData.Add((new ItemInstanceData("B01", "SkinItem") {WasViewedByPlayer = true}));
                _itemInstancesData.Add((new ItemInstanceData("C01", "CrestItem") {WasViewedByPlayer = true}));
                _itemInstancesData.Add((new ItemInstanceData("M01", "MapItem")));
            }
            else
            {
                foreach (var inventoryItem in _inventory.Items)
                {
                    // Matching is by ItemId only; an inventory holding two items with the same id
                    // adds at most one entry here.
                    if (!_itemInstancesData.Exists(i => i.ItemId == inventoryItem.ItemId))
                    {
                        var instance = new ItemInstanceData(inventoryItem);
                        _itemInstancesData.Add(instance);
                    }
                }
            }

            SaveSystem.SaveItemInstances(_itemInstancesData);
        }

        private void ShowBadges(BadgeTargetType bType)
        {
            foreach (var badge in _badges.FindAll(b => b.BadgeTargetType == bType))
            {
                badge.Show();
            }
        }

        private void HideBadges(BadgeTargetType bType)
        {
            foreach (var badge in _badges.FindAll(b => b.BadgeTargetType == bType))
            {
                badge.Hide();
            }
        }

        /// <summary>
        /// Each target type runs its own check, which may show or hide that type's badges or, when
        /// neither branch applies, leave them as they are.
        /// </summary>
        public void DoBadge(BadgeTargetType bType)
        {
            if (!IsInitialized.Value)
            {
                Debug.LogWarning("BadgeController not initialized!");
                return;
            }

            switch (bType)
            {
                case BadgeTargetType.Skin:
                    CheckSkins();
                    break;
                case BadgeTargetType.Crest:
                    CheckCrests();
                    break;
                case BadgeTargetType.Map:
                    CheckMaps();
                    break;
                case BadgeTargetType.GameMode:
                    CheckGameModes();
                    break;
                case BadgeTargetType.None:
                    HideBadges(BadgeTargetType.None);
                    break;
            }
        }

        /// <summary>
        /// An unknown itemId is ignored without saving; otherwise the flag is set and the whole
        /// list is saved.
        /// </summary>
        public void SetItemInstanceAsViewed(string itemId)
        {
            var iInstance = GetItemInstanceData(itemId);
            if (iInstance == null)
            {
                return;
            }

            iInstance.WasViewedByPlayer = true;
            SaveSystem.SaveItemInstances(_itemInstancesData);
        }

        /// <summary>
        /// CheckMaps sets this to true for a map played five times in a row; once set, CheckMaps
        /// shows the map badge at once until it is set back to false.
        /// </summary>
        public void SetItemInstanceAsNeedForReplaced(bool replace, string itemId)
        {
            var iInstance = GetItemInstanceData(itemId);
            if (iInstance == null)
            {
                return;
            }

            iInstance.NeedToBeReplaced = replace;
            SaveSystem.SaveItemInstances(_itemInstancesData);
        }

        /// <summary>
        /// Returns the first entry with the given ItemId, or null when none matches.
        /// </summary>
        private ItemInstanceData GetItemInstanceData(string id)
        {
            var iInstance = _itemInstancesData.Find(i => i.ItemId == id);
            if (iInstance != null)
            {
                return iInstance;
            }

            return null;
        }

        private void CheckSkins()
        {
            // Instances and catalog entries are both filtered by this class string.
            var itemClassSkin = ItemType.Skin + "Item";
            var instancesSkins = _itemInstancesData.Where(i => i.ItemClass == itemClassSkin).ToList();
            var catalogItems = BuildCatalogSkins(itemClassSkin);

            // Any unviewed skin instance shows the badge before the catalog is considered.
            if (instancesSkins.Where(i => !i.WasViewedByPlayer).ToList().Count > 0)
            {
                ShowBadges(BadgeTargetType.Skin);
            }
            else if (catalogItems != null)
            {
                // A skin counts when it is unlocked, costs no more than the current soft currency
                // and is not limited to real money; with 100 soft currency an unlocked 80-price
                // skin shows the badge.
                if (catalogItems.Where(
                                        s => s.State == ItemStoreState.Unlocked 
                                          && s.Price <= _userData.SoftCurrency.Value
                                          && !s.IsOnlyForRealMoney)
                                .ToList().Count > 0)
                {
                    ShowBadges(BadgeTargetType.Skin);
                }
                else
                {
                    HideBadges(BadgeTargetType.Skin);
                }
            }
        }

        private void CheckCrests()
        {
            var itemClassCrest = ItemType.Crest + "Item";
            var instancesCrests = _itemInstancesData.Where(i => i.ItemClass == itemClassCrest).ToList();
            var catalogItems = BuildCatalogCrests(itemClassCrest);

            // Same rule as skins: unviewed crests show the badge, otherwise affordable unlocked
            // crests that can be bought with soft currency.
            if (instancesCrests.Where(i => !i.WasViewedByPlayer).ToList().Count > 0)
            {
                ShowBadges(BadgeTargetType.Crest);
            }
            else if (catalogItems != null)
            {
                if (catalogItems.Where(c =>
                                           c.State == ItemStoreState.Unlocked &&
                                           c.Price <= _userData.SoftCurrency.Value &&
                                           !c.IsOnlyForRealMoney)
                                .ToList().Count > 0)
                {
                    ShowBadges(BadgeTargetType.Crest);
                }
                else
                {
                    HideBadges(BadgeTargetType.Crest);
                }
            }
        }

        private void CheckMaps()
        {
            var itemClassMap = ItemType.Map + "Item";
            var instancesMaps = _itemInstancesData.Where(i => i.ItemClass == itemClassMap).ToList();
            var catalogItems = BuildCatalogMaps(itemClassMap);

            // A map already flagged for replacement keeps the badge on and skips the streak and
            // catalog checks.
            if (instancesMaps.Where(i => i.NeedToBeReplaced).ToList().Count > 0)
            {
                ShowBadges(BadgeTargetType.Map);
                return;
            }

            // The streak check needs more than one map instance and more than five saved matches.
            var lastMaps = SaveSystem.LoadLastMatchesData();
            if (lastMaps != null)
            {
                if (instancesMaps.Count > 1 && lastMaps.Count > 5)
                {
                    var lastMap = _userData.SelectedMap.Value;
                    var needBadge = true;
                    // Takes the first five queued matches; a single match on another map ends the
                    // check without a badge. For example, five entries all equal to the selected
                    // map trigger it, while a different map in the second entry stops it.
                    for (var i = 5; i > 0; i--)
                    {
                        var map = lastMaps.Dequeue().Map;
                        if (map != lastMap)
                        {
                            needBadge = false;
                            break;
                        }
                    }

                    if (needBadge)
                    {
                        // Converts the selected map's scene value to an item id so the matching
                        // instance can be flagged and saved.
                        var id = App.Common.Resolve<CMain>().ItemsData.Value.GetMapIdByScene(lastMap);
                        SetItemInstanceAsNeedForReplaced(true, id);
                        ShowBadges(BadgeTargetType.Map);
                        return;
                    }
                }
            }
            
            if (catalogItems != null)
            {
                // Unlike skins and crests, this check has no real-money condition: any unlocked
                // map priced within the soft currency shows the badge.
                if (catalogItems.Where(c => c.State == ItemStoreState.Unlocked && c.Price <= _userData.SoftCurrency.Value)
                                .ToList().Count > 0)
                {
                    ShowBadges(BadgeTargetType.Map);
                }
                else
                {
                    HideBadges(BadgeTargetType.Map);
                }
            }
        }

        private void CheckGameModes()
        {
            var lastMatches = SaveSystem.LoadLastMatchesData();
            // Fewer than five saved matches means no streak is possible, so the badge is hidden.
            if (lastMatches == null || lastMatches.Count < 5)
            {
                HideBadges(BadgeTargetType.GameMode);
                return;
            }

            var lastMode = _userData.SelectedMode.Value;
            var needBadge = true;
            // The badge shows only when each of the first five queued matches used the currently
            // selected mode.
            for (var i = 5; i > 0; i--)
            {
                var mode = lastMatches.Dequeue().Mode;
                if (mode != lastMode)
                {
                    needBadge = false;
                    break;
                }
            }

            if (needBadge)
            {
                ShowBadges(BadgeTargetType.GameMode);
            }
            else
            {
                HideBadges(BadgeTargetType.GameMode);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the catalog is missing or has no entries of this
        /// class, which the callers check before filtering by price.
        /// </summary>
        private List<SkinItem> BuildCatalogSkins(string itemClassSkins)
        {
            var skins = _store.CatalogItems.Value?.FindAll(i => i.ItemClass == itemClassSkins);
            if (skins == null || skins.Count == 0)
            {
                return null;
            }

            var skinItems = new List<SkinItem>();

            foreach (var skin in skins)
            {
                // Each catalog entry is wrapped and initialized so its State, Price and
                // IsOnlyForRealMoney can be read.
                var skinItem = new SkinItem();
                skinItem.Init(skin);
                skinItems.Add(skinItem);
            }

            return skinItems;
        }

        private List<CrestItem> BuildCatalogCrests(string itemClassCrests)
        {
            // Same construction as the skin catalog, for crest entries.
            var crests = _store.CatalogItems.Value?.FindAll(i => i.ItemClass == itemClassCrests);
            if (crests == null || crests.Count == 0)
            {
                return null;
            }

            var crestItems = new List<CrestItem>();

            foreach (var crest in crests)
            {
                var crestItem = new CrestItem();
                crestItem.Init(crest);
                crestItems.Add(crestItem);
            }

            return crestItems;
        }

        private List<MapItem> BuildCatalogMaps(string itemClassMap)
        {
            // Same construction as the skin catalog, for map entries.
            var maps = _store.CatalogItems.Value?.FindAll(i => i.ItemClass == itemClassMap);
            if (maps == null || maps.Count == 0)
            {
                return null;
            }

            var mapItems = new List<MapItem>();

            foreach (var map in maps)
            {
                var mapItem = new MapItem();
                mapItem.Init(map);
                mapItems.Add(mapItem);
            }

            return mapItems;
        }
    }
}
