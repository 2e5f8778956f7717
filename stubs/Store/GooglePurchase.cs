// Stand-in for the Prime31 Google In-App Billing plugin's purchase record (Prime31.GooglePurchase).
namespace Prime31
{
	public class GooglePurchase
	{
		public string orderId { get; set; }
		public string productId { get; set; }
		public string developerPayload { get; set; }
		public long purchaseTime { get; set; }
		public string purchaseToken { get; set; }
		public string signature { get; set; }
		public string originalJson { get; set; }
	}
}
