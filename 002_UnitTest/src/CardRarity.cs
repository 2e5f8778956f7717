/// <summary>
/// Card rarities, lowest first; card data names them (parsed ignoring case).
/// </summary>
public enum CardRarity
{
	Invalid = -1,
	Common = 0,
	Rare,
	Epic,
	Legendary,
}
