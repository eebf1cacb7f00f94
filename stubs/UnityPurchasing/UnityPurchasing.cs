// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing service that initialises with the products asked for and
// answers every purchase unpaid (failed) on a later frame, unless a test's own call to UnityPurchasingStandIn.PayNextPurchase
// made the next one paid; a paid one carries a Google Play style receipt and goes to ProcessPurchase.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    /// <summary>The test-facing side of the billing stand-in. Cleared on Engine.Reset.</summary>
    public static class UnityPurchasingStandIn
    {
        internal static bool PayNext;
        internal static int Transactions;
        /// <summary>Ids of purchases the game confirmed, in order.</summary>
        public static readonly List<string> Confirmed = new List<string>();

        static UnityPurchasingStandIn() { Engine.Resetting += () => { PayNext = false; Transactions = 0; Confirmed.Clear(); }; }

        /// <summary>Only tests call this: the next purchase is paid instead of declined.</summary>
        public static void PayNextPurchase() => PayNext = true;
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public enum ProductType { Consumable, NonConsumable }
    public enum InitializationFailureReason { NoProductsAvailable }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum PurchaseProcessingResult { Complete, Pending }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string title, decimal price)
        {
            localizedTitle = title;
            localizedPrice = price;
            localizedPriceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture);
        }
        public string localizedTitle { get; }
        public string localizedDescription => "";
        public decimal localizedPrice { get; }
        public string localizedPriceString { get; }
        public string isoCurrencyCode => "USD";
    }

    public class Product
    {
        /// <summary>
        /// The title is the product id, the description is empty and the currency is always USD,
        /// while the real store fills these from its own listing and locale.
        /// </summary>
        internal Product(ProductDefinition definition, decimal price) { this.definition = definition; metadata = new ProductMetadata(definition.id, price); }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product[] all { get; }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension { }
    public interface IGooglePlayStoreExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.products.Select(d => new Product(d, 0.99m)).ToArray(); // every product costs 0.99 USD
            LaterFrame.Run(() =>
            {
                if (products.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else { var store = new Store(listener, products); listener.OnInitialized(store, store); }
            });
        }

        sealed class Store : IStoreController, IExtensionProvider, IGooglePlayStoreExtensions
        {
            public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;

            /// <summary>Every purchase the stand-in was paid for is already delivered, so a restore finds nothing new.</summary>
            public void RestoreTransactions(Action<bool> callback) => LaterFrame.Run(() => callback(true));

            readonly IStoreListener _listener;
            public Store(IStoreListener listener, Product[] products) { _listener = listener; this.products = new ProductCollection(products); }
            public ProductCollection products { get; }

            /// <summary>
            /// There is no check for a purchase already in progress, while Unity IAP fails a second
            /// one with ExistingPurchasePending.
            /// </summary>
            public void InitiatePurchase(Product product)
            {
                var paid = UnityPurchasingStandIn.PayNext;
                UnityPurchasingStandIn.PayNext = false;
                Debug.Log($"[IAP stand-in] purchase {product.definition.id}: {(paid ? "paid" : "declined")}");
                if (!paid) { LaterFrame.Run(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined)); return; }
                var id = product.definition.id;
                product.transactionID = "GPA.STANDIN-" + (++UnityPurchasingStandIn.Transactions).ToString("D4");
                var json = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    ["orderId"] = product.transactionID, ["productId"] = id, ["purchaseState"] = 0,
                    ["purchaseToken"] = "token." + product.transactionID,
                });
                // A SHA-256 digest of the JSON stands in the place where Google Play puts an RSA
                // signature made with the developer's key.
                var signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(json)));
                var payload = JsonConvert.SerializeObject(new Dictionary<string, string> { ["json"] = json, ["signature"] = signature });
                product.receipt = JsonConvert.SerializeObject(new Dictionary<string, string>
                    { ["Store"] = "GooglePlay", ["TransactionID"] = product.transactionID, ["Payload"] = payload });
                // The returned Complete or Pending is ignored, and only ConfirmPendingPurchase
                // records an id; in Unity IAP, Complete finishes the transaction by itself and
                // Pending waits for that confirmation.
                LaterFrame.Run(() => _listener.ProcessPurchase(new PurchaseEventArgs(product)));
            }

            public void ConfirmPendingPurchase(Product product) => UnityPurchasingStandIn.Confirmed.Add(product.definition.id);
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    /// <summary>
    /// Empty here: the real CrossPlatformValidator takes the store's public keys and checks
    /// receipts through Validate, which this class does not have.
    /// </summary>
    public class CrossPlatformValidator { }
}
