/*
 * Base class for a store entry built from an ItemPreview. Subclasses supply the state and the
 * icon, while this class exposes the preview's id, name and price and starts purchases. Services
 * are resolved from App.Common on each property access rather than cached. Init must run first: it
 * stores the preview, then calls GetState with the matching mission and GetSprite with the id, so
 * overrides can rely on Id being set.
 */
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Managers;
using UnityEngine;

namespace SyvaNix.WelraTro.Items
{
    public abstract class BaseStoreItem
    {
        public ItemPreview ItemPreview { get; private set; }
        protected CMissionController MissionProvider => App.Common.Resolve<CPlayFabManager>().Missions;
        protected CUserInventory InventoryProvider => App.Common.Resolve<CPlayFabManager>().UserInventory;
        protected CStoreController StoreProvider => App.Common.Resolve<CPlayFabManager>().Store;
        protected CUserDataManager UserDataProvider => App.Common.Resolve<CUserDataManager>();
        protected ItemsData ItemsData => App.Common.Resolve<CMain>().ItemsData.Value;

        /// <summary>
        /// Null when mission progress is not loaded yet or when no mission rewards this item's id.
        /// </summary>
        public Mission Mission => MissionProvider.MissionsProgress?.Value?.Find(m => m.RewardId == Id);
        public string Id => ItemPreview == null ? string.Empty : ItemPreview.ItemId;
        public string DisplayName => ItemPreview?.DisplayName ?? string.Empty;
        public int Price => ItemPreview?.VirtualCurrencyPrice ?? 0;
        public bool IsExists => ItemPreview != null;
        public ItemStoreState State { get; protected set; }
        public Sprite Icon { get; protected set; }

        public event System.Action OnItemPurchaseSuccess; 

        public virtual void Init(ItemPreview ip)
        {
            ItemPreview = ip;
            State = GetState(Mission);
            Icon = GetSprite(Id);
        }

        /// <summary>
        /// Does nothing before Init has supplied a preview, or when the store controller resolves
        /// to null. The event's subscribers at the time of the call become the success callback, so
        /// handlers added later are not notified for this purchase.
        /// </summary>
        public void Purchase()
        {
            if (!IsExists || StoreProvider == null)
                return;
            
            var purchaseData = new PurchaseData()
            {
                ItemPreview = ItemPreview,
                OnSuccess = OnItemPurchaseSuccess,
                OnError = null,
            };
            StoreProvider.PurchaseItem.Execute(purchaseData);
        }
        
        protected abstract ItemStoreState GetState(Mission mission);
        protected abstract Sprite GetSprite(string id);
    }
}
