/// <summary>
/// The store's price tiers by USD price; USD_000 is the lowest tier a product can have.
/// </summary>
public static class IAPPriceTier
{
	public const PriceTier USD_000 = PriceTier.One;
}
