// Stand-in for Prime31's GoogleIAB: billing that never takes money; a purchase is paid only when a test calls TestMarkPaid.
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Prime31
{
	public static class GoogleIAB
	{
		public const string TestPackageName = "com.dravador.lostgirl";
		public const string TestSignature = "stand-in-test-signature";
		static readonly List<string> paidForTest = new List<string>();
		static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
		static int orders;

		// Test hook: the next purchaseProduct(productId) succeeds as paid.
		public static void TestMarkPaid(string productId)
		{
			paidForTest.Add(productId);
		}

		// Test hook: forgets marked and owned purchases and the listeners of earlier games.
		public static void TestReset()
		{
			paidForTest.Clear();
			owned.Clear();
			GoogleIABManager.ClearListeners();
		}

		public static void init(string publicKey)
		{
			// Billing is reported supported at once, whatever the key; Prime31 answers supported
			// or not after binding the billing service.
			GoogleIABManager.RaiseBillingSupported();
		}

		public static void enableLogging(bool shouldEnable)
		{
		}

		public static void setAutoVerifySignatures(bool shouldVerify)
		{
		}

		public static void queryInventory(string[] skus)
		{
			// Skus are ignored and no sku details come back; Prime31 returns details of the skus
			// asked for.
			GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(owned), new List<GoogleSkuInfo>());
		}

		public static void purchaseProduct(string sku)
		{
			if (!paidForTest.Remove(sku))
			{
				Debug.Log("GoogleIAB.purchaseProduct " + sku + ": not paid (stand-in)");
				GoogleIABManager.RaisePurchaseFailed("Purchase of " + sku + " was not paid");
				return;
			}
			orders++;
			Dictionary<string, object> receipt = new Dictionary<string, object>();
			receipt["orderId"] = "TEST." + orders;
			receipt["packageName"] = TestPackageName;
			receipt["productId"] = sku;
			receipt["purchaseTime"] = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
			receipt["purchaseState"] = 0;
			receipt["purchaseToken"] = "test-token-" + orders;
			GooglePurchase purchase = new GooglePurchase(receipt);
			owned.Add(purchase);
			GoogleIABManager.RaisePurchaseSucceeded(JsonMapper.ToJson(receipt), TestSignature, purchase);
		}

		public static void consumeProduct(string sku)
		{
			GooglePurchase purchase = owned.Find(p => p.productId == sku);
			if (purchase == null)
			{
				GoogleIABManager.RaiseConsume(null, "Item " + sku + " is not owned");
				return;
			}
			owned.Remove(purchase);
			GoogleIABManager.RaiseConsume(purchase, null);
		}
	}
}
