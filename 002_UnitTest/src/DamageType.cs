/// <summary>
/// Kinds of damage in a battle event; BattleEventDamage maps the server names.
/// </summary>
public enum DamageType
{
	Invalid = -1,
	Basic = 0,
	Confuse,
	Counter,
	Splash,
	SplashDamage,
	Serial,
}
