/*
 * Lists map items in a pooled scroll view when the menu is shown, and removes them when it is
 * hidden. Showing first sets the menu background from the selected map. It then builds one entry
 * per catalog item of class MapItem, sorted by sorting order, followed by a trailing ComingSoon
 * entry taken from local items data. Building uses the manager references resolved in OnEnable and
 * waits until the store catalog reports it is initialized. When any catalog entry raises
 * RefreshState, the whole list is cleared and rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Localization;
using SyvaNix.WelraTro.Managers;
using Lean.Pool;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Item = PlayFab.ClientModels.ItemInstance;

namespace SyvaNix.WelraTro.UI
{
    public class UIMapMenu : UIBase
    {
        [SerializeField] private Text _internetStatusText;
        [SerializeField] private Image _background;
        [SerializeField] private UIMapItem _mapItemPrefab;
        [SerializeField] private ScrollRect _scrollRect;

        private readonly List<UIMapItem> _uiMapItems = new List<UIMapItem>();
        private CMain _main;
        private CPlayFabManager _playFab;

        /// <summary>
        /// Each service is resolved once per instance, and later enables reuse the cached
        /// reference. FillMaps reads both fields without a null check, so they need to be resolved
        /// before the menu is shown.
        /// </summary>
        private async void OnEnable()
        {
            if (_main == null)
            {
                _main = await App.Common.ResolveAsync<CMain>();
            }

            if (_playFab == null)
            {
                _playFab = await App.Common.ResolveAsync<CPlayFabManager>();
            }
        }

        protected override Task OnShowBegin()
        {
            ChangeBackInMenu();
            FillMaps();

            return Task.CompletedTask;
        }

        protected override Task OnHideBegin()
        {
            ClearMaps();

            return Task.CompletedTask;
        }

        private async void FillMaps()
        {
            // The offline message appears only when the player owns no MapItem and the network is
            // not connected. A player who owns one gets the list built even while offline.
            if (_playFab.UserInventory.Items == null ||
                !_playFab.UserInventory.Items.Exists(i => i.ItemClass == "MapItem"))
            {
                if (App.Common.Resolve<CNetworkManager>().InternetStatus.Value != NetworkManager.InternetStatus.Connected)
                {
                    _internetStatusText.gameObject.SetActive(true);
                    return;
                }
            }

            _internetStatusText.gameObject.SetActive(false);
            if (!_playFab.Store.CatalogIsInitialized.Value)
            {
                UIManager.ShowPopup.Execute(PopupType.LoadingProcess);
            }
            // Waits for the first true value of the catalog flag, which completes at once if it is
            // already true. The close that follows runs whether or not the loading popup was
            // opened above.
            await _playFab.Store.CatalogIsInitialized.Where(i => i).First().GetAwaiter();
            UIManager.ClosePopup.Execute();
            List<ItemPreview> items = _playFab.Store.CatalogItems.Value.FindAll(ip => ip.ItemClass == "MapItem");

            List<MapItem> mapItems = new List<MapItem>();
            foreach (ItemPreview ip in items)
            {
                MapItem mapItem = new MapItem();
                mapItem.Init(ip);
                mapItems.Add(mapItem);
            }

            // Entries spawn under the scroll content in ascending SortingOrder. Each one is
            // subscribed to RefreshState so that ClearMaps can unsubscribe it later.
            foreach (var mapItem in mapItems.OrderBy(m => m.SortingOrder).ToList())
            {
                UIMapItem itemObject = LeanPool.Spawn(_mapItemPrefab, Vector3.zero, Quaternion.identity, _scrollRect.content);
                itemObject.Init(mapItem);
                itemObject.RefreshState += MapItemRefreshStateHandler;
                _uiMapItems.Add(itemObject);
            }

            // The ComingSoon entry comes from local items data rather than the catalog, is added
            // after all catalog entries, and gets no RefreshState handler.
            UIMapItem handMadeMap = LeanPool.Spawn(_mapItemPrefab, Vector3.zero, Quaternion.identity, _scrollRect.content);
            var mapItemHand = new MapItem(_main.ItemsData.Value.maps.Find(m => m.mapId == "ComingSoon"));
            handMadeMap.Init(mapItemHand);
            _uiMapItems.Add(handMadeMap);
        }

        private void ClearMaps()
        {
            foreach (UIMapItem uiMapItem in _uiMapItems)
            {
                uiMapItem.RefreshState -= MapItemRefreshStateHandler;
                LeanPool.Despawn(uiMapItem, 0f);
            }

            _uiMapItems.Clear();
        }

        /// <summary>
        /// Clearing first unsubscribes and despawns every entry, so the rebuild that follows does
        /// not leave duplicate entries in the scroll view.
        /// </summary>
        private void MapItemRefreshStateHandler()
        {
            ClearMaps();
            FillMaps();
        }

        private void ChangeBackInMenu()
        {
            Scenes selectedMap = App.Common.Resolve<CUserDataManager>().SelectedMap.Value;
            // For the simple-collisions scene the image is only disabled, and no background sprite
            // is looked up.
            if (selectedMap == Scenes.GameSimpleCollisions)
            {
                _background.enabled = false;
                return;
            }
            _background.enabled = true;

            _background.sprite = App.Common.Resolve<CMain>().ItemsData.Value.GetBackForMenuByScene(selectedMap);
        }
    }
}
