/// <summary>
/// Shared visual effects that VisualEffectsManager spawns by type.
/// </summary>
public enum VisualEffectType
{
	TapInterface = 0,
	TutorialBattleIntroLight,
	UnitDeath_Local,
	UnitDeath_Enemy,
	UnitSummon_Local,
	UnitSummon_Enemy,
	UnitTriggeredAbility,
}
