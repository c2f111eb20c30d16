/*
 * Sets up Unity IAP with two consumable products and reports purchase results to callbacks that
 * callers register. Awake starts asynchronous initialization with this object as the listener.
 * OnInitialized stores the controller and Apple extensions and collects the purchasable products.
 * Callers must call SetActionCallbacks before SumbitPurchase. PurchaseInProgress then blocks
 * further purchases until ProcessPurchase or OnPurchaseFailed clears it. ProcessPurchase validates
 * the receipt, checks that it matches the product, logs analytics on success and calls the success
 * or failure callback.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using GarneRa.utility;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace TorvaTec
{
	public class InAppPurchasesManager : MonoBehaviour, IStoreListener
	{
		/// <summary>
		/// Awake registers both ids as consumables, so each can be bought repeatedly.
		/// </summary>
		public const string PRODUCT_ID1 = "net.zalrenia.neowars_consumable_0";
		public const string PRODUCT_ID2 = "net.zalrenia.neowars_consumable_1";

		public static InAppPurchasesManager Instance
		{
			[NotNull]
			get { return m_instance != null ? m_instance : (m_instance = GameObject.FindObjectOfType<InAppPurchasesManager>()); }
		}

		public List<Product> Products { get; private set; }
		/// <summary>
		/// Set when a purchase starts and cleared by ProcessPurchase or OnPurchaseFailed; while it
		/// is set, SumbitPurchase starts nothing.
		/// </summary>
		public bool PurchaseInProgress { get; private set; }

		private static InAppPurchasesManager m_instance;
		private IStoreController m_controller;
		private IAppleExtensions m_appleExtensions;

		private Action<Product> m_purchaseSuccessCallback;
		private Action<Product> m_purchaseFailureCallback;

		/// <summary>
		/// Must be called before SumbitPurchase, which throws otherwise; a later call replaces the
		/// earlier pair.
		/// </summary>
		public void SetActionCallbacks([NotNull] Action<Product> _successCallback, [NotNull] Action<Product> _failureCallback)
		{
			m_purchaseSuccessCallback = _successCallback;
			m_purchaseFailureCallback = _failureCallback;
		}

		public bool SumbitPurchase(Product _product)
		{
			if (m_purchaseFailureCallback == null || m_purchaseSuccessCallback == null)
			{
				throw new ApplicationException("call SetActionCallbacks before making a purchase");
			}

			if (PurchaseInProgress)
				return false;

			// Uses the controller stored by OnInitialized.
			m_controller.InitiatePurchase(_product);
			PurchaseInProgress = true;
			return false;
		}

		public void OnInitialized(IStoreController _controller, IExtensionProvider _extensions)
		{
			m_controller = _controller;
			m_appleExtensions = _extensions.GetExtension<IAppleExtensions>();
			m_appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

			Products = new List<Product>();
			if (Debug.isDebugBuild)
				Debug.Log("IAP initialiased");

			// Products holds only the items the store reports as available, so it may contain
			// fewer than the two registered ids.
			foreach (var _product in _controller.products.all)
			{
				if (_product.availableToPurchase)
					Products.Add(_product);
			}
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _event)
		{
			IPurchaseReceipt[] _result = null;
			bool _validationSuccessful = false;

			try
			{
				// The validator checks the receipt against store key data for the running bundle
				// identifier; an invalid receipt throws IAPSecurityException, which leaves
				// _validationSuccessful false.
				var _validator = new CrossPlatformValidator(
					GooglePlayTangle.Data(),
					AppleTangle.Data(),
					Application.bundleIdentifier);
				_result = _validator.Validate(_event.purchasedProduct.receipt);
				_validationSuccessful = true;
			}
			catch (IAPSecurityException)
			{
				Debug.Log("IAP Invalid receipt, not unlocking content");
			}

			// The success path runs only when the receipt validates and also contains an entry
			// matching this product and transaction.
			if (!_validationSuccessful || !VerifyReceipts(_event.purchasedProduct, _result))
			{
				Debug.Log("Purchase Failed: " + _event.purchasedProduct.definition.id);
				if (m_purchaseFailureCallback != null)
				{
					m_purchaseFailureCallback(_event.purchasedProduct);
				}
			}
			else
			{
				Debug.Log("Purchase OK: " + _event.purchasedProduct.definition.id);

				TrackPurchase(_event);

				if (m_purchaseSuccessCallback != null)
				{
					m_purchaseSuccessCallback(_event.purchasedProduct);
				}
			}

			PurchaseInProgress = false;
			// Complete is returned on both branches, so the store treats the transaction as
			// finished either way.
			return PurchaseProcessingResult.Complete;
		}

		public void TrackPurchase(PurchaseEventArgs _event)
		{
			var _product = _event.purchasedProduct;

			// Logs revenue as the localized price, tax as 20% of it and shipping as zero; a price
			// of 5.00 logs a tax of 1.00.
			GoogleAnalyticsV4.instance.LogTransaction(_product.transactionID, "IAPStore", (float)_product.metadata.localizedPrice,
				(float)_product.metadata.localizedPrice * 0.2f, 0.0, _product.metadata.isoCurrencyCode);

			GoogleAnalyticsV4.instance.LogItem(_product.transactionID, _product.metadata.localizedTitle, _product.definition.id,
				"Consumable", (float)_product.metadata.localizedPrice, 1, _product.metadata.isoCurrencyCode);
		}

		public void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason)
		{
			Debug.Log("Purchase failed: " + _product.definition.id);
			Debug.Log(_reason);

			PurchaseInProgress = false;

			if (m_purchaseFailureCallback != null)
				m_purchaseFailureCallback(_product);
		}

		private bool VerifyReceipts(Product _product, IPurchaseReceipt[] _result)
		{
			// A missing product, no validated receipts or an empty transaction id counts as
			// unverified.
			if (_product == null || _result == null || string.IsNullOrEmpty(_product.transactionID))
				return false;

			foreach (var _receipt in _result)
			{
				if (_receipt == null)
					continue;

				// A receipt may carry either the store-specific id or the generic id, so both are
				// accepted.
				var _productMatches = _receipt.productID == _product.definition.storeSpecificId ||
									  _receipt.productID == _product.definition.id;
				if (!_productMatches)
					continue;

				var _googleReceipt = _receipt as GooglePlayReceipt;
				// A Google Play receipt can also match through its purchase token instead of the
				// transaction id.
				if (_receipt.transactionID == _product.transactionID ||
					(_googleReceipt != null && _googleReceipt.purchaseToken == _product.transactionID))
					return true;
			}

			return false;
		}

		public void OnInitializeFailed(InitializationFailureReason _error)
		{
			Debug.Log("Billing failed to initialize!");
			// Only logs; after a failed initialization, Products stays unset.
			switch (_error)
			{
				case InitializationFailureReason.AppNotKnown:
					Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
					break;
				case InitializationFailureReason.PurchasingUnavailable:
					Debug.Log("Billing disabled!");
					break;
				case InitializationFailureReason.NoProductsAvailable:
					Debug.Log("No products available for purchase!");
					break;
			}
		}

		void Awake()
		{
			var _module = StandardPurchasingModule.Instance();
			// This setting only affects the fake store that Unity IAP uses when no real store is
			// present.
			_module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;
			var _builder = ConfigurationBuilder.Instance(_module);
			_builder.AddProduct(PRODUCT_ID1, ProductType.Consumable);
			_builder.AddProduct(PRODUCT_ID2, ProductType.Consumable);
			// Initialization is asynchronous and ends in OnInitialized or OnInitializeFailed.
			UnityPurchasing.Initialize(this, _builder);
		}

		private void RestoreTransactions()
		{
			m_appleExtensions.RestoreTransactions(OnTransactionsRestored);
		}

		private void OnTransactionsRestored(bool _success)
		{
		}

		private void OnDeferred(Product _product)
		{
		}
	}
}
