/*
 * Parses a splash ability from a data dictionary into per-level range and damage arrays, a damage
 * factor and a row-only flag. Parsing happens only when both the phase and range keys are present.
 * Otherwise every property keeps its default: null arrays, factor 0 and false.
 */
using System;
using System.Collections;

public class CardAbilitySplash : CardAbilityBase
{
	const string KEY_ALL = "all";
	const string KEY_DAMAGE_AMOUNT = "damage_amount";
	const string KEY_DAMAGE_FACTOR = "damage_factor";
	const string KEY_PHASE = "phase";
	const string KEY_RANGE = "range";
	const string KEY_TARGET_ROW_ONLY = "target_row_only";
	const string KEY_TOWER = "tower";
	const string KEY_TROOP = "troop";
	
	
	public int[] DamageAmountAll { get; private set; }
	public int[] DamageAmountTower { get; private set; }
	public int[] DamageAmountTroop { get; private set; }
	
	public float DamageFactor { get; private set; }

	public int[] Range { get; private set; }
	
	public bool TargetRowOnly { get; private set; }

	
	public CardAbilitySplash(IDictionary data) : base(data)
	{
		if (!data.contains_all_keys(KEY_PHASE, KEY_RANGE))
		{
			return;
		}
		
		float damage_factor;
		
		// When try_get_float fails, the factor falls back to 1.0.
		if (!data.try_get_float(KEY_DAMAGE_FACTOR, out damage_factor))
		{
			damage_factor = 1.0f;
		}
		
		DamageFactor = damage_factor;
		
		Range = ListHelper.to_array_int(data[KEY_RANGE] as IList);
		
		TargetRowOnly = Convert.ToBoolean(data[KEY_TARGET_ROW_ONLY]);
		
		// Damage arrays are filled only when damage_amount is a dictionary. Otherwise all three
		// stay null, which CardAbilityReferenceSplash reports as -1.
		var dictionary = data[KEY_DAMAGE_AMOUNT] as IDictionary;
		
		if (dictionary != null)
		{
			DamageAmountAll   = ListHelper.to_array_int(dictionary[KEY_ALL]   as IList);
			DamageAmountTower = ListHelper.to_array_int(dictionary[KEY_TOWER] as IList);
			DamageAmountTroop = ListHelper.to_array_int(dictionary[KEY_TROOP] as IList);
		}
	}
}
