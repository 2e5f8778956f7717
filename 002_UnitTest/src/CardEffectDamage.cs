/*
 * Holds a damage effect's phase and target type, plus per-level range and damage arrays split into
 * all, tower and troop. The constructor parses all of them.
 */
using System.Collections;
using UnityEngine;

public class CardEffectDamage : CardEffectBase
{
	private const string KEY_ALL = "all";
	private const string KEY_DAMAGE_AMOUNT = "damage_amount";
	private const string KEY_PHASE = "phase";
	private const string KEY_RANGE = "range";
	private const string KEY_TARGET_TYPE = "target_type";
	private const string KEY_TOWER = "tower";
	private const string KEY_TROOP = "troop";

	public CardEffectDamage(IDictionary data) : base(data)
	{
		// Without damage_amount nothing is parsed, and every property keeps its default.
		if (DictHelper.contains_all_keys(data, (KEY_DAMAGE_AMOUNT)) == false) return;

		// phase, range and target_type are read whether or not they are present. How a missing
		// value converts is left to CardManager and ListHelper.
		Phase = CardManager.get_phase_type(data[KEY_PHASE] as string);
		Range = ListHelper.to_array_int(data[KEY_RANGE] as IList);
		TargetType = CardManager.get_target_type(data[KEY_TARGET_TYPE] as string);
		
		IDictionary damageAmount = data[KEY_DAMAGE_AMOUNT] as IDictionary;

		// A damage_amount value that is not a map leaves the three amount arrays null. Phase,
		// Range and TargetType are already set at this point.
		if (damageAmount == null) return;

		DamageAmountAll = ListHelper.to_array_int(damageAmount[KEY_ALL] as IList);
		DamageAmountTower = ListHelper.to_array_int(damageAmount[KEY_TOWER] as IList);
		DamageAmountTroop = ListHelper.to_array_int(damageAmount[KEY_TROOP] as IList);
	}

	public int[] DamageAmountAll { get; private set; }
	public int[] DamageAmountTower { get; private set; }
	public int[] DamageAmountTroop { get; private set; }
	public PhaseType Phase { get; private set; }
	public int[] Range { get; private set; }
	public TargetType TargetType { get; private set; }
}
