/*
 * Reads the critical strike values for this reference's level. Properties index the parsed
 * per-level arrays.
 */
using System.Collections.Generic;

public class CardAbilityReferenceCriticalStrike : CardAbilityReferenceBase
{
	/// <summary>
	/// Lazily filled cache of the wrapped ability cast to its concrete type.
	/// </summary>
	CardAbilityCriticalStrike m_ability_critical_strike;

	// Constants =============================================================

	public const string DISPLAY_VALUE_KEY_CRITICAL_STRIKE_BONUS_DAMAGE_ALL = "[CRITICAL_STRIKE_BONUS_DAMAGE_ALL]";
	public const string DISPLAY_VALUE_KEY_CRITICAL_STRIKE_BONUS_DAMAGE_TOWER = "[CRITICAL_STRIKE_BONUS_DAMAGE_TOWER]";
	public const string DISPLAY_VALUE_KEY_CRITICAL_STRIKE_BONUS_DAMAGE_TROOPS = "[CRITICAL_STRIKE_BONUS_DAMAGE_TROOPS]";

	// Properties ============================================================

	public CardAbilityCriticalStrike AbilityCriticalStrike
	{
		get
		{
			// A wrapped ability of another type leaves this null, and the properties below then
			// throw.
			if (m_ability_critical_strike == null)
				m_ability_critical_strike = CardAbilityBase as CardAbilityCriticalStrike;
			return m_ability_critical_strike;
		}
	}
	/// <summary>
	/// Passes Level - 1, so level 1 reads index 0 and level 3 reads index 2.
	/// </summary>
	public int DamageScale { get { return ListHelper.get_clamped_entry<int>(AbilityCriticalStrike.DamageScale, Level - 1); } }
	/// <summary>
	/// Same index as DamageScale, read from the "damage_add" list.
	/// </summary>
	public int DamageAdded { get { return ListHelper.get_clamped_entry<int>(AbilityCriticalStrike.DamageAdded, Level - 1); } }

	// Constructor & destructor ==============================================

	public CardAbilityReferenceCriticalStrike(int level, CardAbilityBase ability) : base(level)
	{
	}

	// Public functions ======================================================

	public override Dictionary<string, string> get_display_values_table()
	{
		// Returns the base table unchanged, so it stays empty.
		Dictionary<string, string> display_values = base.get_display_values_table();
		return display_values;
	}
} // CardAbilityReferenceCriticalStrike
