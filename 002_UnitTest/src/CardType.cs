/// <summary>
/// Card kinds: unit 1, spell 2, tower 3 (card data names them, parsed ignoring case).
/// </summary>
public enum CardType
{
	Invalid = 0,
	Unit = 1,
	Spell = 2,
	Tower = 3,
}
