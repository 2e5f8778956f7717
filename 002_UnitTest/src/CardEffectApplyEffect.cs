/*
 * Reads the duration, chance and self-damage arrays from the apply_effects list of an effect
 * definition.
 */
using System.Collections;
using UnityEngine;

public class CardEffectApplyEffect : CardEffectBase
{
	private const string KEY_APPLY_EFFECTS = "apply_effects";
	private const string KEY_DURATION = "duration";
	private const string KEY_SETTINGS = "settings";
	private const string KEY_CHANCE = "chance";
	private const string KEY_SELF_DAMAGE = "self_damage";
	public CardEffectApplyEffect(IDictionary data) : base(data)
	{
		if (DictHelper.contains_all_keys(data, (KEY_APPLY_EFFECTS)) == false) return;

		IList listApplyEffects = data[KEY_APPLY_EFFECTS] as IList;
		// Each entry overwrites all three properties, so after the loop they hold the last entry's
		// values. A malformed entry stops the loop and keeps the values set so far.
		foreach (var apply_effect in listApplyEffects)
		{
			var values = apply_effect as IDictionary;
			if (values == null || DictHelper.contains_all_keys(values, (KEY_DURATION)) == false)
			{
				return;
			}

			Duration = ListHelper.to_array_int(values[KEY_DURATION] as IList);

			// settings must hold both chance and self_damage. Otherwise Duration is set for this
			// entry but Chance and SelfDamage are not.
			var setting = values[KEY_SETTINGS] as IDictionary;
			if (setting == null || DictHelper.contains_all_keys(setting, new string[] { KEY_CHANCE, KEY_SELF_DAMAGE }) == false)
			{
				return;
			}

			Chance = ListHelper.to_array_int(setting[KEY_CHANCE] as IList);
			SelfDamage = ListHelper.to_array_int(setting[KEY_SELF_DAMAGE] as IList);
		}
	}

	public int[] Duration { get; private set; }
	public int[] Chance { get; private set; }
	public int[] SelfDamage { get; private set; }
}
