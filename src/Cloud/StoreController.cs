/*
 * Bridges the PlayFab catalog and Unity IAP: the catalog is cached locally, reloaded from PlayFab
 * on every login, and its in-app items are then registered as IAP products whose store prices are
 * written back into the previews. Purchase requests arrive through the store contract;
 * virtual-currency items are bought directly on PlayFab, while real-money items go through Unity
 * IAP, where ProcessPurchase validates the Google Play receipt with PlayFab before confirming the
 * pending transaction. The IsProcessingPurchase flag, the processing and restored id lists and the
 * saved real-money request tie these asynchronous callbacks together. A payload change from the
 * PlayFab manager completes a real-money purchase by refreshing prices, running the saved success
 * callback and closing the loading popup.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using PlayFab;
using PlayFab.ClientModels;
using Newtonsoft.Json;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using SyvaNix.WelraTro.UI;
using com.adjust.sdk;
using I2.Loc;

namespace SyvaNix.WelraTro.Cloud
{
	public class StoreController : MonoBehaviour, IStoreListener
	{
		#region Properties

		/// <summary>
		/// Gets the value indicating whether payment is processing or nor right now.
		/// </summary>
		private bool IsProcessingPurchase { get; set; }

		/// <summary>
		/// Indicates whether store is initialized or not.
		/// </summary>
		private bool IsInitialized => _storeCore != null && _storeExtensionProvider != null;

		/// <summary>
		/// Gets serializer plugin.
		/// </summary>
		private ISerializerPlugin JsonSerializer
			=> PluginManager.GetPlugin<ISerializerPlugin>(PluginContract.PlayFab_Serializer);

		#endregion

		#region Fields

		/// <summary>
		/// Name of the CloudScript function that GrantUserItems runs to add items to the player's
		/// inventory.
		/// </summary>
		private const string GRANT_ITEMS_TO_USER = "grantUserItems";

		/// <summary>
		/// Catalog version requested on login and sent with every virtual-currency purchase.
		/// </summary>
		[SerializeField]
		private string _catalogVersion;

		/// <summary>
		/// When set, OnInitialized logs the title, type, description and price of every IAP
		/// product.
		/// </summary>
		[SerializeField]
		private bool _debugLogProducts;

		/// <summary>
		/// Filled from the saved copy in OnEnable and rebuilt in place by UpdateCatalog on each
		/// login; prices are written into its previews by UpdateStorePrices.
		/// </summary>
		private readonly ReactiveProperty<List<ItemPreview>> _catalog = new ReactiveProperty<List<ItemPreview>>();
		/// <summary>
		/// Holds the subscriptions made in OnEnable, so OnDisable can drop them all at once.
		/// </summary>
		private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();

		/// <summary>
		/// Set only in OnInitialized and reset to null in GetCatalogItems; IsInitialized needs both
		/// this and the extension provider.
		/// </summary>
		private IStoreController _storeCore;
		private IExtensionProvider _storeExtensionProvider;
		private CrossPlatformValidator _validator;

		/// <summary>
		/// Product ids currently inside ProcessPurchase; a second event for an id in this list is
		/// completed with no work.
		/// </summary>
		private List<string> _processingItems;
		/// <summary>
		/// Product ids whose receipt PlayFab reported as already used; ProcessPurchase skips them,
		/// and bundle tracking ignores them.
		/// </summary>
		private List<string> _restoredItems;

		/// <summary>
		/// Real-money request waiting for its transaction; its OnSuccess runs on the next payload
		/// change, and it is cleared then or in OnPurchaseFailed.
		/// </summary>
		private PurchaseData _purchaseDataForRealMoney;
		private CPlayFabManager _playFab;
		private CStoreController _contract;

		#endregion


		#region Unity API methods

		/// <summary>
		/// The lists are created once per object and are not cleared when the component is
		/// disabled.
		/// </summary>
		private void Awake()
		{
			_processingItems = new List<string>();
			_restoredItems = new List<string>();
		}

		/// <summary>
		/// The cached catalog is set before the await, but the subscriptions below are made only
		/// after the PlayFab manager has resolved.
		/// </summary>
		private async void OnEnable()
		{
			// Load catalog.
			_catalog.Value = (SaveSystem.LoadCatalog() ?? new List<ItemPreview>());

			// Initialize variables.
			_playFab = await App.Common.ResolveAsync<CPlayFabManager>();
			// Publishes the cached catalog at once, so items are visible before login; the
			// initialized flag is raised only when the cache is not empty.
			_contract = _playFab.Store;
			_contract.CatalogItems = new ReadOnlyReactiveProperty<List<ItemPreview>>(_catalog);
			if (_catalog.Value.Count > 0) {
				_contract.CatalogIsInitialized.Value = true;
			}

			// Subscribe on events.
			_contract.PurchaseItem.Subscribe(PurchaseItem).AddTo(_lifeTimeDisposables);
			// Each login rebuilds the catalog and then starts IAP initialization again.
			_contract.RestorePurchases.Subscribe(_ => RestorePurchases()).AddTo(_lifeTimeDisposables);
			_playFab.OnLogin.Subscribe(_ => {
				GetCatalogItems();
			}).AddTo(_lifeTimeDisposables);
			// Payload emissions drive OnPayloadChangedEventHandler, which finishes real-money
			// purchases.
			_playFab.Payload.Subscribe(_ => {
				OnPayloadChangedEventHandler();
			}).AddTo(_lifeTimeDisposables);
		}

		private void OnDisable()
		{
			// Clear disposes the subscriptions but keeps the container usable, so the next
			// OnEnable can add to it again.
			_lifeTimeDisposables.Clear();
		}

		private void OnPayloadChangedEventHandler()
		{
			// Ignored until IAP is initialized, because UpdateStorePrices reads the store
			// controller's products.
			if (!IsInitialized || _contract.CatalogItems == null) {
				return;
			}

			UpdateStorePrices();

			// Invoke action for real money.
			if (_purchaseDataForRealMoney != null) {
				// A payload refresh is taken as the completion signal for the pending real-money
				// request; nulling it afterwards makes the callback run only once.
				_purchaseDataForRealMoney.OnSuccess?.Invoke();
				_purchaseDataForRealMoney = null;
			}

			ClosePopup();
		}

		#endregion

		#region Catalog

		private void GetCatalogItems()
		{
			// Dropping the IAP handles makes IsInitialized false, so InitializeUnityPurchasing
			// registers products again from the fresh catalog.
			_storeCore = null;
			_storeExtensionProvider = null;
			_contract.CatalogIsInitialized.Value = false;
			_contract.UnityIAPIsInitialized.Value = false;

			var request = new GetCatalogItemsRequest {
				CatalogVersion = _catalogVersion
			};
			PlayFabClientAPI.GetCatalogItems(request,
				result => {
					// With a null catalog both initialized flags stay false and IAP is not
					// started.
					if (result.Catalog == null) {
						Debug.LogError($"CATALOG {_catalogVersion} is NULL! Please check name and catalog on PlayFab.");
						return;
					}

					UpdateCatalog(result.Catalog);
					// A new read-only wrapper is handed to the contract after each rebuild.
					_contract.CatalogItems = new ReadOnlyReactiveProperty<List<ItemPreview>>(_catalog);
					_contract.CatalogIsInitialized.Value = true;

					// IAP starts only after the catalog arrives, because the product list is built
					// from its in-app items.
					InitializeUnityPurchasing();
				},

				error => {
					// On error both initialized flags stay false until the next login.
					Debug.LogError(error.GenerateErrorReport());
				});
		}

		private void UpdateCatalog(List<CatalogItem> originalCatalog)
		{
			// The list is cleared and refilled in place, then persisted so the next OnEnable
			// starts from this catalog.
			_catalog.Value.Clear();

			foreach (var item in originalCatalog) {
				_catalog.Value.Add(new ItemPreview(item));
			}

			SaveSystem.SaveCatalog(_catalog.Value);
		}

		#endregion

		#region Purchases

		private void ClosePopup()
		{
			App.Common.Resolve<CUIManager>().ClosePopup.Execute();
		}

		private void PurchaseItem(PurchaseData purchaseData)
		{
			// Only ProcessPurchase sets this flag, so new requests are refused while a real-money
			// receipt is being validated.
			if (IsProcessingPurchase) {
				Debug.LogWarning("Processing purchase! Can't start new purchase.");
				return;
			}

			var uiManager = App.Common.Resolve<CUIManager>();
			// If not logged show popup and return.
			if (!_playFab.IsLogged) {
				// When the player is offline, an info popup is shown instead of the loading popup,
				// and nothing is bought.
				var popupData = new PopupData {
					okButtonAction = ClosePopup,
					informationMessage = LocalizationManager.GetTranslation("Лист1/STR_NO_INTERNET_CONNECTION")
				};
				uiManager.ShowInfoPopup.Execute(popupData);
				return;
			}

			// Show popup.
			uiManager.ShowPopup.Execute(PopupType.LoadingProcess);

			// Purchase selected item.
			if (!purchaseData.ItemPreview.IsInAppPurchase) {
				// Virtual-currency purchase: item, store, currency and price all come from the
				// preview, and PlayFab charges the player's balance.
				var request = new PurchaseItemRequest()
				{
					ItemId = purchaseData.ItemPreview.ItemId,
					StoreId = purchaseData.ItemPreview.StoreId,
					VirtualCurrency = purchaseData.ItemPreview.VirtualCurrencyName,
					Price = purchaseData.ItemPreview.VirtualCurrencyPrice,
					CatalogVersion = _catalogVersion
				};
				PlayFabClientAPI.PurchaseItem(request,
					result => {
						Debug.Log($"PlayFab. Successfully purchased item!");
						// Asks for a payload refresh, then calls the caller's success callback
						// directly, without waiting for the refresh.
						_playFab.UpdatePayload.Execute();
						purchaseData.OnSuccess?.Invoke();
						// Close loading popup.
						uiManager.ClosePopup.Execute();
					},
					error => {
						Debug.LogError(error.GenerateErrorReport());
						// The caller's error callback runs before the loading popup is closed.
						purchaseData.OnError?.Invoke();

						// Close loading popup.
						uiManager.ClosePopup.Execute();
					});
			}
			//  Purchase item as in app purchase.
			else {
				// In-app items need Unity IAP to be initialized; without a store controller the
				// request is dropped here.
				if (_storeCore == null) {
					Debug.LogWarning("STORE CORE IS NULL!");
					return;
				}

				// Looked up by catalog ItemId, the same id InitializeUnityPurchasing used to
				// register the product.
				var product = _storeCore.products.WithID(purchaseData.ItemPreview.ItemId);
				if (product != null && product.availableToPurchase) {
					Debug.Log("Purchasing product asynchronously: " + product.definition.id);
					// The result arrives later through ProcessPurchase or OnPurchaseFailed, and
					// the loading popup stays open until then.
					_storeCore.InitiatePurchase(product);
					// Save purchase data for real money to invoke OnSuccess action after purchase successfully performed.
					_purchaseDataForRealMoney = purchaseData;
				} else {
					Debug.LogError("Purchasing failed. ItemId: " + purchaseData.ItemPreview.ItemId);

					// Close loading popup.
					uiManager.ClosePopup.Execute();
				}
			}
		}

		/// <summary>
		/// Starts store initializing process.
		/// </summary>
		private void InitializeUnityPurchasing()
		{
			// Returns at once if the store is already initialized; only GetCatalogItems clears the
			// handles to allow a rebuild.
			if (IsInitialized) {
				return;
			}

			var storeBuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			// Only in-app items become IAP products, and the consumable flag of each preview picks
			// its ProductType.
			var iapItems = _catalog.Value.FindAll(i => i.IsInAppPurchase);
			foreach (var iap in iapItems) {
				storeBuilder.AddProduct(iap.ItemId, iap.IsConsumable ? ProductType.Consumable : ProductType.NonConsumable);
			}

			// Unity IAP answers through OnInitialized or OnInitializeFailed on this listener.
			UnityPurchasing.Initialize(this, storeBuilder);
		}

		#endregion

		#region IStoreListener implementation

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			_storeCore = controller;
			_storeExtensionProvider = extensions;

			// Prices are written before the flag is raised, so subscribers see filled prices.
			UpdateStorePrices();
			_contract.UnityIAPIsInitialized.Value = true;

			if (!_debugLogProducts) {
				return;
			}

			// Write debug log.
			foreach (var p in controller.products.all)
			{
				Debug.Log($"{p.metadata.localizedTitle}, {p.definition.type}, {p.metadata.localizedDescription}, {p.metadata.localizedPriceString}");
			}
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			// Logs the failure reason; no retry is made until the next login.
			_contract.UnityIAPIsInitialized.Value = false;

			Debug.LogError($"OnInitializeFailed InitializationFailureReason:{error}");
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			// Every early exit below runs this action, which resets the busy flag and closes the
			// popup.
			Action closePopupAction = () => {
				IsProcessingPurchase = false;
				ClosePopup();
			};

			// Product null:  Item purchase is failed.
			if (e?.purchasedProduct == null) {
				// Returning Complete tells Unity IAP the transaction is finished, so it is not
				// delivered again.
				closePopupAction.Invoke();

				Debug.Log("Null information! Skip this product.");
				return PurchaseProcessingResult.Complete;
			}

			var product = e.purchasedProduct;
			var productId = product.definition.id;

			// Check the receipt payload.
			var productReceiptData = GetReceiptData(product);
			// The Payload key of the Unity receipt JSON holds the store receipt; a missing or
			// empty payload cannot be validated.
			if (!productReceiptData.ContainsKey("Payload") || string.IsNullOrEmpty(productReceiptData["Payload"])) {
				closePopupAction.Invoke();

				Debug.Log("Product receipt is empty. Skip.");
				return PurchaseProcessingResult.Complete;
			}

			// Checking for already processing items.
			if (_processingItems.Contains(productId)) {
				// Duplicate delivery of an id that is still being validated.
				closePopupAction.Invoke();
				Debug.Log("Already processing item.");
				return PurchaseProcessingResult.Complete;
			}

			// Checking for restored items.
			if (_restoredItems.Contains(productId)) {
				closePopupAction.Invoke();
				Debug.Log("Item is restored.");
				return PurchaseProcessingResult.Complete;
			}

			// From here the purchase counts as busy until a handler clears the flag and removes
			// the id.
			IsProcessingPurchase = true;

			_processingItems.Add(productId);

			Debug.Log($"PRODUCT ID: {product.definition.id}, TYPE: {product.definition.type}");

			// Checking for purchased items and are consumables.
			if (IsPurchased(productId)) {
				// A non-consumable that the PlayFab inventory already holds is confirmed without
				// validation, so the store stops delivering it.
				Debug.Log("Product id contains in inventory, already purchased!");

				_processingItems.Remove(productId);
				IsProcessingPurchase = false;
				_storeCore.ConfirmPendingPurchase(product);
				ClosePopup();
				return PurchaseProcessingResult.Complete;
			}

			// Validate receipt.
			ValidateReceipt(
				product,
				onSuccess: item => OnPurchaseItemEventHandler(item),
				onError: OnPurchaseErrorEventHandler);

			// Pending keeps the transaction open; it is confirmed later by
			// OnPurchaseItemEventHandler(Product) after validation, or in the ReceiptAlreadyUsed
			// branch.
			return PurchaseProcessingResult.Pending;
		}

		public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
		{
			Debug.LogError(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
				i.definition.storeSpecificId, p));

			// Clears the saved request, so a later payload change will not run its success
			// callback.
			_purchaseDataForRealMoney = null;

			ClosePopup();

			IsProcessingPurchase = false;
		}

		#endregion

		private void RestorePurchases()
		{
			if (!IsInitialized) {
				Debug.LogWarning("Store not initialized!");
				return;
			}

			// Show loading popup.
			App.Common.Resolve<CUIManager>().ShowPopup.Execute(PopupType.LoadingProcess);
			// Uses the Google Play extension to restore transactions; the result goes to
			// OnRestorePurchasesEventHandler, which closes the popup.
			_storeExtensionProvider.GetExtension<IGooglePlayStoreExtensions>().RestoreTransactions(OnRestorePurchasesEventHandler);
		}

		/// <summary>
		/// Handles event of the purchase item.
		/// </summary>
		/// <param name="ip">Item preview.</param>
		/// <param name="purchasedItems">Purchase items.</param>
		/// <param name="onSuccess">Action on success.</param>
		private void OnPurchaseItemEventHandler(ItemPreview ip, IEnumerable<ItemInstance> purchasedItems = null, Action onSuccess = null)
		{
			// Remove from processing items list.
			_processingItems.Remove(ip.ItemId);

			// Clearing the flag lets PurchaseItem accept new requests again.
			IsProcessingPurchase = false;

			Debug.Log("Success! Purchased item: " + ip.ItemId);

			// Force update data and inventory.
			// Needed to let know CurrentPlayer that we have new purchased item and it can change.
			_playFab.UpdatePayload.Execute();
		}

		/// <summary>
		/// Handles event of the purchase item.
		/// </summary>
		/// <param name="product">Product.</param>
		/// <param name="items">Items.</param>
		private void OnPurchaseItemEventHandler(Product product, IEnumerable<ItemInstance> items = null)
		{
			// The preview is found by product id in the current catalog.
			var ip = GetItemPreview(product.definition.id);

			OnPurchaseItemEventHandler(ip, items);

			// Call Unity's ConfirmPendingPurchase function.
			_storeCore.ConfirmPendingPurchase(product);

			// Track only bundles.
			if (ip.IsBundle && !_restoredItems.Contains(product.definition.id)) {
				// Revenue is VirtualCurrencyPrice divided by 100 and reported as USD, so 499
				// becomes 4.99; DevToDev gets the store's localized price and currency instead.
				var adjustEvent = new AdjustEvent(GetComponent<AdjustController>().InAppTokenAndroid);
				adjustEvent.setRevenue(ip.VirtualCurrencyPrice / 100f, "USD");
				adjustEvent.setTransactionId(product.transactionID);
				Adjust.trackEvent(adjustEvent);
				DevToDev.Analytics.RealPayment(product.transactionID, (float)product.metadata.localizedPrice, product.definition.id,
					product.metadata.isoCurrencyCode);
			} else {
				// For non-bundles or restored ids, the id leaves _restoredItems, so a later
				// ProcessPurchase for it is no longer skipped.
				_restoredItems.Remove(product.definition.id);
			}
		}

		/// <summary>
		/// Handles the event of purchase error.
		/// </summary>
		/// <param name="error">Error.</param>
		/// <param name="product">Product.</param>
		private void OnPurchaseErrorEventHandler(PlayFabError error, Product product = null)
		{
			Debug.Log("Purchase error report: " + error.GenerateErrorReport());

			switch (error.Error) {
				case PlayFabErrorCode.InvalidReceipt:
					Debug.LogError("OnPurchaseItem error: Invalid receipt.");
					IsProcessingPurchase = false;
					ClosePopup();
					break;
				case PlayFabErrorCode.ReceiptCancelled:
					Debug.LogError("OnPurchaseItem error: Receipt cancelled.");
					IsProcessingPurchase = false;
					ClosePopup();
					break;
				// Already-used receipt: the id is recorded as restored and the transaction
				// confirmed, and the item is granted through CloudScript when the inventory lacks
				// it.
				case PlayFabErrorCode.ReceiptAlreadyUsed:
					Debug.Log("Receipt already used. Product id: " + product?.definition.id);
					if (product != null) {
						_restoredItems.Add(product.definition.id);
						IsProcessingPurchase = false;
						_storeCore.ConfirmPendingPurchase(product);
						if (!_playFab.UserInventory.Items.Exists(i => i.ItemId == product.definition.id)) {
							Debug.Log("Item not found in inventory! Start restore process.");
							// On success the Product handler runs; because the id is in
							// _restoredItems, it skips tracking and removes the id.
							GrantUserItem(product.definition.id, items => OnPurchaseItemEventHandler(product, items),
								grantError => OnPurchaseErrorEventHandler(grantError, product));
						}
					}
					break;
			}
		}

		/// <summary>
		/// Handles event of the restore purchases.
		/// </summary>
		/// <param name="success">Success.</param>
		private void OnRestorePurchasesEventHandler(bool success)
        {
			// Only logs the status and closes the loading popup.
			Debug.Log("RESTORE PURCHASES PROCESS TRIGGERED. STATUS: " + success);
			ClosePopup();
		}

		#region Receipt validation

		/// <summary>
		/// Validates the receipt.
		/// </summary>
		/// <param name="p">Product.</param>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onError">On error.</param>
		private void ValidateReceipt(Product p, Action<Product> onSuccess, Action<PlayFabError, Product> onError)
		{
			// Every receipt is validated by the Google Play path.
			ValidateGooglePlayReceipt(p, onSuccess, onError);
		}

		private void ValidateGooglePlayReceipt(Product p, Action<Product> onSuccess, Action<PlayFabError, Product> onError)
		{
			var receipt = GetReceipt(p);
			// An empty receipt returns without calling either callback.
			if (string.IsNullOrEmpty(receipt)) {
				Debug.LogWarning("Validate GooglePlay receipt. Is empty!");
				return;
			}

			// The Google Play payload is JSON whose "json" and "signature" entries PlayFab needs
			// for validation.
			var receiptDictionary = JsonSerializer.DeserializeObject<Dictionary<string, object>>(receipt);
			var receiptJson = (string)receiptDictionary["json"];
			var signature = (string)receiptDictionary["signature"];

			// The price is sent in minor units from GetPrice, together with the store's currency
			// code.
			PlayFabClientAPI.ValidateGooglePlayPurchase(new ValidateGooglePlayPurchaseRequest
			{
				CurrencyCode = p.metadata.isoCurrencyCode,
				PurchasePrice = (uint?)GetPrice(p),
				ReceiptJson = receiptJson,
				Signature = signature
			}, result => onSuccess?.Invoke(p), error => onError?.Invoke(error, p));
		}

		private void ValidateIOSReceipt(Product p, Action<Product> onSuccess, Action<PlayFabError, Product> onError)
		{
			// Sends the raw receipt payload, price and currency to PlayFab's iOS validation.
			PlayFabClientAPI.ValidateIOSReceipt(new ValidateIOSReceiptRequest
			{
				CurrencyCode = p.metadata.isoCurrencyCode,
				PurchasePrice = GetPrice(p),
				ReceiptData = GetReceipt(p)
			}, result => onSuccess?.Invoke(p), error => onError?.Invoke(error, p));
		}

		#endregion

		#region CloudScript

		private void GrantUserItem(string itemId, Action<IEnumerable<ItemInstance>> onSuccess, Action<PlayFabError> onError)
		{
			// An empty id gives no call and no callback.
			if (string.IsNullOrEmpty(itemId)) {
                return;
			}

			GrantUserItems(new List<string> { itemId }, onSuccess, onError);
		}

		private void GrantUserItems(IEnumerable<string> itemIds, Action<IEnumerable<ItemInstance>> onSuccess, Action<PlayFabError> onError)
		{
			// A null or empty list, or being offline, returns without calling either callback.
			if (itemIds == null || !itemIds.Any() || !_playFab.IsLogged) {
				return;
			} 

			// The ids are wrapped in an arguments container and serialized with Newtonsoft as the
			// CloudScript parameter.
			var itemIdsContainer = new ArgumentsContainer<IEnumerable<string>>(itemIds);
			var itemIdsContainerJson = JsonConvert.SerializeObject(itemIdsContainer);
			var request = new ExecuteCloudScriptRequest {
				FunctionName = GRANT_ITEMS_TO_USER,
				FunctionParameter = itemIdsContainerJson,
				GeneratePlayStreamEvent = true
			};
			PlayFabClientAPI.ExecuteCloudScript<IEnumerable<ItemInstance>>(request,
				result => {
					// FunctionResult is serialized and deserialized again with the serializer
					// plugin to turn it into a list of ItemInstance.
					var itemsSerialized = JsonSerializer.SerializeObject(result.FunctionResult);
					var purchasedItems = JsonSerializer.DeserializeObject<IEnumerable<ItemInstance>>(itemsSerialized);

					Debug.Log("Successfully granted items.");
					onSuccess?.Invoke(purchasedItems);
				}, error => {
					onError?.Invoke(error);
				});
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Gets the product.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		private Product GetProduct(string itemId)
		{
			// Returns null until Unity IAP is initialized.
			return !IsInitialized ? null : _storeCore.products.WithID(itemId);
		}

		/// <summary>
		/// Gets the receipt.
		/// </summary>
		/// <param name="p">Product.</param>
		private string GetReceipt(Product p)
		{
			var receiptData = GetReceiptData(p);
			if (receiptData == null) {
				return string.Empty;
			}

			// An empty string is returned when the receipt has no Payload entry.
			return receiptData.ContainsKey("Payload") ? receiptData["Payload"] : string.Empty;
		}

		private bool IsPurchased(string itemId)
		{
			var itemPreview = GetItemPreview(itemId);
			if (itemPreview == null) {
				return false;
			}

			var itemOwn = _playFab.UserInventory.Items.Find(i => i.ItemId == itemId);
			if (itemPreview.IsInAppPurchase) {
				// For in-app items only non-consumables count as owned, so consumables can always
				// be bought again.
				return !itemPreview.IsConsumable && itemOwn != null;
			} else {
				GetProduct(itemId);
				return false;
			}
		}

		private Dictionary<string, string> GetReceiptData(Product product)
		{
			// Parses the Unity receipt JSON into string pairs such as Payload.
			return JsonSerializer.DeserializeObject<Dictionary<string, string>>(product.receipt);
		}

		/// <summary>
		/// Gets the item preview.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		private ItemPreview GetItemPreview(string itemId)
		{
			// Returns null for an empty id or for an id that is not in the catalog.
			return string.IsNullOrEmpty(itemId) ? null : _catalog.Value.Find(ip => ip.ItemId == itemId);
		}

		/// <summary>
		/// Gets the price.
		/// </summary>
		/// <param name="p">Product.</param>
		private int GetPrice(Product p)
		{
			// The invariant price string has its dot removed, so a localized price of 4.99 becomes
			// "499" and then 499; a null product gives 0.
			return p == null
				? 0
				: int.Parse(p.metadata.localizedPrice.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(".", ""));
		}

		private void UpdateStorePrices()
		{
			foreach (var p in _storeCore.products.all) {
				var ip = GetItemPreview(p.definition.id);

				// Unavailable products show the fixed text "NOT AVAILABLE" in place of a price.
				ip.LocalizedPrice = p.availableToPurchase ? p.metadata.localizedPriceString : "NOT AVAILABLE";
			}
		}

		#endregion
	}
}
