/*
 * Wraps a death-rattle ability at a card level; it adds no display values of its own and returns
 * the base table as it is.
 */
using System.Collections.Generic;

public class CardAbilityReferenceDeathRattle : CardAbilityReferenceBase
{
	private CardAbilityDeathRattle m_ability_death_rattle;

	public CardAbilityReferenceDeathRattle( int level, CardAbilityBase ability )
	: base( level ) { }

	public CardAbilityDeathRattle AbilityDeathRattle
	{
		get
		{
			// The cast result is cached once it is non-null; a null result is retried on each
			// read.
			if ( m_ability_death_rattle == null )
				m_ability_death_rattle = CardAbilityBase as CardAbilityDeathRattle;

			return m_ability_death_rattle;
		}
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		return display_values_table;
	}
}
