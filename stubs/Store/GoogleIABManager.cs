// Stand-in for the Prime31 Google In-App Billing plugin's event hub (Prime31.GoogleIABManager).
// Events are raised on the caller's SynchronizationContext (the engine's main thread) after the
// call returns, as the plugin delivers them from native code.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prime31
{
	public static class GoogleIABManager
	{
		public static Action billingSupportedEvent;
		public static Action<string> billingNotSupportedEvent;
		public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static Action<string> queryInventoryFailedEvent;
		public static Action<GooglePurchase> purchaseSucceededEvent;
		public static Action<string, int> purchaseFailedEvent;
		public static Action<GooglePurchase> consumePurchaseSucceededEvent;

		internal static void raise(Action action)
		{
			SynchronizationContext context = SynchronizationContext.Current;
			if (context != null)
			{
				context.Post(delegate { action(); }, null);
			}
			else
			{
				action();
			}
		}
	}
}
