/// <summary>
/// The server's unit_type number: 2 is a troop, 3 a tower.
/// </summary>
public enum UnitType
{
	Tower = 3,
}
