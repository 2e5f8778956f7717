/*
 * Battlecry reference that exposes the wrapped ability cast to its concrete type.
 */
using System.Collections.Generic;

public class CardAbilityReferenceBattleCry : CardAbilityReferenceBase
{
	/// <summary>
	/// Cache filled on first access to AbilityBattleCry.
	/// </summary>
	CardAbilityBattleCry m_ability_battle_cry;

	// Properties ============================================================

	public CardAbilityBattleCry AbilityBattleCry
	{
		get
		{
			// The cast yields null if the wrapped ability is of another type, and then the cast is
			// retried on every access.
			if (m_ability_battle_cry == null)
				m_ability_battle_cry = CardAbilityBase as CardAbilityBattleCry;
			return m_ability_battle_cry;
		}
	}

	// Constructor & destructor ==============================================

	public CardAbilityReferenceBattleCry(int level, CardAbilityBase ability) : base(level)
	{
	}

	// Public functions ======================================================

	public override Dictionary<string, string> get_display_values_table()
	{
		// Adds no entries, so the table stays empty.
		Dictionary<string, string> display_values = base.get_display_values_table();
		return display_values;
	}
} // CardAbilityReferenceBattleCry
