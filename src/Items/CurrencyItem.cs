/*
 * Store item for a currency pack whose state is always Locked. It reads its quality and icon from
 * the currency pack list, and reads the coin amount from the preview's bundle.
 */
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Data;
using UnityEngine;

namespace SyvaNix.WelraTro.Items
{
    public class CurrencyItem : BaseStoreItem
    {
        public ItemQuality Quality { get; private set; }
        public int CurrencyAmount { get; private set; }

        public override void Init(ItemPreview ip)
        {
            base.Init(ip);
            var itemInfo = ItemsData.currencyPacks.Find(c => c.currencyPackId == Id);
            // Packs missing from the catalogue default to Rare quality, and GetSprite returns null
            // for them.
            Quality = itemInfo != null ? itemInfo.quality : ItemQuality.Rare;

            if (!ip.IsBundle)
                return;
            
            if (ip.Bundle.BundledVirtualCurrencies == null)
                return;
            
            // Only the CO currency is counted. CurrencyAmount stays 0 for non-bundles, for bundles
            // without currencies and for bundles without coins.
            var isCoins = ip.Bundle.BundledVirtualCurrencies.ContainsKey(VirtualCurrencyEnum.CO.ToString());
            
            if (isCoins)
                CurrencyAmount = (int)ip.Bundle.BundledVirtualCurrencies[VirtualCurrencyEnum.CO.ToString()];
        }
        
        protected override ItemStoreState GetState(Mission mission)
        {
            return ItemStoreState.Locked;
        }

        protected override Sprite GetSprite(string id)
        {
            return ItemsData.currencyPacks.Find(c => c.currencyPackId == Id)?.currencyPackIcon;
        }
    }
}
