/*
 * Wraps a PlayFab catalog item with store-facing views. It copies the catalog fields and takes the
 * price currency as the last key of the virtual-currency price map. The price for that currency
 * code is looked up first in the real-currency map and then in the virtual-currency map.
 * SetStorePrices replaces the real-currency map with a store's prices, so store prices take
 * precedence over catalog prices. The bundle helpers recognize only the CO currency.
 */
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;

namespace SyvaNix.WelraTro.Cloud
{
    public class ItemPreview : CatalogItem
    {
        /// <summary>
        /// Gives NONE when there are no prices; Enum.Parse throws for a name the enum does not
        /// contain.
        /// </summary>
        private VirtualCurrencyEnum VirtualCurrency =>
            string.IsNullOrEmpty(VirtualCurrencyName) ?
                VirtualCurrencyEnum.NONE :
                (VirtualCurrencyEnum) System.Enum.Parse(typeof(VirtualCurrencyEnum), VirtualCurrencyName);
        
        public string StoreId { get; set; }
        public int VirtualCurrencyPrice => GetVirtualCurrencyPrice();
        /// <summary>
        /// With several currencies, which key comes last depends on the dictionary's enumeration
        /// order.
        /// </summary>
        public string VirtualCurrencyName =>
            VirtualCurrencyPrices.Any()
                ? VirtualCurrencyPrices.Last().Key
                : string.Empty;

        public bool IsConsumable => Tags.Contains("consumable");
        public bool IsContainer => Container != null;
        public bool IsBundle => Bundle != null;

        public Dictionary<string, string> Data { get; set; }

        public bool IsInAppPurchase => VirtualCurrencyPrices.ContainsKey(VirtualCurrencyEnum.RM.ToString());

        public string LocalizedPrice { get; set; }

        public ItemPreview()
        {

        }

        public ItemPreview(CatalogItem ci)
        {
            Init(ci);
        }

        public void Init(CatalogItem ci)
        {
            ItemId = ci.ItemId;
            ItemClass = ci.ItemClass;
            CatalogVersion = ci.CatalogVersion;
            DisplayName = ci.DisplayName;
            Description = ci.Description;
            // Missing price maps become empty dictionaries, so VirtualCurrencyName and the price
            // lookups can enumerate them.
            VirtualCurrencyPrices = ci.VirtualCurrencyPrices ?? new Dictionary<string, uint>();
            RealCurrencyPrices = ci.RealCurrencyPrices ?? new Dictionary<string, uint>();
            Tags = ci.Tags;
            CustomData = ci.CustomData;
            Consumable = ci.Consumable;
            Container = ci.Container;
            Bundle = ci.Bundle;
            CanBecomeCharacter = ci.CanBecomeCharacter;
            IsStackable = ci.IsStackable;
            IsTradable = ci.IsTradable;
            ItemImageUrl = ci.ItemImageUrl;
        }

        public string GetBundleVirtualCurrencyName()
        {
            // Only CO is recognized; a bundle granting other currencies yields an empty name.
            if (IsBundle && Bundle.BundledVirtualCurrencies != null && Bundle.BundledVirtualCurrencies.Any())
            {
                if (Bundle.BundledVirtualCurrencies.ContainsKey(VirtualCurrencyEnum.CO.ToString()))
                {
                    return VirtualCurrencyEnum.CO.ToString();
                }
            }
            return string.Empty;
        }

        public int GetBundleVirtualCurrencyAmount()
        {
            // Reports only the CO amount; if CO is absent, TryGetValue leaves amount at 0.
            if (IsBundle && Bundle.BundledVirtualCurrencies != null && Bundle.BundledVirtualCurrencies.Any())
            {
                uint amount = 0;
                Bundle.BundledVirtualCurrencies.TryGetValue(VirtualCurrencyEnum.CO.ToString(), out amount);

                return (int)amount;
            }
            return 0;
        }

        public string PriceText()
        {
            // A zero or unfound price gives an empty string instead of "0".
            return VirtualCurrencyPrice > 0
                ? VirtualCurrencyPrice.ToString()
                : string.Empty;
        }

        public int GetVirtualCurrencyPrice()
        {
            uint price = 0;

            // Uses the currency code taken from the virtual-currency map. For example, after
            // SetStorePrices with 80 CO over a catalog price of 100 CO, this returns 80.
            if (RealCurrencyPrices != null && RealCurrencyPrices.TryGetValue(VirtualCurrencyName, out price)) return (int)price; //Returns price in real currency
            if (VirtualCurrencyPrices != null && VirtualCurrencyPrices.TryGetValue(VirtualCurrencyName, out price)) return (int)price; //Returns price in virtual currency

            return 0;
        }

        public override string ToString()
        {
            return "StoreID: " + StoreId + "; " + 
                   "ID: " + ItemId + "; " + 
                   "DisplayName: " + DisplayName + "; " +
                   "Description: " + Description + "; " +
                   "Price: " + VirtualCurrencyPrice;
        }

        /// <summary>
        /// RealCurrencyPrices may become null here; GetVirtualCurrencyPrice checks for null before
        /// using it.
        /// </summary>
        public void SetStorePrices(StoreItem si)
        {
            RealCurrencyPrices = si.VirtualCurrencyPrices;
        }
    }
}
