/*
 * Parses a property-modifying ability. Duration comes from the top level, while attack damage and
 * move count come from the nested "properties" dictionary. Each is a per-level list.
 */
using System.Collections;
using System.Collections.Generic;

public class CardAbilityModifyProperty : CardAbilityBase
{
	// Constants =============================================================

	private const string KEY_ATTACK_DAMAGE = "attack_damage";
	private const string KEY_DURATION = "duration";
	private const string KEY_MOVE_COUNT = "move_count";
	private const string KEY_PROPERTIES = "properties";

	// Properties ============================================================

	public int[] AttackDamage { get; private set; }
	public int[] Duration { get; private set; }
	public int[] MoveCount { get; private set; }

	// Constructor & destructor ==============================================

	public CardAbilityModifyProperty(IDictionary data) : base(data)
	{
		// Without "properties", Duration is not read either, so all three arrays stay null.
		if (true != DictHelper.contains_all_keys(data, KEY_PROPERTIES))
			return;

		// Read before the properties type check, so Duration is set even if "properties" is not a
		// dictionary.
		Duration = ListHelper.to_array_int(data[KEY_DURATION] as IList);

		IDictionary properties_dict = data[KEY_PROPERTIES] as IDictionary;
		if (properties_dict == null)
			return;

		// Either sub-list may be absent, for example when an entry changes attack damage but not
		// move count.
		AttackDamage = ListHelper.to_array_int(properties_dict[KEY_ATTACK_DAMAGE] as IList);
		MoveCount = ListHelper.to_array_int(properties_dict[KEY_MOVE_COUNT] as IList);
	}
} // CardAbilityModifyProperty
