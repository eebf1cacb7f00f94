/*
 * Builds one map tile in the store list and wires its buttons to whatever the map's store state
 * allows. Init casts the store item to MapItem, sets the icon, and calls BindView. BindView first
 * resets every visual to a neutral baseline and then applies one of four states. An Unlocked map
 * buys, an Opened map selects, and Locked or Selected maps are inert. Click subscriptions live in
 * _showTimeDisposables until the tile is disabled. After a purchase, OnPurchaseSuccessHandler
 * selects and saves the new map, logs analytics, records the expense, and raises RefreshState so
 * listeners can rebuild the view.
 */
using System;
using System.Threading.Tasks;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using DevToDev;
using I2.Loc;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIMapItem : UIStoreBaseItem
    {
        [SerializeField] private Image _mapImage;

        [SerializeField] private Button _selfButton;
        [SerializeField] private Button _actionButton;
        [SerializeField] private Text _buttonText;
        [SerializeField] private Image _buttonImage;
        [SerializeField] private Image _buttonNeonImage;
        [SerializeField] private Image _bottomBackImage;
        [SerializeField] private Image _neonImage;

        [SerializeField] private Image _frameImage;

        [SerializeField] private Sprite _greenBtnSprite;
        [SerializeField] private Sprite _blueBtnSprite;

        [SerializeField] private Text _priceText;
        [SerializeField] private Image _coinImage;

        [SerializeField] private Localize _buttonTextLocalize;

        /// <summary>
        /// Holds the button click subscriptions made in BindView; OnDisable clears them so a hidden
        /// tile stops reacting to clicks.
        /// </summary>
        private readonly CompositeDisposable _showTimeDisposables = new CompositeDisposable();
        private MapItem _mapItem;
        
        /// <summary>
        /// Raised at the end of a successful purchase so an owner can re-run state-dependent
        /// binding.
        /// </summary>
        public event Action RefreshState;

        private void OnDisable()
        {
            _showTimeDisposables.Clear();
        }

        public override void Init(BaseStoreItem baseItem)
        {
            base.Init(baseItem);
            
            // The cast assumes the store item passed in is a MapItem; any other BaseStoreItem
            // throws here.
            _mapItem = (MapItem) baseItem;
            _mapImage.sprite = _mapItem.Icon;
            
            BindView();
        }

        private void BindView()
        {
            // Frame and neon colours come from the quality table entry whose quality matches this
            // map's quality.
            var viewSettingsByQuality =
                ItemsData.itemViewSettingsByQuality.Find(s => s.quality == _mapItem.Quality);
            _frameImage.color = viewSettingsByQuality.frameColor;
            _neonImage.color = viewSettingsByQuality.neonColor;
            
            // Baseline shared by all states: both buttons clickable, green button, text label
            // shown, price, coin and neon hidden. Each case below only overrides what differs.
            _actionButton.interactable = _selfButton.interactable = true;
            _buttonImage.sprite = _greenBtnSprite;
            _buttonText.enabled = true;
            _priceText.enabled = false;
            _coinImage.enabled = false;
            _buttonNeonImage.enabled = false;
            _neonImage.enabled = false;
            
            switch (_mapItem.State)
            {
                case ItemStoreState.Unlocked:
                    // Both the action button and the whole tile trigger the purchase, so tapping
                    // anywhere on an unlocked map buys it.
                    _actionButton.OnClickAsObservable()
                        .Subscribe(_ => Buy())
                        .AddTo(_showTimeDisposables);
                    
                    _selfButton.OnClickAsObservable()
                        .Subscribe(_ => Buy())
                        .AddTo(_showTimeDisposables);
                    
                    // An unlocked map shows its price with a coin instead of the text label.
                    _buttonText.enabled = false;
                    _priceText.enabled = true;
                    _priceText.text = _mapItem.Price.ToString();
                    _coinImage.enabled = true;
                    break;
                
                case ItemStoreState.Locked:
                    // A locked map cannot be clicked at all and gets the blue sprite with the
                    // coming-soon term.
                    _actionButton.interactable = _selfButton.interactable = false;
                    _buttonImage.sprite = _blueBtnSprite;
                    _buttonTextLocalize.SetTerm("Лист1/STR_COMING_SOON");
                    break;
                
                case ItemStoreState.Opened:
                    _actionButton.OnClickAsObservable()
                        .Subscribe(_ => SelectMap(_mapItem.Scene))
                        .AddTo(_showTimeDisposables);
                    
                    _selfButton.OnClickAsObservable()
                        .Subscribe(_ => SelectMap(_mapItem.Scene))
                        .AddTo(_showTimeDisposables);
                    
                    _buttonTextLocalize.SetTerm("Лист1/STR_SELECT");
                    break;
                
                // The current map gets both neon highlights and disabled buttons, since selecting
                // it again would change nothing.
                case ItemStoreState.Selected:
                    _neonImage.enabled = true;
                    _actionButton.interactable = _selfButton.interactable = false;
                    _buttonNeonImage.enabled = true;
                    _buttonTextLocalize.SetTerm("Лист1/STR_SELECTED");
                    break;
            }
        }

        private void SelectMap(Managers.Scenes mapScene)
        {
            // The id is looked up from the selection as it stands before SelectMap.Execute runs,
            // so it names the map being left, which is then marked as replaced.
            var uDataM = App.Common.Resolve<CUserDataManager>();
            var id = App.Common.Resolve<CMain>().ItemsData.Value.GetMapIdByScene(uDataM.SelectedMap.Value);
            UIManager.SetItemInstanceAsReplaced.Execute(id);
            
            uDataM.SelectMap.Execute(mapScene);
            uDataM.SaveUserData.Execute();

            // Once the switch is saved, this map is marked as viewed and the menu is closed.
            UIManager.SetItemInstanceAsViewed.Execute(_mapItem.Id);
            UIManager.CloseCurrentMenu.Execute(true);
        }

        protected override void OnPurchaseSuccessHandler()
        {
            // A bought map becomes the selected map at once and is saved with it.
            var uDataM = App.Common.Resolve<CUserDataManager>();
            uDataM.SelectMap.Execute(_mapItem.Scene);
            uDataM.SaveUserData.Execute();
            
            var customParams = new CustomEventParams();
            customParams.AddParam("string", _mapItem.Id);
            Analytics.CustomEvent(DevToDevEvents.PLAYER_BUY_MAP, customParams);
            
            // The id is copied into a local so the delayed callback marks this purchase even if
            // Init later rebinds the tile to another item.
            var itemIdForSetAsViewed = _mapItem.Id;
            // First() reacts to only the next inventory update. The subscription is not added to
            // _showTimeDisposables, so disabling the tile does not cancel it. It waits 250 ms
            // before marking the item as viewed.
            InventoryProvider.InventoryUpdated.First().Subscribe(
                async _ =>
                {
                    await Task.Delay(250);
                    UIManager.SetItemInstanceAsViewed.Execute(itemIdForSetAsViewed);
                });
            
            SaveSystem.SaveExpenses(_mapItem.Price);
            RefreshState?.Invoke();
        }
    }
}
