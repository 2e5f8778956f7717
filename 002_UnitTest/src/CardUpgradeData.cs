/*
 * Describes one stat that changes between two versions of a card, and builds the list of such rows
 * by comparing two card references. The general create picks the overload that matches the runtime
 * type of both cards. The unit overload compares damage, health and ability rows. The tower
 * overload compares tower health and then reuses the spell overload for effects. The spell
 * overload asks each effect for its rows. A pair of different card kinds produces null instead of
 * a list.
 */
using System.Collections.Generic;

public class CardUpgradeData
{
	public CardUpgradeData(CardStatType stat_type, string attribute_name, string display_value_key, int amount, int amount_upgraded)
	{
		StatType = stat_type;
		AttributeName = attribute_name;
		DisplayValueKey = display_value_key;
		Amount = amount;
		AmountUpgraded = amount_upgraded;
	}

	public CardStatType StatType
	{
		get;
		private set;
	}

	public int Amount
	{
		get;
		private set;
	}

	public int AmountUpgraded
	{
		get;
		private set;
	}

	public string AttributeName
	{
		get;
		private set;
	}

	public string DisplayValueKey
	{
		get;
		private set;
	}

	public static List<CardUpgradeData> create(CardReferenceBase before, CardReferenceBase after)
	{
		if (before == (CardReferenceBase)null || after == (CardReferenceBase)null)
		{
			return null;
		}

		CardReferenceUnit before_unit = before as CardReferenceUnit;
		CardReferenceUnit after_unit = after as CardReferenceUnit;

		if (before_unit != (CardReferenceUnit)null && after_unit != (CardReferenceUnit)null)
		{
			return create(before_unit, after_unit);
		}

		CardReferenceTower before_tower = before as CardReferenceTower;
		CardReferenceTower after_tower = after as CardReferenceTower;

		// Tower is tested before spell because CardReferenceTower derives from CardReferenceSpell;
		// the other order would send towers to the spell overload and drop the tower-health row.
		if (before_tower != (CardReferenceTower)null && after_tower != (CardReferenceTower)null)
		{
			return create(before_tower, after_tower);
		}

		CardReferenceSpell before_card_spell = before as CardReferenceSpell;
		CardReferenceSpell after_card_spell = after as CardReferenceSpell;

		if (before_card_spell != (CardReferenceSpell)null && after_card_spell != (CardReferenceSpell)null)
		{
			return create(before_card_spell, after_card_spell);
		}

		return null;
	}

	public static List<CardUpgradeData> create(CardReferenceUnit before, CardReferenceUnit after)
	{
		if (before == (CardReferenceUnit)null || after == (CardReferenceUnit)null)
		{
			return null;
		}

		List<CardUpgradeData> data = new List<CardUpgradeData>();

		// AttackDamageAll is -1 when undefined, so requiring both values above zero skips cards
		// that lack it.
		if (before.AttackDamageAll > 0 && after.AttackDamageAll > 0 && before.AttackDamageAll != after.AttackDamageAll)
		{
			data.Add(new CardUpgradeData(CardStatType.AttackDamageAll, Localization.Get("DISPLAY_NAME_STAT_ATTACK_DAMAGE_ALL"), null, before.AttackDamageAll, after.AttackDamageAll));
		}

		// Tower damage that falls back to AttackDamageAll equals it, so this row appears only when
		// tower damage has its own value on both sides and changes, for example 12 to 15 while all
		// damage goes from 10 to 12.
		if (before.AttackDamageTower != after.AttackDamageTower && before.AttackDamageTower != before.AttackDamageAll && after.AttackDamageTower != after.AttackDamageAll)
		{
			data.Add(new CardUpgradeData(CardStatType.AttackDamageTower, Localization.Get("DISPLAY_NAME_STAT_ATTACK_DAMAGE_TOWER"), null, before.AttackDamageTower, after.AttackDamageTower));
		}

		if (before.AttackDamageTroop != after.AttackDamageTroop && before.AttackDamageTroop != before.AttackDamageAll && after.AttackDamageTroop != after.AttackDamageAll)
		{
			data.Add(new CardUpgradeData(CardStatType.AttackDamageTroop, Localization.Get("DISPLAY_NAME_STAT_ATTACK_DAMAGE_TROOP"), null, before.AttackDamageTroop, after.AttackDamageTroop));
		}

		if (before.HP != after.HP)
		{
			data.Add(new CardUpgradeData(CardStatType.Health, Localization.Get("DISPLAY_NAME_STAT_HEALTH"), null, before.HP, after.HP));
		}

		for (int i = 0; i < before.Abilities.Count; i++)
		{
			// Abilities are paired by index, so after must list at least as many abilities as
			// before, in the same order.
			List<CardUpgradeData> ability_data = before.Abilities[i].get_upgrade_data(before.Abilities[i], after.Abilities[i]);

			if (ability_data.Count > 0)
			{
				data.AddRange(ability_data);
			}
		}

		return data;
	}

	public static List<CardUpgradeData> create(CardReferenceTower before, CardReferenceTower after)
	{
		if (before == (CardReferenceTower)null || after == (CardReferenceTower)null)
		{
			return null;
		}

		List<CardUpgradeData> data = new List<CardUpgradeData>();

		if (before.TowerHealth != after.TowerHealth)
		{
			data.Add(new CardUpgradeData(CardStatType.TowerHealth, Localization.Get("DISPLAY_NAME_STAT_TOWER_HEALTH"), null, before.TowerHealth, after.TowerHealth));
		}

		// The cast selects the spell overload, which appends effect rows after the tower-health
		// row.
		data.AddRange(create((CardReferenceSpell)before, (CardReferenceSpell)after));

		return data;
	}

	public static List<CardUpgradeData> create(CardReferenceSpell before, CardReferenceSpell after)
	{
		if (before == (CardReferenceSpell)null || after == (CardReferenceSpell)null)
		{
			return null;
		}

		List<CardUpgradeData> data = new List<CardUpgradeData>();

		for (int i = 0; i < before.Effects.Count; i++)
		{
			// Effects are paired by index in the same way, so after needs at least as many effects
			// as before.
			List<CardUpgradeData> effect_data = before.Effects[i].get_upgrade_data(before.Effects[i], after.Effects[i]);

			if (effect_data.Count > 0)
			{
				data.AddRange(effect_data);
			}
		}

		return data;
	}
}
