/*
 * Reads a property-changing effect: per-level duration, attack damage and move count arrays, and
 * whether the action is a buff or a debuff.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardEffectModifyProperty : CardEffectBase
{
	private const string KEY_ACTION = "action";
	private const string KEY_ATTACK_DAMAGE = "attack_damage";
	private const string KEY_DURATION = "duration";
	private const string KEY_MOVE_COUNT = "move_count";
	private const string KEY_PROPERTIES = "properties";

	public static readonly Dictionary<string, CardEffectModifyType> ACTION_TYPES = new Dictionary<string, CardEffectModifyType>() {
			{ "buff", CardEffectModifyType.Buff },
			{ "debuff", CardEffectModifyType.Debuff },
		};

	public CardEffectModifyProperty(IDictionary data) : base(data)
	{
		if (DictHelper.contains_all_keys(data, (KEY_PROPERTIES)) == false) return;

		// duration is read from the top level, not from inside properties.
		Duration = ListHelper.to_array_int(data[KEY_DURATION] as IList);

		IDictionary properties = data[KEY_PROPERTIES] as IDictionary;

		// A properties value that is not a map returns before the action is read, so ModifyType
		// keeps its default.
		if (properties == null) return;
		
		AttackDamage = ListHelper.to_array_int(properties[KEY_ATTACK_DAMAGE] as IList);
		MoveCount = ListHelper.to_array_int(properties[KEY_MOVE_COUNT] as IList);
	
		CardEffectModifyType tmp;
		// Case is ignored for the action string. The success flag is not checked, so ModifyType
		// gets whatever try_get_enum leaves in tmp.
		DictHelper.try_get_enum<CardEffectModifyType>(data, KEY_ACTION, ACTION_TYPES, out tmp, true);
		ModifyType = tmp;
	}

	public CardEffectModifyType ModifyType { get; private set; }

	public int[] AttackDamage { get; private set; }
	public int[] Duration { get; private set; }
	public int[] MoveCount { get; private set; }
}
