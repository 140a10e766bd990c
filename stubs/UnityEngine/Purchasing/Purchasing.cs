// Stand-in for the engine's in-app purchasing module (UnityEngine.Purchasing, Unity IAP).
// No store here: products carry no receipt and an unpaid purchase's payment is declined, unless a test has set one.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason
	{
		PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
		UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
	}
	public enum Result { True, False, Unsupported }

	public static class GooglePlay { public const string Name = "GooglePlay"; }
	public static class AppleAppStore { public const string Name = "AppleAppStore"; }
	public static class AmazonApps { public const string Name = "AmazonAppStore"; }
	public static class MacAppStore { public const string Name = "MacAppStore"; }

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (var store in stores) byStore[store] = id;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => byStore.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class ProductDefinition
	{
		public readonly string id;
		public readonly string storeSpecificId;
		public readonly ProductType type;

		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public string localizedTitle;
		public string localizedDescription;
		public string localizedPriceString;
	}

	public class Product
	{
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public string receipt { get; internal set; }
		public bool hasReceipt => !string.IsNullOrEmpty(receipt);

		/// <summary>
		/// The title is the product id and the description and price are empty; Unity fills them
		/// from the store.
		/// </summary>
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata { localizedTitle = definition.id, localizedDescription = "", localizedPriceString = "" };
		}
	}

	public class ProductCollection
	{
		public Product[] all { get; }

		internal ProductCollection(Product[] products) { all = products; }

		public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }

		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
		internal static readonly Dictionary<string, string> testPurchases = new Dictionary<string, string>();

		static StandardPurchasingModule() => EngineLoop.onReset += () => { lock (testPurchases) testPurchases.Clear(); };

		public static StandardPurchasingModule Instance() => instance;

		// For tests only: the next InitiatePurchase of this product succeeds with this receipt.
		public static void SetPurchaseForTest(string productId, string receipt)
		{
			lock (testPurchases) testPurchases[productId] = receipt;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

		/// <summary>
		/// storeIDs is ignored: the store-specific id is always the product id, where Unity picks
		/// the id listed for the current store.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.Add(new ProductDefinition(id, id, type));
			return this;
		}
	}

	public interface IStoreListener
	{
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		Dictionary<string, string> GetIntroductoryPriceDictionary();
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// OnInitialized is called at once, before this returns; Unity initializes asynchronously
		/// and can report failure instead.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new Store(listener, builder.products.Select(d => new Product(d)).ToArray());
			listener.OnInitialized(store, store);
		}

		private class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			private readonly IStoreListener listener;

			public ProductCollection products { get; }

			public Store(IStoreListener listener, Product[] all)
			{
				this.listener = listener;
				products = new ProductCollection(all);
			}

			/// <summary>
			/// The listener is called before this returns, where Unity reports the result later; a
			/// test receipt is used up by one purchase.
			/// </summary>
			public void InitiatePurchase(string productId)
			{
				var product = products.WithID(productId);
				string receipt = null;
				lock (StandardPurchasingModule.testPurchases)
					if (product != null && StandardPurchasingModule.testPurchases.Remove(productId, out receipt)) product.receipt = receipt;
				if (product == null) listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
				else if (receipt == null) listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				else listener.ProcessPurchase(new PurchaseEventArgs(product));
			}

			public void ConfirmPendingPurchase(Product product) { }

			public T GetExtension<T>() => this is T extension ? extension : default;

			public Dictionary<string, string> GetIntroductoryPriceDictionary() => new Dictionary<string, string>();
		}
	}

	public class SubscriptionManager
	{
		/// <summary>
		/// The product and JSON are ignored: isSubscribed is always False and the expiry date
		/// DateTime.MinValue, where Unity reads them from the receipt.
		/// </summary>
		public SubscriptionManager(Product product, string introPriceJson) { }

		public SubscriptionInfo getSubscriptionInfo() => new SubscriptionInfo();
	}

	public class SubscriptionInfo
	{
		public Result isSubscribed() => Result.False;
		public System.DateTime getExpireDate() => System.DateTime.MinValue;
	}

	public static class MiniJson
	{
		public static object JsonDecode(string json)
		{
			if (json == null) return null;
			try { return Plain(JToken.ReadFrom(new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })); }
			catch (JsonException) { return null; }
		}

		private static object Plain(JToken token) => token switch
		{
			JObject o => o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value)),
			JArray a => a.Select(Plain).ToList(),
			JValue v => v.Value,
			_ => null
		};
	}
}
