// Stand-in for the Prime31 Google In-App Billing plugin's product details (Prime31.GoogleSkuInfo).
namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId { get; set; }
		public string price { get; set; }
	}
}
