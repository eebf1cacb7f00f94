/*
 * Builds the store's currency tab: on Show it waits for connectivity, PlayFab login and store
 * readiness, then spawns pooled pack items from catalog bundles into a starter holder, a
 * free-coins holder or the scroll content, and moves unused holders out of the way. While shown,
 * each scroll change re-checks every pack's effect holder against the tab's top or bottom edge and
 * turns it off or back on. Hide and OnDisable despawn the packs and restore the holder sizes and
 * the sibling positions recorded in Awake. A rewarded-ad flag, updated through a subscription made
 * in OnEnable, decides whether a free-coins pack is shown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UniRx;
using Lean.Pool;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UICurrencyTab : MonoBehaviour
    {
        [SerializeField] private UICurrencyPackItem _currencyPackItemPrefab = null;
        [SerializeField] private UICurrencyPackItem _freeCoinsPackItemPrefab = null;
        [SerializeField] private UIStoreMenu _storeMenu = null;
        [SerializeField] private ScrollRect _scrollRect = null;
        [SerializeField] private UICurrencyPackItem _starterPackItemPrefab = null;
        [SerializeField] private RectTransform _starterHolder = null;
        [SerializeField] private RectTransform _freeCoinsHolder = null;
        [SerializeField] private Vector2 _sizeDeltaStarterHolder;
        [SerializeField] private Vector2 _sizeDeltaFreeCoinsHolder;
        
        /// <summary>
        /// Holds the rewarded-ad subscription; OnDisable clears it rather than disposing it, so
        /// OnEnable can add a new one on the next enable.
        /// </summary>
        private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
        
        /// <summary>
        /// Every pack spawned by the last fill; null when nothing is shown, which both FX methods
        /// treat as nothing to do.
        /// </summary>
        private List<UICurrencyPackItem> _currencyPacks = null;
        private RectTransform _rectTransform = null;
        
        /// <summary>
        /// Read only while filling, so a change after a fill does not add or remove the free-coins
        /// pack until the tab is filled again.
        /// </summary>
        private bool _freeCoinsIsAvailable = false;
        
        /// <summary>
        /// Starting sibling positions of the two holders, used by ResetTab to undo the moves made
        /// by SortPacks.
        /// </summary>
        private int _starterPackIndex = 0;
        private int _freeCoinsPackIndex = 0;
        
        /// <summary>
        /// Set when the matching holder received a pack during a fill; SortPacks moves only the
        /// holders whose flag is false.
        /// </summary>
        private bool _containsStarter = false;
        private bool _containsFreeCoins = false;
        
        
        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            
            // Recorded before any fill can move the holders, so these are the layout's starting
            // positions.
            _starterPackIndex = _starterHolder.transform.GetSiblingIndex();
            _freeCoinsPackIndex = _freeCoinsHolder.transform.GetSiblingIndex();
        }
        
        
        private async void OnEnable() 
        {
            // The manager is resolved asynchronously, so until the subscription delivers a value
            // the flag keeps whatever it held before.
            var cAds = await App.Common.ResolveAsync<CAdsManager>();
            
            cAds.IsRewardedAvailable.Subscribe(val => _freeCoinsIsAvailable = val).AddTo(_lifeTimeDisposables);
        }
        
        
        private void OnDisable()
        {
            _lifeTimeDisposables.Clear();
            
            ClearCurrencyPacks();
            ResetTab();
        }
        
        
        #region Core

        
        /// <summary>
        /// The listener is added before filling; the fill runs asynchronously, so packs appear only
        /// after the network and store waits finish.
        /// </summary>
        public void Show() 
        {
            _scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
            gameObject.SetActive(true);
            
            FillCurrencyPacks();
        }
        
        
        public void Hide()
        {
            _scrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
            
            ClearCurrencyPacks();
            ResetTab();
            
            gameObject.SetActive(false);
        }


        private void OnScrollValueChanged(Vector2 _)
        {
            AutoControlVisibilityFX();
        }

        
        #endregion


        #region Additional pack manipulations

        
        /// <summary>
        /// Waits for a definite internet status, then for login, Unity IAP and catalog readiness,
        /// then spawns one pack per catalog item of class BundleItem. Ids containing "starter" go
        /// to the starter holder only if the inventory holds no starter item, ids containing "free"
        /// go to the free-coins holder only while a rewarded ad is available, and all others go
        /// into the scroll content.
        /// </summary>
        private async void FillCurrencyPacks()
        {
            var cNetwork = App.Common.Resolve<CNetworkManager>();
            var cPlayFab = App.Common.Resolve<CPlayFabManager>();
            var cConfig = App.Common.Resolve<CConfig>();
            var cUi = App.Common.Resolve<CUIManager>();
            
            // Asks for a connection check with the configured timeout; the result is awaited
            // below.
            cNetwork.UpdateConnectionStatus.Execute(cConfig.Core.CheckOnOpenWindowTimeout);
            cUi.ShowPopup.Execute(PopupType.LoadingProcess);

            // Completes on the first status other than None, whether that status is connected or
            // not.
            await cNetwork.InternetStatus.Where(val => val != NetworkManager.InternetStatus.None).First();
            
            cUi.ClosePopup.Execute();

            // Any status other than Connected, or a missing PlayFab login, ends the fill with the
            // internet message shown and no packs spawned.
            if (cNetwork.InternetStatus.Value != NetworkManager.InternetStatus.Connected || !cPlayFab.IsLogged)
            {
                _storeMenu.InternetStatusText.enabled = true;
                return;
            }

            _storeMenu.InternetStatusText.enabled = false;

            // The loading popup appears only if a store flag is still false; each await below
            // completes once its flag is true.
            if (!cPlayFab.Store.CatalogIsInitialized.Value || !cPlayFab.Store.UnityIAPIsInitialized.Value)
            {
                cUi.ShowPopup.Execute(PopupType.LoadingProcess);
            }

            await cPlayFab.Store.UnityIAPIsInitialized.Where(val => val).First();
            await cPlayFab.Store.CatalogIsInitialized.Where(i => i).First();
            
            cUi.ClosePopup.Execute();
            
            // An empty result returns before the list is created, leaving _currencyPacks null.
            var items = cPlayFab.Store.CatalogItems.Value.FindAll(c => c.ItemClass == "BundleItem");

            if (items.Count <= 0)
            {
                return;
            }

            // An inventory item with "starter" in its id makes the loop below skip the starter
            // bundle.
            var starterItem = cPlayFab.UserInventory.Items.Find(i => i.ItemId.Contains("starter"));
            
            _currencyPacks = new List<UICurrencyPackItem>();
            
            foreach (var catalogItem in items)
            {
                var currencyItem = new CurrencyItem();
                
                currencyItem.Init(catalogItem);
                
                // Example: a bundle whose id contains "starter", with no starter item in the
                // inventory, lands here; if the inventory has one, the item falls through and the
                // final check excludes it, so it is spawned nowhere.
                if (catalogItem.ItemId.Contains("starter") && starterItem == null)
                {
                    _starterHolder.sizeDelta = _sizeDeltaStarterHolder;
                    _containsStarter = true;
                    
                    var packItem = LeanPool.Spawn(_starterPackItemPrefab, Vector3.zero, Quaternion.identity, _starterHolder);
                    
                    packItem.Init(currencyItem, this);
                    _currencyPacks.Add(packItem);
                    continue;
                }
                
                if (catalogItem.ItemId.Contains("free"))
                {
                    // Without an available rewarded ad the free item is skipped and its holder
                    // keeps its current size.
                    if (_freeCoinsIsAvailable)
                    {
                        _freeCoinsHolder.sizeDelta = _sizeDeltaFreeCoinsHolder;
                        _containsFreeCoins = true;

                        var packItem = LeanPool.Spawn(_freeCoinsPackItemPrefab, Vector3.zero, Quaternion.identity, _freeCoinsHolder);

                        packItem.Init(currencyItem, this);
                        _currencyPacks.Add(packItem);
                    }
                    
                    continue;
                }

                // Both substrings are checked again because a starter bundle skipped above still
                // reaches this point.
                if (!catalogItem.ItemId.Contains("starter") && !catalogItem.ItemId.Contains("free"))
                {
                    var packItem = LeanPool.Spawn(_currencyPackItemPrefab, Vector3.zero, Quaternion.identity, _scrollRect.content);

                    packItem.Init(currencyItem, this);
                    _currencyPacks.Add(packItem);
                }
            }
            
            SortPacks();
            
            // The first visibility pass runs 0.5 seconds after sorting; later passes come from
            // scroll changes.
            await Observable.Timer(TimeSpan.FromSeconds(0.5f));
            
            AutoControlVisibilityFX();
        }
        
        
        /// <summary>
        /// Returns every spawned pack to LeanPool with no delay and drops the list, so the next
        /// fill starts from null.
        /// </summary>
        private void ClearCurrencyPacks()
        {
            if (_currencyPacks == null || _currencyPacks.Count <= 0)
            {
                return;
            }
            
            foreach (var pack in _currencyPacks)
            {
                LeanPool.Despawn(pack, 0f);
            }
            
            _currencyPacks.Clear();

            _currencyPacks = null;
        }
        
        
        /// <summary>
        /// Shrinks both holders to one unit and puts them back at the sibling positions recorded in
        /// Awake.
        /// </summary>
        private void ResetTab()
        {
            _starterHolder.sizeDelta = Vector2.one;
            _freeCoinsHolder.sizeDelta = Vector2.one;
            
            _starterHolder.transform.SetSiblingIndex(_starterPackIndex);
            _freeCoinsHolder.transform.SetSiblingIndex(_freeCoinsPackIndex);

            _containsStarter = false;
            _containsFreeCoins = false;
        }
        
        
        /// <summary>
        /// Moves each holder that received no pack to just after the last pack item found under the
        /// scroll content, leaving filled holders in place. Example: if that last pack is at
        /// sibling index 5 and neither holder is used, free coins are requested at index 6 and
        /// starter at index 7.
        /// </summary>
        private void SortPacks()
        {
            var target = _scrollRect.content.GetComponentsInChildren<UICurrencyPackItem>().LastOrDefault();

            // With no pack under the content there is nothing to place the holders after.
            if (target == null)
            {
                return;
            }

            var targetIndex = target.transform.GetSiblingIndex();

            if (!_containsFreeCoins && !_containsStarter)
            {
                _freeCoinsHolder.transform.SetSiblingIndex(targetIndex + 1);
                _starterHolder.transform.SetSiblingIndex(targetIndex + 2);
                
                return;
            }

            if (!_containsFreeCoins)
            {
                _freeCoinsHolder.transform.SetSiblingIndex(targetIndex + 1);
                return;
            }
            
            if (!_containsStarter)
            {
                _starterHolder.transform.SetSiblingIndex(targetIndex + 1);
            }
        }
        
        
        #endregion


        #region Additional visibility FX
        
        
        /// <summary>
        /// Converts each pack's effect holder position into this tab's rect space and compares its
        /// edges with the tab's edges. Holders whose converted y is below minus half the tab's
        /// height are judged by their bottom edge against offsetMin.y, the rest by their top edge
        /// against offsetMax.y. Passing the edge hides the holder; coming back inside shows it and
        /// replays its effect.
        /// </summary>
        private void AutoControlVisibilityFX() 
        {
            if (_currencyPacks == null)
            {
                return;
            }
            
            var deltaHalf = -_rectTransform.sizeDelta.y/2;
            
            foreach (var pack in _currencyPacks)
            {
                if (pack.FxHolderRectTrans == null)
                {
                    continue;
                }
                
                var target = App.Miscellaneous.SwitchToRectTransform(pack.FxHolderRectTrans, _rectTransform);

                // Example: a holder 100 units tall centred at y = -450 has a top at -400 and a
                // bottom at -500.
                var topVert = target + (Vector2.up * (pack.FxHolderRectTrans.sizeDelta.y/2));
                var botVert = target - (Vector2.up * (pack.FxHolderRectTrans.sizeDelta.y/2));

                // Checking the current state means FxPlay runs only when a hidden holder is shown,
                // not on every scroll.
                var status = pack.FxHolderRectTrans.gameObject.activeSelf;

                if (target.y < deltaHalf)
                {
                    if (botVert.y <= _rectTransform.offsetMin.y && status)
                    {
                        pack.FxHolderRectTrans.gameObject.SetActive(false);
                        continue;
                    }

                    if (botVert.y > _rectTransform.offsetMin.y && !status)
                    {
                        pack.FxHolderRectTrans.gameObject.SetActive(true);
                        pack.FxPlay();
                    }
                }
                else
                {
                    if (topVert.y >= _rectTransform.offsetMax.y && status)
                    {
                        pack.FxHolderRectTrans.gameObject.SetActive(false);
                        continue;
                    }

                    if (topVert.y < _rectTransform.offsetMax.y && !status)
                    {
                        pack.FxHolderRectTrans.gameObject.SetActive(true);
                        pack.FxPlay();
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Forces every pack's effect holder on or off, skipping packs without one; the next scroll
        /// pass may change it again.
        /// </summary>
        public void SetVisibilityFx(bool visibility)
        {
            if (_currencyPacks == null || _currencyPacks?.Count == 0)
            {
                return;
            }
            
            foreach (var pack in _currencyPacks)
            {
                if (pack.FxHolderRectTrans == null)
                {
                    continue;
                }

                pack.FxHolderRectTrans.gameObject.SetActive(visibility);
            }
        }

        
        #endregion
    }
}
