/*
 * Parses a serial-effect ability from a data dictionary into per-level target counts and three
 * damage arrays (all, tower, troop). Without both the damage_amount and target_count keys, every
 * array stays null. If damage_amount is not a dictionary, only TargetCount is filled.
 */
using System.Collections;

public class CardAbilitySerialEffect : CardAbilityBase
{
	const string KEY_ALL = "all";
	const string KEY_DAMAGE_AMOUNT = "damage_amount";
	const string KEY_PHASE = "phase";
	const string KEY_TARGET_COUNT = "target_count";
	const string KEY_TOWER = "tower";
	const string KEY_TROOP = "troop";
	
	
	public int[] DamageAmountAll { get; private set; }
	public int[] DamageAmountTower { get; private set; }
	public int[] DamageAmountTroop { get; private set; }
	
	public int[] TargetCount { get; private set; }

	
	public CardAbilitySerialEffect(IDictionary data) : base(data)
	{
		if (!data.contains_all_keys(KEY_DAMAGE_AMOUNT, KEY_TARGET_COUNT))
		{
			return;
		}
		
		TargetCount = ListHelper.to_array_int(data[KEY_TARGET_COUNT] as IList);
		
		var dictionary = data[KEY_DAMAGE_AMOUNT] as IDictionary;
		
		if (dictionary == null)
		{
			return;
		}
		
		// Damage lists go through to_serial_damage_array rather than the plain integer conversion
		// used for TargetCount.
		DamageAmountAll   = ListHelper.to_serial_damage_array(dictionary[KEY_ALL]   as IList);
		DamageAmountTower = ListHelper.to_serial_damage_array(dictionary[KEY_TOWER] as IList);
		DamageAmountTroop = ListHelper.to_serial_damage_array(dictionary[KEY_TROOP] as IList);
	}
}
