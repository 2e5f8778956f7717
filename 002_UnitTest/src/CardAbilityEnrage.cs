/*
 * Reads the per-level attack damage bonus from the nested "settings" dictionary.
 */
using System.Collections;
using System.Collections.Generic;

public class CardAbilityEnrage : CardAbilityBase
{
	// Constants =============================================================

	private const string KEY_ATTACK_DAMAGE_BONUS = "attack_damage_bonus";
	private const string KEY_SETTINGS = "settings";

	// Properties ============================================================

	public int[] AttackDamageBonus { get; private set; }

	// Constructor & destructor ==============================================

	public CardAbilityEnrage(IDictionary data) : base(data)
	{
		// A missing "settings" key, or a value that is not a dictionary, leaves AttackDamageBonus
		// null.
		if (true != DictHelper.contains_all_keys(data, KEY_SETTINGS))
			return;

		IDictionary settings_dict = data[KEY_SETTINGS] as IDictionary;
		if (settings_dict == null)
			return;

		// One bonus per level, indexed by level minus one.
		AttackDamageBonus = ListHelper.to_array_int(settings_dict[KEY_ATTACK_DAMAGE_BONUS] as IList);
	}
} // CardAbilityEnrage
