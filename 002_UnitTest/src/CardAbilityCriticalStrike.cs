/*
 * Reads per-level critical strike values from the nested "settings" dictionary.
 */
using System.Collections;
using System.Collections.Generic;

public class CardAbilityCriticalStrike : CardAbilityBase
{
	// Constants =============================================================

	private const string KEY_DAMAGE_ADD = "damage_add";
	private const string KEY_DAMAGE_SCALE = "damage_scale";
	private const string KEY_SETTINGS = "settings";

	// Properties ============================================================

	public int[] DamageScale { get; private set; }
	public int[] DamageAdded { get; private set; }

	// Constructor & destructor ==============================================

	public CardAbilityCriticalStrike(IDictionary data) : base(data)
	{
		// Without a "settings" key both arrays stay null; CardAbilityReferenceCriticalStrike reads
		// them by level index.
		if (true != DictHelper.contains_all_keys(data, KEY_SETTINGS))
			return;

		// A "settings" value that is not a dictionary also leaves both arrays null.
		IDictionary settings_dict = data[KEY_SETTINGS] as IDictionary;
		if (settings_dict == null)
			return;

		// Each list holds one value per level: index 0 for level 1, index 1 for level 2.
		DamageAdded = ListHelper.to_array_int(settings_dict[KEY_DAMAGE_ADD] as IList);
		DamageScale = ListHelper.to_array_int(settings_dict[KEY_DAMAGE_SCALE] as IList);
	}
} // CardAbilityCriticalStrike
