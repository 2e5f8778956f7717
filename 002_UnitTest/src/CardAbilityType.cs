/// <summary>
/// Card abilities; CardAbilityBase maps the server names. OnAttack only names attack-phase
/// events for display.
/// </summary>
public enum CardAbilityType
{
	None = 0,
	Battlecry,
	CriticalStrike,
	Damage,
	Deathrattle,
	Emerge,
	Enrage,
	Flying,
	Freeze,
	Hoard,
	Inspire,
	ManaGain,
	ModifyProperty,
	SerialEffect,
	Siege,
	Spawn,
	Splash,
	Taunt,
	OnAttack,
}
