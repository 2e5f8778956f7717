/// <summary>
/// Where a product is offered.
/// </summary>
public enum ProductSource
{
	Invalid = -1,
	IAP = 0,
	Interstitial,
	Shop,
	Pack,
}
