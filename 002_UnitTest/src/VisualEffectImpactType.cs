/// <summary>
/// Impact effects a unit plays on its target.
/// </summary>
public enum VisualEffectImpactType
{
	AttackNormal = 0,
	AttackCritical,
	AttackEnraged,
	Battlecry,
	Deathrattle,
}
