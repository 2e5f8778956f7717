/*
 * Parses a damage ability: a range list, a target type and a nested "damage_amount" dictionary
 * that splits per-level damage into "all", "tower" and "troop" lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CardAbilityDamage : CardAbilityBase
{
	// Constants =============================================================

	private const string KEY_ALL = "all";
	private const string KEY_DAMAGE_AMOUNT = "damage_amount";
	private const string KEY_RANGE = "range";
	private const string KEY_TARGET_TYPE = "target_type";
	private const string KEY_TOWER = "tower";
	private const string KEY_TROOP = "troop";

	// Properties ============================================================

	public int[] DamageAmountAll { get; private set; }
	public int[] DamageAmountTower { get; private set; }
	public int[] DamageAmountTroop { get; private set; }
	public int[] Range { get; private set; }
	public TargetType TargetType { get; private set; }

	// Constructor & destructor ==============================================

	public CardAbilityDamage(IDictionary data) : base(data)
	{
		// Range and TargetType are read only when "damage_amount" exists; otherwise every property
		// keeps its default.
		if (true != DictHelper.contains_all_keys(data, KEY_DAMAGE_AMOUNT))
			return;

		// Read before the damage_amount type check, so Range and TargetType are set even when the
		// amounts below stay null.
		Range = ListHelper.to_array_int(data[KEY_RANGE] as IList);
		TargetType = CardManager.get_target_type(data[KEY_TARGET_TYPE] as string);
		IDictionary damage_amount = data[KEY_DAMAGE_AMOUNT] as IDictionary;
		if (damage_amount == null)
			return;

		// Each split is read on its own; a missing sub-key gives whatever to_array_int returns for
		// a null list.
		DamageAmountAll = ListHelper.to_array_int(damage_amount[KEY_ALL] as IList);
		DamageAmountTower = ListHelper.to_array_int(damage_amount[KEY_TOWER] as IList);
		DamageAmountTroop = ListHelper.to_array_int(damage_amount[KEY_TROOP] as IList);
	}
} // CardAbilityDamage
