/*
 * Displays one skin as a store tile and handles its click and purchase. Init stores the skin,
 * flags the "B07" skin as the starter-pack skin, sets the icon and calls BindView. BindView colors
 * the tile by quality and rarity and shows price, status, check or sale elements for the skin's
 * store state. Clicking, or binding a selected skin, passes this tile and its rarity color to the
 * owning tab. A successful purchase sends analytics, records the spend, makes the skin current,
 * saves user data and refills the tab.
 */
using System;
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using DevToDev;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Unit = UniRx.Unit;
using Gradient = UnityEngine.UI.Extensions.Gradient;

namespace SyvaNix.WelraTro.UI
{
    public class UISkinItem : UIStoreBaseItem
    {
        [SerializeField] private Button _selfButton;
        [SerializeField] private Image _neonImage;
        [SerializeField] private Image _topBackImage;
        [SerializeField] private Image _bottomBackImage;
        [SerializeField] private Gradient _gradient;
        [SerializeField] private Image _skinImage;
        [SerializeField] private Image _frameImage;
        [SerializeField] private GameObject _statusInfoGo;
        [SerializeField] private Text _missionProgressText;
        [SerializeField] private Image _missionProgressFillImage;
        [SerializeField] private GameObject _priceInfoGo;
        [SerializeField] private Image _checkImage;
        [SerializeField] private Text _priceText;
        [SerializeField] private Text _currentText;
        [SerializeField] private Text _rarityText;
        [SerializeField] private GameObject _salePanel;
        
        [Header("Rarity text colors")]
        [SerializeField] private Color _topColor;
        [SerializeField] private Color _bestColor;
        [SerializeField] private Color _epicColor;
        [SerializeField] private Color _veganColor;

        private SkinItem _skinItem;
        private UISkinsTab _skinsTab;
        /// <summary>
        /// Holds the click subscription; OnDisable clears it, so a re-enabled tile responds to
        /// clicks only after Init is called again.
        /// </summary>
        private readonly CompositeDisposable _showTimeDisposables = new CompositeDisposable();
        
        public SkinItem SkinItem => _skinItem;
        
        public bool FromStarterPack { get; private set; }
        
        private void OnDisable()
        {
            // CompositeDisposable.Clear disposes the held subscriptions but keeps the container
            // usable for later Init calls.
            _showTimeDisposables.Clear();
        }

        public void Init(SkinItem skinItem, UISkinsTab skinsTab)
        {
            // The tab is assigned before the base Init because BindView calls the tab when the
            // skin is already selected.
            _skinsTab = skinsTab;
            Init(skinItem);

            _selfButton.OnClickAsObservable().Subscribe(_ =>
                {
                    OnClick();
                })
                .AddTo(_showTimeDisposables);
        }

        public override void Init(BaseStoreItem baseItem)
        {
            base.Init(baseItem);
            
            _skinItem = (SkinItem) baseItem;
            // The starter-pack flag makes an unlocked skin show the sale panel instead of a price,
            // and makes clicks send a starter-pack analytics event.
            FromStarterPack = _skinItem.Id == "B07";

            _skinImage.sprite = _skinItem.Icon;

            BindView();
        }

        private void OnClick()
        {
            // The color passed here is the one BindView picked from the skin's rarity.
            _skinsTab.BindSkinItemView(this, _rarityText.color);

            if (FromStarterPack)
                DevToDev.Analytics.CustomEvent(DevToDevEvents.PLAYER_CLICK_STARTER_PACK);
        }

        protected override void OnPurchaseSuccessHandler()
        {
            ItemsData itemsData = App.Common.Resolve<CMain>().ItemsData.Value;

            //add custom event to devtodev
            CustomEventParams eventParams = new CustomEventParams();
            // The skin type is sent as an integer under the "int" parameter key.
            eventParams.AddParam("int", (int)itemsData.GetSkinTypeById(_skinItem.Id));
            DevToDev.Analytics.CustomEvent(DevToDevEvents.PLAYER_BUY_SKIN, eventParams);

            SaveSystem.SaveExpenses(_skinItem.Price);

            CUserDataManager userDataManager = App.Common.Resolve<CUserDataManager>();
            // Setting the skin id and then executing SaveUserData makes the bought skin current
            // and persists it.
            userDataManager.SkinID.Value = _skinItem.Id;
            userDataManager.SaveUserData.Execute();

            // A local copy is captured so the delayed callback marks this purchase's id even if
            // the tile is initialized with another skin first.
            string itemIdForSetAsViewed = _skinItem.Id;
            // First takes only the next inventory update; the item is marked as viewed 250 ms
            // after it. The subscription is not added to the disposables, so disabling the tile
            // does not cancel it.
            InventoryProvider.InventoryUpdated.First().Subscribe(async _ =>
            {
                await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(250));
                UIManager.SetItemInstanceAsViewed.Execute(itemIdForSetAsViewed);
            });

            _skinsTab.RefillSkins();
        }

        private void BindView()
        {
            // List.Find returns null when no entry matches, so the settings must hold an entry for
            // every skin quality.
            ItemViewSettingsByQuality itemViewSettingsByQuality =
                ItemsData.itemViewSettingsByQuality.Find(s => s.quality == _skinItem.Quality);
            
            _neonImage.color = itemViewSettingsByQuality.neonColor;
            _topBackImage.color = itemViewSettingsByQuality.backColor1;
            _bottomBackImage.color = itemViewSettingsByQuality.backColor2;
            _gradient.Vertex1 = itemViewSettingsByQuality.gradientColor1;
            _gradient.Vertex2 = itemViewSettingsByQuality.gradientColor2;
            _frameImage.color = itemViewSettingsByQuality.frameColor;
            
            // With a mission the bar shows its progress. A priced skin without a mission gets a
            // full bar and no text. A free skin without a mission keeps whatever text and fill
            // were there before.
            if (_skinItem.Mission != null)
            {
                _missionProgressText.text = _skinItem.Mission.StringifyProgress;
                _missionProgressFillImage.fillAmount = _skinItem.Mission.ProgressPercentage;
            }
            else if (_skinItem.Price > 0)
            {
                _missionProgressText.text = string.Empty;
                _missionProgressFillImage.fillAmount = 1;
            }

            _rarityText.text = ItemsData.GetSkinRarityName(_skinItem.Rarity);
            // Hidden on every bind; only the Unlocked starter-pack case below shows it again.
            _salePanel.SetActive(false);
            // A rarity not listed keeps the text color it already had.
            switch (_skinItem.Rarity)
            {
                case SkinRarity.Vegan:
                    _rarityText.color = _veganColor;
                    break;
                case SkinRarity.Epic:
                    _rarityText.color = _epicColor;
                    break;
                case SkinRarity.Top:
                    _rarityText.color = _topColor;
                    break;
                case SkinRarity.Best:
                    _rarityText.color = _bestColor;
                    break;
            }

            switch (_skinItem.State)
            {
                case ItemStoreState.Locked:
                    _priceInfoGo.SetActive(false);
                    _statusInfoGo.SetActive(true);
                    _checkImage.enabled = false;
                    break;
                case ItemStoreState.Opened:
                    _priceInfoGo.SetActive(false);
                    _statusInfoGo.SetActive(false);
                    _checkImage.enabled = true;
                    break;
                case ItemStoreState.Unlocked:
                    if (FromStarterPack)
                    {
                        _salePanel.SetActive(true);
                    }
                    else
                    {
                        _priceInfoGo.SetActive(true);
                        _priceText.text = _skinItem.Price.ToString();
                    }
                    _statusInfoGo.SetActive(false);
                    _checkImage.enabled = false;
                    break;
                case ItemStoreState.Selected:
                    _priceInfoGo.SetActive(false);
                    _statusInfoGo.SetActive(false);
                    _checkImage.enabled = false;
                    break;
            }

            // A selected skin shows the current label and neon glow, and the tab binds this tile
            // as soon as it is bound.
            bool selected = _skinItem.State == ItemStoreState.Selected;
            _currentText.enabled = selected;
            _neonImage.enabled = selected;
            if (selected)
            {
                _skinsTab.BindSkinItemView(this, _rarityText.color);
            }
        }
    }
}
