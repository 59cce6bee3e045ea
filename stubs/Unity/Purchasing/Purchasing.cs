// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that knows the products the scripts define and answers every purchase unpaid (PaymentDeclined) unless a test's own call to StandInStore.PayNextPurchaseForTest() says otherwise.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public interface IPurchasingModule { }
	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
	public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public static class GooglePlay { public const string Name = "GooglePlay"; }
	public static class AppleAppStore { public const string Name = "AppleAppStore"; }

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> byStore = new Dictionary<string, string>();
		public void Add(string id, params string[] stores) { foreach (string s in stores) byStore[s] = id; }
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		/// <summary>
		/// The modules are ignored.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		/// <summary>
		/// storeIDs is ignored, so the product is known by the same id on every store, unlike Unity
		/// IAP, which maps it to each store's own id.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs = null)
		{
			products.RemoveAll(p => p.id == id);
			products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductType type { get; private set; }
		internal ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
	}

	public class ProductCollection
	{
		internal readonly List<Product> all = new List<Product>();
		public Product WithID(string id) { return all.Find(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
		internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
	}

	public abstract class UnityPurchasing
	{
		/// <summary>
		/// The listener is answered before Initialize returns, whereas Unity IAP answers later,
		/// once the store has replied.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new StandInStore(listener);
			foreach (var d in builder.products)
				store.products.all.Add(new Product { definition = d, metadata = new ProductMetadata { localizedPriceString = StandInStore.PriceOf(d.id) }, availableToPurchase = true });
			if (store.products.all.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
			else listener.OnInitialized(store, store);
		}
	}

	// The stand-in store itself. Only a test's own call to PayNextPurchaseForTest makes the next purchase pay.
	public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		static bool payNext;
		static int transactions;
		static readonly Dictionary<string, string> prices = new Dictionary<string, string>();
		readonly IStoreListener listener;
		readonly List<Product> pending = new List<Product>();

		public static void PayNextPurchaseForTest() { payNext = true; }
		// The store's own price list; products without a price show the test store's "$0.01".
		public static void SetPrice(string productId, string localizedPriceString) { prices[productId] = localizedPriceString; }
		internal static string PriceOf(string id) { string p; return prices.TryGetValue(id, out p) ? p : "$0.01"; }

		internal StandInStore(IStoreListener listener) { this.listener = listener; products = new ProductCollection(); }

		public ProductCollection products { get; private set; }

		/// <summary>
		/// No purchase dialog is shown, and OnPurchaseFailed or ProcessPurchase is called before
		/// this returns, while Unity IAP reports the outcome later.
		/// </summary>
		public void InitiatePurchase(Product product)
		{
			if (product == null || !products.all.Contains(product)) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable); return; }
			if (pending.Contains(product)) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending); return; }
			bool pay = payNext;
			payNext = false;
			if (!pay) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
			product.transactionID = "standin-" + (++transactions);
			string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, object> { { "productId", product.definition.id }, { "transactionId", product.transactionID } });
			product.receipt = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, object> { { "Store", "StandInStore" }, { "TransactionID", product.transactionID }, { "Payload", payload } });
			if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending) pending.Add(product);
		}

		/// <summary>
		/// Only clears the pending mark, because there is no store transaction here to finish.
		/// </summary>
		public void ConfirmPendingPurchase(Product product) { pending.Remove(product); }

		public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }

		// Nothing was bought earlier in this store, so there is nothing to restore.
		public void RestoreTransactions(Action<bool> callback) { if (callback != null) callback(true); }
	}
}
