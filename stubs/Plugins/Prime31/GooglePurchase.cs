// Stand-in for Prime31's GooglePurchase: a Google Play purchase read from its receipt dictionary.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class GooglePurchase
	{
		public enum GooglePurchaseState
		{
			Purchased,
			Canceled,
			Refunded
		}

		/// <summary>
		/// The plug-in's class also carries the purchase token, developer payload, signature and
		/// original JSON; this one doesn't.
		/// </summary>
		public string packageName;
		public string orderId;
		public string productId;
		public long purchaseTime;
		public GooglePurchaseState purchaseState;

		public GooglePurchase(Dictionary<string, object> dict)
		{
			object v;
			if (dict.TryGetValue("packageName", out v))
				packageName = v as string;
			if (dict.TryGetValue("orderId", out v))
				orderId = v as string;
			if (dict.TryGetValue("productId", out v))
				productId = v as string;
			if (dict.TryGetValue("purchaseTime", out v))
				purchaseTime = Convert.ToInt64(v);
			if (dict.TryGetValue("purchaseState", out v))
				purchaseState = (GooglePurchaseState)Convert.ToInt32(v);
		}

		public override string ToString()
		{
			return string.Format("<GooglePurchase> packageName: {0}, orderId: {1}, productId: {2}, purchaseTime: {3}, purchaseState: {4}", packageName, orderId, productId, purchaseTime, purchaseState);
		}
	}
}
