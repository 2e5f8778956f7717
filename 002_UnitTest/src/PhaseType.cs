/// <summary>
/// Battle phases in which card abilities and effects act; card data names them (parsed
/// ignoring case).
/// </summary>
public enum PhaseType
{
	CardPlay = 0,
	UnitSpawnDone,
	AttackStart,
	Attack,
	AttackDone,
	UnitDeathrattleDone,
}
