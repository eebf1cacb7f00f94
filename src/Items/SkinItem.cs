/*
 * Store item for a skin. Init copies the quality, rarity, category, box flag and sorting order
 * from the skin's catalogue entry. GetState applies the same priority rules as crests, but checks
 * against the selected skin id.
 */
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Data;
using Facebook.Unity;
using PlayFab.ClientModels;
using UnityEngine;

namespace SyvaNix.WelraTro.Items
{
    public class SkinItem : BaseStoreItem
    {
        public ItemQuality Quality { get; private set; }
        public SkinRarity Rarity { get; private set; }
        public SkinCategory Category { get; private set; }
        public bool FromBox { get; private set; }
        public int SortingOrder { get; private set; }
        public bool IsOnlyForRealMoney { get; private set; }

        public override void Init(ItemPreview ip)
        {
            base.Init(ip);
            var itemInfo = ItemsData.skins.Find(s => s.skindId == Id);
            Quality = itemInfo.quality;
            Rarity = itemInfo.rarity;
            Category = itemInfo.category;
            FromBox = itemInfo.skinFromBasePack;
            SortingOrder = itemInfo.sortingOrder;
            // Id "B07" always counts as real-money only, in addition to any preview marked as an
            // in-app purchase.
            IsOnlyForRealMoney = ItemPreview.IsInAppPurchase || Id == "B07";
        }

        /// <summary>
        /// Order matters. A selected skin reports Selected even if it is not owned. Owned,
        /// base-pack or completed-mission skins are Opened, and a skin with no mission and a price
        /// above 0 is Unlocked. For example, an unowned skin priced 0 with no mission stays Locked.
        /// </summary>
        protected override ItemStoreState GetState(Mission mission)
        {
            var isOwned = InventoryProvider.Items.Find(i => i.ItemId == Id) != null;
            var fromBasePack = ItemsData.skins.Find(s => s.skindId == Id).skinFromBasePack;
            
            var state = ItemStoreState.Locked;
            
            if (UserDataProvider.SkinID.Value == Id)
                state = ItemStoreState.Selected;
            else if (isOwned || fromBasePack) 
                state = ItemStoreState.Opened;
            else if (mission != null && mission.IsCompleted)
                state = ItemStoreState.Opened;
            else if (mission == null && Price > 0)
                state = ItemStoreState.Unlocked;

            return state;
        }

        /// <summary>
        /// Returns the skin's icon; GetSkinSpriteById expects a catalogue entry that matches Id.
        /// </summary>
        protected override Sprite GetSprite(string id)
        {
            return ItemsData.GetSkinSpriteById(Id);
        }
    }
}
