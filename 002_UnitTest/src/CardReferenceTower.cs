/*
 * Extends the spell reference with tower health and range for the card's level. It adds the range
 * to the display table and, when the definition has no secondary description, shows a total-health
 * phrase instead.
 */
using System.Collections.Generic;
using DisplayTableType = System.Collections.Generic.Dictionary<string, string>;

public class CardReferenceTower : CardReferenceSpell
{
	private const string DISPLAY_VALUE_KEY_TOWER_RANGE = "[TOWER_RANGE]";

	private CardDefinitionTower m_card_definition_tower;

	public CardReferenceTower(CardDefinitionExteneralBase definition, int level)
		: base(definition, level)
	{
	}

	public CardDefinitionTower CardDefinitionTower
	{
		get
		{
			if (m_card_definition_tower == null)
			{
				m_card_definition_tower = CardDefinition as CardDefinitionTower;
			}

			return m_card_definition_tower;
		}
	}

	public override string DescriptionSecondary
	{
		get
		{
			if (string.IsNullOrEmpty(base.DescriptionSecondary))
			{
				// The phrase adds the local profile's base tower HP to this level's tower health,
				// so 100 plus 20 shows 120.
				return Localization.Format("PHRASE_TOTAL_TOWER_HEALTH", Main.PlayerProfileManager.LocalProfile.BaseTowerHP + TowerHealth);
			}

			return m_description_secondary;
		}
	}

	public int TargetRange
	{
		get
		{
			return CardDefinitionTower.TargetRange.get_clamped_entry(Level - 1);
		}
	}

	public int TowerHealth
	{
		get
		{
			return CardDefinitionTower.TowerHealth.get_clamped_entry(Level - 1);
		}
	}

	protected override DisplayTableType build_display_value_table()
	{
		DisplayTableType display_values_table = base.build_display_value_table();

		// Set after the spell entries, so it overwrites any effect value under the same key.
		display_values_table[DISPLAY_VALUE_KEY_TOWER_RANGE] = TargetRange.ToString();

		return display_values_table;
	}
}
