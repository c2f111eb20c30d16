// Stands in for Unity IAP (UnityEngine.Purchasing): billing initialises with the configured products on the next frame and answers every purchase unpaid; only a test's own call reports a purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable
	}

	public enum FakeStoreUIMode
	{
		StandardUser
	}

	public enum PurchaseProcessingResult
	{
		Complete
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public string storeSpecificId { get; internal set; }
	}

	/// <summary>
	/// The store lists no prices: the price is 0 and its text empty.
	/// </summary>
	public class ProductMetadata
	{
		public string localizedPriceString { get; } = string.Empty;
		public string localizedTitle { get; } = string.Empty;
		public decimal localizedPrice { get; }
		public string isoCurrencyCode { get; } = string.Empty;
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; } = new ProductMetadata();
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
	}

	public class ProductCollection
	{
		public Product[] all { get; internal set; }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product _product);
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RegisterPurchaseDeferredListener(Action<Product> _callback);
		void RestoreTransactions(Action<bool> _callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController _controller, IExtensionProvider _extensions);
		void OnInitializeFailed(InitializationFailureReason _error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _event);
		void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason);
	}

	public class StandardPurchasingModule
	{
		public FakeStoreUIMode useFakeStoreUIMode { get; set; }

		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule _module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string _id, ProductType _type)
		{
			Products.Add(new ProductDefinition { id = _id, storeSpecificId = _id });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		private static Store m_store;

		static UnityPurchasing()
		{
			EngineLoop.ResetEvent += () => m_store = null;
		}

		public static void Initialize(IStoreListener _listener, ConfigurationBuilder _builder)
		{
			Store store = m_store = new Store(_listener, _builder.Products);
			DeferredReplies.Post(() => _listener.OnInitialized(store, store));
		}

		/// <summary>
		/// Test only: the store reports a paid purchase of the product with _receipt to the listener,
		/// and answers what the listener returns.
		/// </summary>
		public static PurchaseProcessingResult TestReportPurchase(string _productId, string _receipt)
		{
			Product product = m_store.products.all.First(_product => _product.definition.id == _productId);
			product.transactionID = Guid.NewGuid().ToString();
			product.receipt = _receipt;
			return m_store.Listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
		}

		private class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			public readonly IStoreListener Listener;

			public ProductCollection products { get; private set; }

			public Store(IStoreListener _listener, List<ProductDefinition> _definitions)
			{
				Listener = _listener;
				products = new ProductCollection { all = _definitions.Select(_definition => new Product { definition = _definition, availableToPurchase = true }).ToArray() };
			}

			/// <summary>
			/// Nobody pays: the purchase fails on the next frame.
			/// </summary>
			public void InitiatePurchase(Product _product)
			{
				DeferredReplies.Post(() => Listener.OnPurchaseFailed(_product, PurchaseFailureReason.PaymentDeclined));
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return this is T ? (T)(object)this : default(T);
			}

			/// <summary>
			/// Nothing is bought, so no purchase is ever deferred.
			/// </summary>
			public void RegisterPurchaseDeferredListener(Action<Product> _callback)
			{
			}

			/// <summary>
			/// Nothing was ever bought, so nothing is restored.
			/// </summary>
			public void RestoreTransactions(Action<bool> _callback)
			{
				DeferredReplies.Post(() => _callback(true));
			}
		}
	}
}
