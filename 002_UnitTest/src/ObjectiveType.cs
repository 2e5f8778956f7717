/// <summary>
/// Quest objectives (EnumCache.OBJECTIVE_TYPE names them for the server).
/// </summary>
public enum ObjectiveType
{
	Invalid = -1,
	UnitKills = 0,
	TowerDamage,
	BattlesWon,
	UnitDamage,
	UnitSpawns,
	ManaSpent,
}
