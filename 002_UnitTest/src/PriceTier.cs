/// <summary>
/// Store price tiers in ascending price order (ProductManager.USD_PRICE); StarterPack
/// steps through them by number.
/// </summary>
public enum PriceTier
{
	One = 0,
	Two,
	Five,
	Ten,
	Twenty,
	TwentyFive,
	Fifty,
	Hundred,
}
