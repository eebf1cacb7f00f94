/*
 * Declares a purchase request that carries an item with success and error callbacks, and a
 * reactive store contract. Its input commands request a purchase or a purchase restore, and its
 * outputs expose the catalog list and two initialization flags.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace SyvaNix.WelraTro.Cloud
{
    public class PurchaseData
    {
        public ItemPreview ItemPreview;
        public Action OnSuccess;
        public Action OnError;
    }
    
    public class CStoreController : Common.Contract<CStoreController>
    {
        /// <summary>
        /// Read-only reactive list of catalog items; nothing assigns it here, so it stays null
        /// until another part of the program sets it.
        /// </summary>
        [OutputAttribute] public ReadOnlyReactiveProperty<List<ItemPreview>> CatalogItems;
        [InputAttribute] public readonly ReactiveCommand<PurchaseData> PurchaseItem = new ReactiveCommand<PurchaseData>();
        [InputAttribute] public readonly ReactiveCommand RestorePurchases = new ReactiveCommand();
        [OutputAttribute] public readonly BoolReactiveProperty CatalogIsInitialized = new BoolReactiveProperty();
        [OutputAttribute] public readonly BoolReactiveProperty UnityIAPIsInitialized = new BoolReactiveProperty();
    }
}
