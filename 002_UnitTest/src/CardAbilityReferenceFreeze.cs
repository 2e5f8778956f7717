/*
 * Wraps a freeze ability at a card level and adds no display values beyond the base table.
 */
using System.Collections.Generic;

public class CardAbilityReferenceFreeze : CardAbilityReferenceBase

{
	private CardAbilityFreeze m_ability_freeze;

	public CardAbilityReferenceFreeze( int level, CardAbilityBase ability )
	: base( level ) { }

	public CardAbilityFreeze AbilityFreeze
	{
		get
		{
			// The cast result is cached once it is non-null; a null result is retried on each
			// read.
			if ( m_ability_freeze == null )
				m_ability_freeze = CardAbilityBase as CardAbilityFreeze;

			return m_ability_freeze;
		}
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		return display_values_table;
	}
}
