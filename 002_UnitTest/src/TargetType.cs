/// <summary>
/// Who a card or ability targets. Card data names it in TargetTypeServer spelling, with the
/// same numbers.
/// </summary>
public enum TargetType
{
	Performer = 0,
	Spawn,
	OpponentTower,
	OpponentTroop,
	OpponentAny,
	OpponentMultiTroops,
	OpponentMultiAny,
	OpponentRandomTroops,
	OpponentRandomAny,
	OpponentAllTroops,
	OpponentAllAny,
	SelfTower,
	SelfTroop,
	SelfAny,
	SelfMultiTroops,
	SelfMultiAny,
	SelfRandomTroops,
	SelfRandomAny,
	SelfAllTroops,
	SelfAllAny,
	AllTroops,
	AllTowers,
	AllAny,
}
