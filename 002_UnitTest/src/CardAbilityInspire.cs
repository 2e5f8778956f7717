/*
 * Parses an inspire ability. The top-level "range" list is read directly. Attack damage values
 * come from effects[0].settings, so only the first entry of the effects list is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CardAbilityInspire : CardAbilityBase
{
	// Constants =============================================================

	private const string KEY_ATTACK_DAMAGE = "attack_damage";
	private const string KEY_ATTACK_DAMAGE_BONUS = "attack_damage_bonus";
	private const string KEY_EFFECTS = "effects";
	private const string KEY_RANGE = "range";
	private const string KEY_SETTINGS = "settings";

	// Properties ============================================================

	public int[] AttackDamage { get; private set; }
	public int[] AttackDamageBonus { get; private set; }
	public int[] Range { get; private set; }

	// Constructor & destructor ==============================================

	public CardAbilityInspire(IDictionary data) : base(data)
	{
		// Both "effects" and "range" must be present; if either is missing, all three arrays stay
		// null.
		if (true != DictHelper.contains_all_keys(data, KEY_EFFECTS, KEY_RANGE))
			return;

		// Set before the effects checks, so Range survives even when the settings path turns out
		// to be malformed.
		Range = ListHelper.to_array_int(data[KEY_RANGE] as IList);
		IList effects_list = data[KEY_EFFECTS] as IList;
		if (effects_list == null)
			return;

		// The list is indexed without a count check, so "effects" is expected to hold at least one
		// entry.
		IDictionary effects_dict = effects_list[0] as IDictionary;
		if (effects_dict == null)
			return;

		// If settings is absent or not a dictionary, Range is kept and both damage arrays stay
		// null.
		IDictionary settings_dict = effects_dict[KEY_SETTINGS] as IDictionary;
		if (settings_dict == null)
			return;

		AttackDamage = ListHelper.to_array_int(settings_dict[KEY_ATTACK_DAMAGE] as IList);
		AttackDamageBonus = ListHelper.to_array_int(settings_dict[KEY_ATTACK_DAMAGE_BONUS] as IList);
	}
} // CardAbilityInspire
