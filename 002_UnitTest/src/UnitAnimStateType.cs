/// <summary>
/// Animation states of a unit. Null is the empty state: an action whose animation is
/// Invalid plays none.
/// </summary>
public enum UnitAnimStateType
{
	Null = -1,
	Invalid = Null,
	Idle = 0,
	Move,
	Attack,
	Flinch,
	Summon,
	Battlecry,
	Deathrattle,
	Taunt,
}
