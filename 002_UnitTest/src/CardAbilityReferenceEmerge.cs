/*
 * Wraps an emerge ability at a card level and adds no display values beyond the base table.
 */
using System.Collections.Generic;

public class CardAbilityReferenceEmerge : CardAbilityReferenceBase
{
	private CardAbilityEmerge m_ability_emerge;

	public CardAbilityReferenceEmerge( int level, CardAbilityBase ability )
	: base( level ) { }

	public CardAbilityEmerge AbilityEmerge
	{
		get
		{
			// The cast result is cached once it is non-null; a null result is retried on each
			// read.
			if ( m_ability_emerge == null )
				m_ability_emerge = CardAbilityBase as CardAbilityEmerge;

			return m_ability_emerge;
		}
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		return display_values_table;
	}
}
