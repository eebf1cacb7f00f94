/*
 * Store item for a map, created either through Init from a store preview or directly from a
 * catalogue entry with no preview. Its state compares the map's scene with the player's selected
 * map, rather than comparing ids.
 */
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Managers;
using PlayFab.ClientModels;
using UnityEngine;

namespace SyvaNix.WelraTro.Items
{
    public class MapItem : BaseStoreItem
    {
        public ItemQuality Quality { get; private set; }
        public int SortingOrder { get; private set; }
        public Scenes Scene { get; private set; }

        public MapItem(){}

        /// <summary>
        /// Builds an item without a preview: Id stays empty and IsExists is false, so Purchase does
        /// nothing, and the state is fixed at Locked.
        /// </summary>
        public MapItem(MapDataElement mapDataElement)
        {
            Quality = mapDataElement.quality;
            SortingOrder = mapDataElement.sortingOrder;
            Scene = mapDataElement.scene;
            Icon = GetSprite(mapDataElement.mapId);
            State = ItemStoreState.Locked;
        }

        public override void Init(ItemPreview ip)
        {
            base.Init(ip);
            
            var itemInfo = ItemsData.maps.Find(m => m.mapId == Id);
            
            Quality = itemInfo.quality;
            SortingOrder = itemInfo.sortingOrder;
            Scene = itemInfo.scene;
        }
        
        /// <summary>
        /// Selected when the player's selected map equals this map's scene. Otherwise owned or
        /// base-pack maps are Opened and every other map is Unlocked, so this method never returns
        /// Locked.
        /// </summary>
        protected override ItemStoreState GetState(Mission mission)
        {
            var isOwned = InventoryProvider.Items.Find(i => i.ItemId == Id) != null;
            var fromBasePack = ItemsData.maps.Find(i => i.mapId == Id).mapFromBasePack;
            
            var state = ItemStoreState.Locked;
            
            if (UserDataProvider.SelectedMap.Value == ItemsData.maps.Find(i => i.mapId == Id).scene)
                state = ItemStoreState.Selected;
            else if (isOwned || fromBasePack) 
                state = ItemStoreState.Opened;
            else
                state = ItemStoreState.Unlocked;

            return state;
        }

        protected override Sprite GetSprite(string id)
        {
            return ItemsData.GetMapSpriteById(id);
        }
    }
}
