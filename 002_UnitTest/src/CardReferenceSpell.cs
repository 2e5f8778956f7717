/*
 * Adds spell data to a card reference: its definition as CardDefinitionSpell, level-scaled effect
 * references built once, and a display table that merges in every effect's values after the base
 * entries.
 */
using System.Collections.Generic;
using DisplayTableType = System.Collections.Generic.Dictionary<string, string>;

public class CardReferenceSpell : CardReferenceBase
{
	private CardDefinitionSpell m_card_definition_spell;
	private List<CardEffectReferenceBase> m_effects;

	public CardReferenceSpell(CardDefinitionExteneralBase definition, int level)
		: base(definition, level)
	{
	}

	public CardDefinitionSpell CardDefinitionSpell
	{
		get
		{
			if (m_card_definition_spell == null)
			{
				// The cast gives null when the definition is not a spell definition, and then this
				// check repeats on each read.
				m_card_definition_spell = CardDefinition as CardDefinitionSpell;
			}

			return m_card_definition_spell;
		}
	}

	public List<CardEffectReferenceBase> Effects
	{
		get
		{
			if (m_effects == null)
			{
				m_effects = CardEffectReferenceBase.create(Level, CardDefinitionSpell.Effects);
			}

			return m_effects;
		}
	}

	public TargetType TargetType
	{
		get
		{
			return CardDefinitionSpell.TargetType;
		}
	}

	public int TargetCount
	{
		get
		{
			// Definition arrays are indexed by Level - 1, so level 1 reads the first entry.
			return CardDefinitionSpell.TargetCount.get_clamped_entry(Level - 1);
		}
	}

	protected override DisplayTableType build_display_value_table()
	{
		DisplayTableType display_values_table = base.build_display_value_table();

		foreach (CardEffectReferenceBase card_effect in Effects)
		{
			DisplayTableType effect_display_values = card_effect.get_display_values_table();

			foreach (KeyValuePair<string, string> iter in effect_display_values)
			{
				// The first effect to supply a key wins, and later duplicates are skipped.
				if (display_values_table.ContainsKey(iter.Key))
				{
					continue;
				}

				display_values_table[iter.Key] = iter.Value;
			}
		}

		return display_values_table;
	}
}
