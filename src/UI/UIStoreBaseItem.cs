/*
 * Base for store item views: Init keeps the item and its catalog preview, and subscribes the
 * subclass's success handler to the item's purchase event. Buy checks soft currency for items that
 * are not in-app purchases and sends the player to the currency tab when short. Otherwise it plays
 * the buy sound and starts the purchase.
 */
using App;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using UnityEngine;
using static App.Common;

namespace SyvaNix.WelraTro.UI
{
    public abstract class UIStoreBaseItem : MonoBehaviour
    {
        private ItemPreview _itemPreview;
        protected BaseStoreItem item;
        
        protected abstract void OnPurchaseSuccessHandler();

        protected CUserInventory InventoryProvider => Resolve<CPlayFabManager>().UserInventory;

        protected CUIManager UIManager => Resolve<CUIManager>();

        protected ItemsData ItemsData => Resolve<CMain>().ItemsData.Value;

        public virtual void Init(BaseStoreItem baseItem)
        {
            item = baseItem;
            // Each Init call adds this handler again, so Init should run once per item.
            item.OnItemPurchaseSuccess += OnPurchaseSuccessHandler;
            _itemPreview = baseItem.ItemPreview;
        }

        public void Buy()
        {
            if (!_itemPreview.IsInAppPurchase)
            {
                // If SoftCurrency is null, count is null and the lifted comparison below is false,
                // so the purchase goes ahead.
                var count = InventoryProvider.SoftCurrency?.Value;
                // Example: 40 coins against a price of 50 closes the current menu, opens the
                // currency tab and plays the not-enough sound.
                if (count < item.Price)
                {
                    CUIManager uiManager = Resolve<CUIManager>();

                    uiManager.HideCurrentMenu.Execute();
                    uiManager.Store.ShowCurrencyTab.Execute();
                    Resolve<CAudio>().OnNotEnough.Execute();
                    return;
                }
            }
            
            Resolve<CAudio>().OnBuy.Execute();
            item.Purchase();
        }
    }
}
