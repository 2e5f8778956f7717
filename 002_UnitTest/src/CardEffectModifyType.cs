/// <summary>
/// Whether a modify-property effect buffs or debuffs.
/// </summary>
public enum CardEffectModifyType
{
	Buff = 0,
	Debuff,
}
