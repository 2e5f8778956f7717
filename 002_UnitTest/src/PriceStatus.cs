/// <summary>
/// Whether the player can afford a price.
/// </summary>
public enum PriceStatus
{
	Invalid = -1,
	Affordable = 0,
	NotAffordable,
}
