/*
 * Wraps a modify-property ability at a card level and adds no display values of its own beyond the
 * base table.
 */
using System.Collections.Generic;

public class CardAbilityReferenceModifyProperty : CardAbilityReferenceBase
{
	private CardAbilityModifyProperty m_ability_modify_property;

	public CardAbilityReferenceModifyProperty( int level, CardAbilityBase ability )
	: base( level ) { }

	public CardAbilityModifyProperty AbilityModifyProperty
	{
		get
		{
			// The cast result is cached once it is non-null; a null result is retried on each
			// read.
			if ( m_ability_modify_property == null )
				m_ability_modify_property = CardAbilityBase as CardAbilityModifyProperty;

			return m_ability_modify_property;
		}
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		return display_values_table;
	}
}
