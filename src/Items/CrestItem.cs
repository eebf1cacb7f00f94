/*
 * Store item for a crest. Init copies the box flag, sorting order and quality from the crest's
 * catalogue entry, and GetState turns ownership, selection and mission progress into one store
 * state.
 */
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Data;
using PlayFab.ClientModels;
using UnityEngine;

namespace SyvaNix.WelraTro.Items
{
    public class CrestItem : BaseStoreItem
    {
        public bool FromBox { get; private set; }
        public int SortingOrder { get; private set; }
        public ItemQuality Quality { get; private set; }
        public bool IsOnlyForRealMoney { get; private set; }

        public override void Init(ItemPreview ip)
        {
            base.Init(ip);
            // Expects a crest entry with this id. By this point base.Init has already computed the
            // state and the icon.
            var itemInfo = ItemsData.crests.Find(c => c.crestId == Id);
            FromBox = itemInfo.crestFromBasePack;
            SortingOrder = itemInfo.sortingOrder;
            Quality = itemInfo.quality;
            // Id "C09" always counts as real-money only, in addition to any preview marked as an
            // in-app purchase.
            IsOnlyForRealMoney = ip.IsInAppPurchase || Id == "C09";
        }
        
        /// <summary>
        /// The checks run in priority order. The currently selected crest is Selected. Owned,
        /// base-pack or completed-mission crests are Opened. A crest with no mission and a positive
        /// price is Unlocked. Anything else stays Locked, for example a crest tied to a mission
        /// that is not yet completed.
        /// </summary>
        protected override ItemStoreState GetState(Mission mission)
        {
            var isOwned = InventoryProvider.Items.Find(i => i.ItemId == Id) != null;
            var fromBasePack = ItemsData.crests.Find(c => c.crestId == Id).crestFromBasePack;
            
            var state = ItemStoreState.Locked;
            
            if (UserDataProvider.CrestID.Value == Id)
                state = ItemStoreState.Selected;
            else if (isOwned || fromBasePack) 
                state = ItemStoreState.Opened;
            else if (mission != null && mission.IsCompleted)
                state = ItemStoreState.Opened;
            else if (mission == null && Price > 0)
                state = ItemStoreState.Unlocked;

            return state;
        }

        protected override Sprite GetSprite(string id)
        {
            return ItemsData.GetCrestSpriteById(id);
        }
    }
}
