/*
 * Wraps an enrage ability at a card level, reads the attack damage bonus for that level, writes it
 * into the display table and reports it as an upgrade row when two levels differ.
 */
using System.Collections.Generic;

public class CardAbilityReferenceEnrage : CardAbilityReferenceBase
{
	/// <summary>
	/// Shared by the display table and the upgrade row, so both point at the same placeholder.
	/// </summary>
	private const string DISPLAY_VALUE_KEY_ENRAGE_ATTACK_DAMAGE_BONUS	= "[ENRAGE_ATTACK_DAMAGE_BONUS]";

	private CardAbilityEnrage m_ability_enrage;

	public CardAbilityReferenceEnrage( int level, CardAbilityBase ability )
	: base( level ) { }

	public CardAbilityEnrage AbilityEnrage
	{
		get
		{
			if ( m_ability_enrage == null )
				m_ability_enrage = CardAbilityBase as CardAbilityEnrage;

			return m_ability_enrage;
		}
	}

	/// <summary>
	/// Reads the entry at Level - 1 of the bonus array, so a level 2 card reads the second entry.
	/// </summary>
	public int AttackDamageBonus
	{
		get { return ListHelper.get_clamped_entry( AbilityEnrage.AttackDamageBonus, Level - 1 ); }
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		// The key is written only when the bonus array exists; a null array leaves no entry.
		if ( AbilityEnrage.AttackDamageBonus != null )
			display_values_table[DISPLAY_VALUE_KEY_ENRAGE_ATTACK_DAMAGE_BONUS] = AttackDamageBonus.ToString();

		return display_values_table;
	}

	public override List<CardUpgradeData> get_upgrade_data( CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded )
	{
		List<CardUpgradeData> upgrade_data = base.get_upgrade_data( ability_original, ability_upgraded );

		CardAbilityReferenceEnrage original = ability_original as CardAbilityReferenceEnrage;
		CardAbilityReferenceEnrage upgraded = ability_upgraded as CardAbilityReferenceEnrage;

		// If either side is not an enrage wrapper, only the base rows are returned.
		if ( original == null || upgraded == null )
			return upgrade_data;

		if ( original.AttackDamageBonus != upgraded.AttackDamageBonus )
			upgrade_data.Add( new CardUpgradeData( CardStatType.EnrageAttackDamageBonus, Localization.Get("DISPLAY_NAME_STAT_ENRAGE_ATTACK_DAMAGE_BONUS"), DISPLAY_VALUE_KEY_ENRAGE_ATTACK_DAMAGE_BONUS, original.AttackDamageBonus, upgraded.AttackDamageBonus ) );

		return upgrade_data;
	}
}
