using System.Collections.Generic;

public class CardAbilityReferenceSiege : CardAbilityReferenceBase
{
	private CardAbilitySiege m_ability_siege;

	public CardAbilityReferenceSiege( int level, CardAbilityBase ability )
	: base( level ) { }

	public CardAbilitySiege AbilitySiege
	{
		get
		{
			if ( m_ability_siege == null )
				m_ability_siege = CardAbilityBase as CardAbilitySiege;

			return m_ability_siege;
		}
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		return display_values_table;
	}
}
