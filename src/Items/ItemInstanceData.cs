/*
 * Serializable record of an inventory item's id and class, built either from a PlayFab
 * ItemInstance or from raw values. The viewed and replace flags are auto-properties, so Unity's
 * serializer does not store them alongside the two public fields.
 */
using System;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Managers;
using PlayFab.ClientModels;
using DateTime = System.DateTime;

namespace SyvaNix.WelraTro.Items
{
    [Serializable]
    public class ItemInstanceData
    {
        public string ItemId;
        public string ItemClass;
        public bool WasViewedByPlayer { get; set; }
        public bool NeedToBeReplaced { get; set; }

        public ItemInstanceData(ItemInstance instance)
        {
            ItemId = instance.ItemId;
            ItemClass = instance.ItemClass;
        }

        public ItemInstanceData(string id, string itemClass)
        {
            ItemId = id;
            ItemClass = itemClass;
        }
    }
}
