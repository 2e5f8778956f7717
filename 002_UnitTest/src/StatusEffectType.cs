/// <summary>
/// Status effects shown on a unit. None is "no effect"; Invalid is an effect the client
/// does not know.
/// </summary>
public enum StatusEffectType
{
	Invalid = -1,
	None = 0,
	AttackBuff,
	Confuse,
	Disarm,
	Freeze,
	Haste,
	Shield,
}
