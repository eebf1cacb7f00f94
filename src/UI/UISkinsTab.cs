/*
 * Builds a store tab that lists catalog skins in pooled category holders inside a horizontal
 * scroll view, and shows a detail panel for the chosen skin. Show checks connectivity and login,
 * waits for the catalog, then spawns one item view per skin sorted by SortingOrder. After a short
 * delay it records each category's left edge, so LateUpdate can name the category nearest the
 * scroll position. BindSkinItemView sets the panel and action button from the skin's store state,
 * and SelectBurger saves a chosen skin and rebuilds the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using Lean.Pool;
using I2.Loc;
using Newtonsoft.Json.Utilities;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using static App.Common;
using static SyvaNix.WelraTro.Managers.NetworkManager;

namespace SyvaNix.WelraTro.UI
{
    public class UISkinsTab : MonoBehaviour
    {
        [SerializeField] private UIStoreMenu _storeMenu;
        [SerializeField] private UISkinItem _uiSkinItemPrefab;
        [SerializeField] private UISkinCategory _uiSkinCategoryPrefab;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private Image _skinImage;
        [SerializeField] private Text _skinNameText;
        [SerializeField] private Text _skinCategoryText;
        [SerializeField] private Image _standImage;
        [SerializeField] private Text _missionDescText;
        [SerializeField] private Text _missionProgressText;
        [SerializeField] private Button _actionButton;
        [SerializeField] private Image _neonImage;
        [SerializeField] private Text _actionButtonText;
        [SerializeField] private Localize _actionButtonLocalize;
        [SerializeField] private Image _coinImage;
        [SerializeField] private Text _priceText;
        [SerializeField] private RectTransform _content;
        [SerializeField] private GameObject _starterPackPanel;

        /// <summary>
        /// One x position per category, filled in the same order as _skinCategories, so an index
        /// found here also indexes the category list.
        /// </summary>
        private readonly List<float> _pages = new List<float>();
        private readonly List<UISkinCategory> _skinCategories = new List<UISkinCategory>();
        /// <summary>
        /// Holds the click subscriptions for the skin now bound; it is cleared on every rebind,
        /// reset and disable, so only one skin's handler stays attached to _actionButton.
        /// </summary>
        private readonly CompositeDisposable _showTimeDisposables = new CompositeDisposable();

        /// <summary>
        /// Set only after _pages is filled and cleared along with the item views; until then
        /// LateUpdate does nothing.
        /// </summary>
        private bool _canCheckCategory;
        private int _prevIndexCat;
        private int _indexCat;

        private float _priceTextOffsetX;
        private List<UISkinItem> _skinItems;

        private CPlayFabManager _playFab;
        private CUIManager _uiManager;
        
        private Coroutine _selectItemRoutine;

        private async void Awake()
        {
            // Keeps the price label's designed x, because the starter-pack layout moves the label
            // to x 0 and ResetView puts it back here.
            _priceTextOffsetX = _priceText.rectTransform.anchoredPosition.x;
            // Awake is async, so _uiManager may still be null when FillSkins first runs; FillSkins
            // resolves it synchronously in that case.
            _uiManager = await App.Common.ResolveAsync<CUIManager>();
        }

        private void OnDisable()
        {
            ClearSkinItems();
            _showTimeDisposables.Clear();
        }

        private void LateUpdate()
        {
            if (!_canCheckCategory) return;

            // Example: with pages 0, 800 and 1600 and the content at x -900, posX is 900 and the
            // nearest page is 800, since 100 is less than 700.
            var posX = Mathf.Abs(_content.anchoredPosition.x);
            var closest = _pages.DefaultIfEmpty().Aggregate((x, y) => Mathf.Abs(x - posX) < Mathf.Abs(y - posX) ? x : y);
            // The closest value is looked up again with a 0.1 tolerance to turn it into a category
            // index.
            _indexCat = _pages.IndexOf(v => Mathf.Abs(v - closest) < 0.1f);

            // && binds tighter than ||, so this returns on a negative index or when the category
            // is unchanged and the label already has text; otherwise the label shows the category
            // scrolled to.
            if (_prevIndexCat == _indexCat && !string.IsNullOrEmpty(_skinCategoryText.text) || _indexCat < 0)
                return;

            _prevIndexCat = _indexCat;
            _skinCategoryText.text = Resolve<CMain>().ItemsData.Value.GetSkinCategoryName(_skinCategories[_indexCat].Category);
        }

        public void Show()
        {
            // The banner is hidden only when the UI camera is wider than 1:2, e.g. 1080x1920 gives
            // 0.5625; Hide shows it again in every case.
            if (Resolve<CCameraManager>().UICamera.Value.aspect > 0.5f)
                Resolve<CAdsManager>().HideBanner.Execute();

            gameObject.SetActive(true);

            // Resolved on the first Show; FillSkins and BindSkinItemView both use _playFab, so
            // Show has to run before either.
            if (_playFab is null)
                _playFab = Resolve<CPlayFabManager>();

            FillSkins(true);

            _scrollRect.horizontalNormalizedPosition = 0f;
        }

        /// <summary>
        /// Stops any earlier pending selection, so only the latest id gets bound.
        /// </summary>
        public void SelectItem(string id)
        {
            if (_selectItemRoutine != null)
                StopCoroutine(_selectItemRoutine);
            
            _selectItemRoutine = StartCoroutine(SelectItemRoutine(id));
        }
        
        private IEnumerator SelectItemRoutine(string id)
        {
            // Waits one frame at a time until FillSkins has spawned item views, since the catalog
            // may still be loading; it stops waiting once the component is disabled.
            while (enabled && (_skinItems == null || _skinItems.Count == 0))
                yield return null;

            var uiSkin = _skinItems?.Find(item => item.SkinItem.Id == id);
            if (uiSkin == null)
                yield break;

            BindSkinItemView(uiSkin, Color.white);
        }

        public void Hide()
        {
            // OnDisable also calls ClearSkinItems, but by then _skinItems is null, so that second
            // pass does nothing.
            ClearSkinItems();
            gameObject.SetActive(false);
            Resolve<CAdsManager>().ShowBanner.Execute();
        }

        /// <summary>
        /// Callers don't await this; Show passes true to run the connection check first, and
        /// RefillSkins passes false to skip it.
        /// </summary>
        private async void FillSkins(bool checkInternet)
        {
            var network = Resolve<CNetworkManager>();
            var config = Resolve<CConfig>();

            if (_uiManager == null)
                _uiManager = Resolve<CUIManager>();

            if (checkInternet)
            {
                ResetView();

                // Asks for a fresh connection status with the configured timeout, then keeps a
                // loading popup open until InternetStatus becomes greater than zero.
                network.UpdateConnectionStatus.Execute(config.Core.CheckOnOpenWindowTimeout);
                _uiManager.ShowPopup.Execute(PopupType.LoadingProcess);

                await network.InternetStatus.Where(val => val > 0).First();
                _uiManager.ClosePopup.Execute();
            }

            // Offline or not logged in: the store menu's status text shows and no skins are
            // spawned.
            if (network.InternetStatus.Value != InternetStatus.Connected || !_playFab.IsLogged)
            {
                _storeMenu.InternetStatusText.enabled = true;
                _skinCategoryText.gameObject.SetActive(false);
                return;
            }

            _storeMenu.InternetStatusText.enabled = false;
            _skinCategoryText.gameObject.SetActive(true);

            // The popup opens only while the catalog is still loading, but ClosePopup runs in
            // either case once the catalog is ready.
            if (!_playFab.Store.CatalogIsInitialized.Value)
                _uiManager.ShowPopup.Execute(PopupType.LoadingProcess);

            await _playFab.Store.CatalogIsInitialized.Where(i => i).First();
            _uiManager.ClosePopup.Execute();
            // A tab hidden while waiting spawns nothing; its next Show fills it again.
            if (!gameObject.activeInHierarchy) return;

            // Only catalog entries whose ItemClass equals the SkinItem type name become skins.
            var items = _playFab.Store.CatalogItems.Value.FindAll(ip => ip.ItemClass == nameof(SkinItem));
            var skins = new List<SkinItem>();

            foreach (ItemPreview ip in items)
            {
                var skin = new SkinItem();
                skin.Init(ip);
                skins.Add(skin);
            }

            // OrderBy is stable, so skins with equal SortingOrder keep their catalog order.
            var skinsByOrder = skins.OrderBy(s => s.SortingOrder).ToList();
            _skinItems = new List<UISkinItem>();

            foreach (var skin in skinsByOrder)
            {
                // The category comes from the ItemsData entry whose skindId matches. Holders are
                // created on first use, so categories appear in the order of their first sorted
                // skin.
                var cat = Resolve<CMain>().ItemsData.Value.skins.Find(s => s.skindId == skin.Id).category;
                var uiSkin = LeanPool.Spawn(_uiSkinItemPrefab, Vector3.zero, Quaternion.identity, GetCategoryHolder(cat));
                uiSkin.Init(skin, this);

                _skinItems.Add(uiSkin);
            }

            // Waits half a second before reading holder positions, giving the layout frames to
            // place the spawned holders.
            await Observable.Timer(System.TimeSpan.FromSeconds(0.5));

            // Left edge of each holder: a holder at x 400 with width 800 gives a page at 0.
            foreach (UISkinCategory cat in _skinCategories) _pages.Add(cat.RectTrans.anchoredPosition.x - cat.RectTrans.sizeDelta.x / 2);

            _canCheckCategory = true;
        }

        private void ClearSkinItems()
        {
            // With no item views nothing is cleared; holders and pages are only created while
            // spawning item views.
            if (_skinItems is not null && _skinItems.Count > 0)
            {
                foreach (UISkinItem item in _skinItems) LeanPool.Despawn(item.gameObject);
                _skinItems.Clear();
                _skinItems = null;

                // LateUpdate is stopped before the page and category lists are emptied.
                _canCheckCategory = false;
                foreach (UISkinCategory c in _skinCategories) LeanPool.Despawn(c);
                _skinCategories.Clear();
                _pages.Clear();
            }
        }

        /// <summary>
        /// Rebuilds the detail panel from a full reset, then fills the image, name, mission texts,
        /// price and button handler according to the skin's store state.
        /// </summary>
        public void BindSkinItemView(UISkinItem uiSkin, Color skinRarityColor)
        {
            ResetView();

            var hasStarterPack = _playFab.UserInventory.Items.Exists(i => i.ItemId.Contains("starter"));
            // A skin flagged FromStarterPack is shown as the starter-pack offer only while no
            // inventory item id contains "starter"; once one is owned it shows like any other
            // skin.
            var isStarterPack = uiSkin.FromStarterPack && !hasStarterPack;
            _skinImage.sprite = uiSkin.SkinItem.Icon;
            _skinImage.enabled = !isStarterPack;
            _skinNameText.enabled = true;
            _skinNameText.text = isStarterPack ? LocalizationManager.GetTranslation("Лист1/STR_STARTER_PACK_HINT") : uiSkin.SkinItem.DisplayName;
            _standImage.enabled = !isStarterPack;
            _starterPackPanel.SetActive(isStarterPack);

            CStoreController ss = Resolve<CPlayFabManager>().Store;
            ItemPreview starterPack = ss.CatalogItems.Value.Find(i => i.ItemId.Contains("starter"));

            // Defaults of a visible, clickable button and hidden mission texts; each state below
            // overrides the parts it needs.
            _actionButton.gameObject.SetActive(true);
            _actionButton.interactable = true;
            _missionDescText.enabled = false;
            _missionProgressText.enabled = false;

            switch (uiSkin.SkinItem.State)
            {
                // Locked: no button, only the mission description and its progress.
                case ItemStoreState.Locked:
                    _actionButton.gameObject.SetActive(false);
                    _missionDescText.enabled = true;
                    _missionDescText.text = uiSkin.SkinItem.Mission.Description;
                    _missionProgressText.enabled = true;
                    _missionProgressText.text = uiSkin.SkinItem.Mission.StringifyProgress;
                    break;
                // Unlocked: shows a price. A regular skin shows its soft-currency price with the
                // coin icon, and the starter pack shows the store's localized price, centred and
                // without the coin.
                case ItemStoreState.Unlocked:
                    _actionButtonText.enabled = false;
                    _priceText.enabled = true;
                    _priceText.text = isStarterPack 
                        ? starterPack.LocalizedPrice 
                        : uiSkin.SkinItem.Price.ToString();
                    _coinImage.enabled = !isStarterPack;
                    
                    if (isStarterPack)
                    {
                        _neonImage.enabled = true;
                        _priceText.rectTransform.anchoredPosition =
                            new Vector2(0, _priceText.rectTransform.anchoredPosition.y);
                        
                        _actionButton.OnClickAsObservable()
                            .Subscribe(_ =>
                            {
                                // A new CurrencyItem is built on each click; on success the skin
                                // is selected, the current menu closes and the reward menu shows
                                // the pack.
                                var starter = new CurrencyItem();
                                starter.Init(starterPack);
                                starter.OnItemPurchaseSuccess += () =>
                                {
                                    SelectBurger(uiSkin.SkinItem.Id);
                                    _uiManager.HideCurrentMenu.Execute();
                                    _uiManager.GetReward.BindingItemReward.Execute(starter);
                                    _uiManager.ShowMenu.Execute(Menus.GetReward);
                                };
                                    
                                starter.Purchase();
                            })
                            .AddTo(_showTimeDisposables);
                    }
                    else
                    {
                        _actionButton.OnClickAsObservable()
                            .Subscribe(_ => uiSkin.Buy())
                            .AddTo(_showTimeDisposables);
                    }
                    break;
                // Opened: the button selects the skin through SelectBurger.
                case ItemStoreState.Opened:
                    _actionButtonText.enabled = true;
                    _actionButtonLocalize.SetTerm("Лист1/STR_SELECT");
                    _actionButton.OnClickAsObservable()
                        .Subscribe(_ => SelectBurger(uiSkin.SkinItem.Id))
                        .AddTo(_showTimeDisposables);
                    _priceText.enabled = false;
                    _coinImage.enabled = false;
                    break;
                // Selected: the button is shown but disabled and has no click handler.
                case ItemStoreState.Selected:
                    _actionButtonText.enabled = true;
                    _actionButtonLocalize.SetTerm("Лист1/STR_SELECTED");
                    _actionButton.interactable = false;
                    _priceText.enabled = false;
                    _coinImage.enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Returns the holder for a category, spawning a pooled one under _content and registering
        /// it on first request; _skinCategories keeps creation order, which _pages follows.
        /// </summary>
        private RectTransform GetCategoryHolder(SkinCategory cat)
        {
            var category = _skinCategories.Find(c => c.Category == cat);
            
            if (category != null)
                return category.RectTrans;
            
            category = LeanPool.Spawn(_uiSkinCategoryPrefab, Vector3.zero, Quaternion.identity, _content);
            category.SetCategory(cat);
            _skinCategories.Add(category);
            
            return category.RectTrans;
        }

        /// <summary>
        /// Hides the whole detail panel and drops click subscriptions; the category label is hidden
        /// here and shown again by FillSkins only when online.
        /// </summary>
        private void ResetView()
        {
            _showTimeDisposables.Clear();
            _skinCategoryText.gameObject.SetActive(false);
            _neonImage.enabled = false;
            _starterPackPanel.SetActive(false);

            _skinNameText.text = string.Empty;
            
            _priceText.rectTransform.anchoredPosition = 
                new Vector2(_priceTextOffsetX, _priceText.rectTransform.anchoredPosition.y);

            _skinImage.enabled = false;
            _skinImage.color = Color.white;
            _skinNameText.enabled = false;
            _standImage.enabled = false;
            _actionButton.gameObject.SetActive(false);
        }

        private async void SelectBurger(string id)
        {
            // Marks the item as viewed, stores the id as the current skin and saves. Then it
            // rebuilds the list so every item view picks up the new selection.
            _uiManager.SetItemInstanceAsViewed.Execute(id);
            var userData = await App.Common.ResolveAsync<CUserDataManager>();
            userData.SkinID.Value = id;
            userData.SaveUserData.Execute();

            RefillSkins();
        }

        /// <summary>
        /// Rebuilds the list without the connection check or its loading popup.
        /// </summary>
        public void RefillSkins()
        {
            ClearSkinItems();
            FillSkins(false);
        }
    }
}
