// Stand-in for Prime31's GoogleIABManager: the billing plug-in's events, raised by the GoogleIAB stand-in.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public static class GoogleIABManager
	{
		/// <summary>
		/// Nothing in this stub raises billingNotSupportedEvent or queryInventoryFailedEvent, so
		/// their listeners never run; the plug-in raises them when billing is unavailable or an
		/// inventory query fails.
		/// </summary>
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void ClearListeners()
		{
			billingSupportedEvent = null;
			billingNotSupportedEvent = null;
			queryInventorySucceededEvent = null;
			queryInventoryFailedEvent = null;
			purchaseCompleteAwaitingVerificationEvent = null;
			purchaseSucceededEvent = null;
			purchaseFailedEvent = null;
			consumePurchaseSucceededEvent = null;
			consumePurchaseFailedEvent = null;
		}

		internal static void RaiseBillingSupported()
		{
			if (billingSupportedEvent != null)
				billingSupportedEvent();
		}

		internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			if (queryInventorySucceededEvent != null)
				queryInventorySucceededEvent(purchases, skus);
		}

		internal static void RaisePurchaseSucceeded(string json, string signature, GooglePurchase purchase)
		{
			if (purchaseCompleteAwaitingVerificationEvent != null)
				purchaseCompleteAwaitingVerificationEvent(json, signature);
			if (purchaseSucceededEvent != null)
				purchaseSucceededEvent(purchase);
		}

		internal static void RaisePurchaseFailed(string error)
		{
			if (purchaseFailedEvent != null)
				purchaseFailedEvent(error);
		}

		internal static void RaiseConsume(GooglePurchase purchase, string error)
		{
			if (error == null && consumePurchaseSucceededEvent != null)
				consumePurchaseSucceededEvent(purchase);
			else if (error != null && consumePurchaseFailedEvent != null)
				consumePurchaseFailedEvent(error);
		}
	}
}
