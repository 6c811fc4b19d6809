// Stand-in for the Unity engine (UnityEngine.Purchasing): the purchase button and a store that answers unpaid. Not Unity's code.
using System;

namespace UnityEngine.Purchasing
{
	public class ProductMetadata
	{
		public string localizedTitle { get; internal set; }
	}

	/// <summary>A product of the store.</summary>
	public class Product
	{
		public Product(string localizedTitle)
		{
			metadata = new ProductMetadata { localizedTitle = localizedTitle };
		}

		public ProductMetadata metadata { get; }
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown,
	}

	/// <summary>The store. This one never takes payment; only a subclass (in tests) can.</summary>
	public class Store
	{
		public static Store Current { get; set; } = new Store();

		/// <summary>Charges for the product; true when paid.</summary>
		public virtual bool Charge(Product product)
		{
			return false;
		}
	}

	/// <summary>The buy button: asks Store.Current and reports the outcome.</summary>
	public class IAPButton : MonoBehaviour
	{
		public string productId;
		public Action<Product> onPurchaseComplete;
		public Action<Product, PurchaseFailureReason> onPurchaseFailed;

		public void Purchase()
		{
			var product = new Product(productId);
			if (Store.Current.Charge(product))
			{
				onPurchaseComplete?.Invoke(product);
			}
			else
			{
				onPurchaseFailed?.Invoke(product, PurchaseFailureReason.PaymentDeclined);
			}
		}
	}
}
