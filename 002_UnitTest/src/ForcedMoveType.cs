/// <summary>
/// Moves a tutorial battle forces on the player. NONE is the server's
/// "PLAYER_ACTION_INVALID": no move is forced.
/// </summary>
public enum ForcedMoveType
{
	Invalid = -1,
	NONE = Invalid,
	CardPlay = 0,
	Emote,
	EndTurn,
	ManaCoin,
	Mulligan,
	UnitAttack,
	UnitMove,
}
