// Stand-in for the Prime31 Google In-App Billing plugin (Prime31.GoogleIAB): a billing service that
// answers unpaid. Billing is supported and the inventory holds no purchases; every purchase fails
// unless a test has called TestPayNextPurchase. Events are raised through GoogleIABManager.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public static class GoogleIAB
	{
		private const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;

		private static bool s_pay_next_purchase = false;
		private static int s_order_count = 0;

		/// <summary>
		/// Test hook (not part of the plugin): the next purchase succeeds.
		/// </summary>
		public static void TestPayNextPurchase()
		{
			s_pay_next_purchase = true;
		}

		public static void init(string publicKey)
		{
			GoogleIABManager.raise(() => GoogleIABManager.billingSupportedEvent?.Invoke());
		}

		public static void queryInventory(string[] skus)
		{
			GoogleIABManager.raise(() => GoogleIABManager.queryInventorySucceededEvent?.Invoke(new List<GooglePurchase>(), new List<GoogleSkuInfo>()));
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (!s_pay_next_purchase)
			{
				GoogleIABManager.raise(() => GoogleIABManager.purchaseFailedEvent?.Invoke("User canceled", BILLING_RESPONSE_RESULT_USER_CANCELED));
				return;
			}
			s_pay_next_purchase = false;
			s_order_count++;
			GooglePurchase purchase = new GooglePurchase();
			purchase.orderId = "GPA.STANDIN-" + s_order_count.ToString("D4");
			purchase.productId = sku;
			purchase.developerPayload = developerPayload;
			purchase.purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			purchase.purchaseToken = Guid.NewGuid().ToString("N");
			purchase.signature = string.Empty;
			purchase.originalJson = "{\"orderId\":\"" + purchase.orderId + "\",\"productId\":\"" + sku + "\",\"purchaseToken\":\"" + purchase.purchaseToken + "\"}";
			GoogleIABManager.raise(() => GoogleIABManager.purchaseSucceededEvent?.Invoke(purchase));
		}

		public static void consumeProduct(string sku)
		{
			GooglePurchase purchase = new GooglePurchase();
			purchase.productId = sku;
			GoogleIABManager.raise(() => GoogleIABManager.consumePurchaseSucceededEvent?.Invoke(purchase));
		}
	}
}
