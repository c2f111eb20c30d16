// Stands in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): the tangles hold no key, so no receipt is ever accepted.
using System;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string _message) : base(_message)
		{
		}
	}

	public interface IPurchaseReceipt
	{
		string productID { get; }
		string transactionID { get; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public string productID { get; }
		public string transactionID { get; }
		public string purchaseToken { get; }
	}

	public static class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	public static class AppleTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] _googlePublicKey, byte[] _appleRootCert, string _appBundleId)
		{
		}

		/// <summary>
		/// With no key to check a signature against, every receipt is refused.
		/// </summary>
		public IPurchaseReceipt[] Validate(string _receipt)
		{
			throw new IAPSecurityException("no key to validate the receipt with");
		}
	}
}
