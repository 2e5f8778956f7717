/// <summary>
/// What expanded a card to its detailed view in battle.
/// </summary>
public enum CardExpandSource
{
	Invalid = -1,
	CardPlay = 0,
	LongPressCard,
	LongPressUnit,
}
