/*
 * Wraps a hoard ability at a card level and adds no display values beyond the base table.
 */
using System.Collections.Generic;

public class CardAbilityReferenceHoard : CardAbilityReferenceBase
{
	private CardAbilityHoard m_ability_hoard;

	public CardAbilityReferenceHoard( int level, CardAbilityBase ability )
	: base( level ) { }

	public CardAbilityHoard AbilityHoard
	{
		get
		{
			// The cast result is cached once it is non-null; a null result is retried on each
			// read.
			if ( m_ability_hoard == null )
				m_ability_hoard = CardAbilityBase as CardAbilityHoard;

			return m_ability_hoard;
		}
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		return display_values_table;
	}
}
