/*
 * Adds unit stats to a card reference. Each stat is read from the definition's per-level arrays at
 * index Level - 1, and the ability references are built once. Tower and troop damage fall back to
 * the all-targets damage when their own arrays are absent, and that damage is -1 when it is
 * missing. The display table first fills four fixed damage keys, then merges in ability values.
 * For each critical strike ability it also writes bonus-damage keys.
 */
using UnityEngine;
using System.Collections.Generic;
using DisplayTableType = System.Collections.Generic.Dictionary<string, string>;

public class CardReferenceUnit : CardReferenceBase
{
	private const string DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_ALL = "[ATTACK_DAMAGE_AMOUNT_ALL]";
	private const string DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_TOWER = "[ATTACK_DAMAGE_AMOUNT_TOWER]";
	private const string DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_TOWER_DELTA = "[ATTACK_DAMAGE_AMOUNT_TOWER_DELTA]";
	private const string DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_TROOP = "[ATTACK_DAMAGE_AMOUNT_TROOP]";

	private CardDefinitionUnit m_card_definition_unit;
	private List<CardAbilityReferenceBase> m_abilities;

	public CardReferenceUnit(CardDefinitionExteneralBase definition, int level) :
		base(definition, level)
	{
	}

	public CardDefinitionUnit CardDefinitionUnit
	{
		get
		{
			if (m_card_definition_unit == null)
			{
				m_card_definition_unit = CardDefinition as CardDefinitionUnit;
			}

			return m_card_definition_unit;
		}
	}

	public List<CardAbilityReferenceBase> Abilities
	{
		get
		{
			if (m_abilities == null)
			{
				// Built only once; Level is set only in the constructor, so the list never needs
				// rebuilding.
				m_abilities = CardAbilityReferenceBase.create(Level, CardDefinitionUnit.Abilities);
			}

			return m_abilities;
		}
	}

	public int AttackDamageAll
	{
		get
		{
			if (CardDefinitionUnit.AttackDamageAll == null)
			{
				// -1 marks the stat as absent; CardUpgradeData skips it because it lists this stat
				// only when both values are positive.
				return -1;
			}

			return CardDefinitionUnit.AttackDamageAll.get_clamped_entry(Level - 1);
		}
	}

	public int AttackDamageTower
	{
		get
		{
			if (CardDefinitionUnit.AttackDamageTower == null)
			{
				// With no tower array, tower damage equals AttackDamageAll, including its -1.
				return AttackDamageAll;
			}

			return CardDefinitionUnit.AttackDamageTower.get_clamped_entry(Level - 1);
		}
	}

	public int AttackDamageTroop
	{
		get
		{
			if (CardDefinitionUnit.AttackDamageTroop == null)
			{
				return AttackDamageAll;
			}

			return CardDefinitionUnit.AttackDamageTroop.get_clamped_entry(Level - 1);
		}
	}

	public int AttackRange
	{
		get
		{
			return CardDefinitionUnit.AttackRange.get_clamped_entry(Level - 1);
		}
	}

	public int HP
	{
		get
		{
			return CardDefinitionUnit.HP.get_clamped_entry(Level - 1);
		}
	}

	public int MoveRange
	{
		get
		{
			return CardDefinitionUnit.MoveRange.get_clamped_entry(Level - 1);
		}
	}

	public DeployLocation DeployLocation
	{
		get
		{
			return CardDefinitionUnit.DeployLocation;
		}
	}

	public int DeployRange
	{
		get
		{
			return CardDefinitionUnit.DeployRange.get_clamped_entry(Level - 1);
		}
	}

	public bool has_ability(CardAbilityType ability_type)
	{
		// Asks the definition, not the level-scaled Abilities list.
		return CardDefinitionUnit.has_ability(ability_type);
	}

	protected override DisplayTableType build_display_value_table()
	{
		DisplayTableType display_values_table = base.build_display_value_table();

		// The fixed keys go in first, so an ability that supplies the same key cannot replace
		// them.
		display_values_table[DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_ALL] = AttackDamageAll.ToString();
		display_values_table[DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_TOWER] = AttackDamageTower.ToString();
		// For example, tower damage 15 and all damage 10 show a delta of 5; with no tower array
		// the delta is 0.
		display_values_table[DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_TOWER_DELTA] = (AttackDamageTower - AttackDamageAll).ToString();
		display_values_table[DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_TROOP] = AttackDamageTroop.ToString();

		foreach (CardAbilityReferenceBase card_ability in Abilities)
		{
			DisplayTableType ability_display_values = card_ability.get_display_values_table();

			foreach (KeyValuePair<string, string> iter in ability_display_values)
			{
				if (display_values_table.ContainsKey(iter.Key))
				{
					continue;
				}

				display_values_table[iter.Key] = iter.Value;
			}

			// A critical strike's keys are assigned directly, so a later crit ability overwrites
			// an earlier one's values.
			CardAbilityReferenceCriticalStrike crit = card_ability as CardAbilityReferenceCriticalStrike;

			if (crit != null)
			{
				// The bonus is the gap between normal and scaled damage, plus the flat addition:
				// damage 10 at scale 2 gives |10 - 20| = 10, and DamageAdded is added to that.
				int crit_bonus_damage_all = Mathf.Abs(AttackDamageAll - AttackDamageAll * crit.DamageScale);
				int crit_bonus_damage_tower = Mathf.Abs(AttackDamageTower - AttackDamageTower * crit.DamageScale);
				int crit_bonus_damage_troop = Mathf.Abs(AttackDamageTroop - AttackDamageTroop * crit.DamageScale);

				display_values_table["[CRITICAL_STRIKE_BONUS_DAMAGE_ALL]"] = (crit_bonus_damage_all + crit.DamageAdded).ToString();
				display_values_table["[CRITICAL_STRIKE_BONUS_DAMAGE_TOWER]"] = (crit_bonus_damage_tower + crit.DamageAdded).ToString();
				display_values_table["[CRITICAL_STRIKE_BONUS_DAMAGE_TROOPS]"] = (crit_bonus_damage_troop + crit.DamageAdded).ToString();
			}
		}

		return display_values_table;
	}
}
