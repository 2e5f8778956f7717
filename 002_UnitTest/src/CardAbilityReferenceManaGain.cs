/*
 * Wraps a mana gain ability at a card level and adds no display values beyond the base table.
 */
using System.Collections.Generic;

public class CardAbilityReferenceManaGain : CardAbilityReferenceBase
{
	private CardAbilityManaGain m_ability_mana_gain;

	public CardAbilityReferenceManaGain( int level, CardAbilityBase ability )
	: base( level ) { }

	public CardAbilityManaGain AbilityManaGain
	{
		get
		{
			// The cast result is cached once it is non-null; a null result is retried on each
			// read.
			if ( m_ability_mana_gain == null )
				m_ability_mana_gain = CardAbilityBase as CardAbilityManaGain;

			return m_ability_mana_gain;
		}
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		return display_values_table;
	}
}
