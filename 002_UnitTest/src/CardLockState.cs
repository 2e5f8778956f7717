/// <summary>
/// A card's state in an arena, numbered as the server sends it.
/// </summary>
public enum CardLockState
{
	LOCKED = 1,
	LOCKED_AND_UNSEEN = 2,
	UNLOCKED_BUT_UNSEEN = 3,
	UNLOCKED = 4,
}
