/// <summary>
/// Why a battle action (attack, move, card play, emote) was refused. The second spellings
/// are the names the in-game unit tests use for the same results.
/// </summary>
public enum PlayerActionError
{
	None = 0,
	Invalid,
	AttackFoiledByTaunt,
	EmoteLimitReached,
	InsufficientMana,
	InvalidTarget,
	InvalidTile,
	InvalidTowerPlayLocation,
	InvalidUnitPlayLocation,
	NoActionsRemaining,
	NoValidTarget,
	NotPlayerTurn,
	OutOfRange,
	TowerAlreadyUsed,

	NONE = None,
	InvalidCardPlayed = Invalid,	// a card not in the hand
	InvalidEmote = Invalid,			// no emote given
	NotEnoughAttacksLeft = InvalidTarget,
	NotEnoughMana = InsufficientMana,
	NotEnoughMovesLeft = InvalidTile,
	TooManyEmotes = EmoteLimitReached,
}
