/// <summary>
/// TargetType as the server's card data spells it (target_type); parsed case sensitively
/// and cast to TargetType, so each value keeps the number of its TargetType.
/// </summary>
public enum TargetTypeServer
{
	performer = TargetType.Performer,
	spawn = TargetType.Spawn,
	opponentTower = TargetType.OpponentTower,
	opponentTroop = TargetType.OpponentTroop,
	opponentAny = TargetType.OpponentAny,
	opponentMultiTroops = TargetType.OpponentMultiTroops,
	opponentMultiAny = TargetType.OpponentMultiAny,
	opponentRandomTroops = TargetType.OpponentRandomTroops,
	opponentRandomAny = TargetType.OpponentRandomAny,
	opponentAllTroops = TargetType.OpponentAllTroops,
	opponentAllAny = TargetType.OpponentAllAny,
	selfTower = TargetType.SelfTower,
	selfTroop = TargetType.SelfTroop,
	selfAny = TargetType.SelfAny,
	selfMultiTroops = TargetType.SelfMultiTroops,
	selfMultiAny = TargetType.SelfMultiAny,
	selfRandomTroops = TargetType.SelfRandomTroops,
	selfRandomAny = TargetType.SelfRandomAny,
	selfAllTroops = TargetType.SelfAllTroops,
	selfAllAny = TargetType.SelfAllAny,
	allTroops = TargetType.AllTroops,
	allTowers = TargetType.AllTowers,
	allAny = TargetType.AllAny,
}
