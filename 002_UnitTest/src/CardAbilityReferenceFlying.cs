/*
 * Wraps a flying ability at a card level and adds no display values beyond the base table.
 */
using System.Collections.Generic;

public class CardAbilityReferenceFlying : CardAbilityReferenceBase
{
	private CardAbilityFlying m_ability_flying;

	public CardAbilityReferenceFlying( int level, CardAbilityBase ability )
	: base( level ) { }

	public CardAbilityFlying AbilityFlying
	{
		get
		{
			// The cast result is cached once it is non-null; a null result is retried on each
			// read.
			if ( m_ability_flying == null )
				m_ability_flying = CardAbilityBase as CardAbilityFlying;

			return m_ability_flying;
		}
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		return display_values_table;
	}
}
