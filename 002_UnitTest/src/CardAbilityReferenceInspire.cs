/*
 * Wraps an inspire ability at a card level and reads its attack damage, attack damage bonus and
 * range for that level. The display table gets a key for each of the two damage values whose array
 * exists. It gets the range key in every case. get_upgrade_data reports only a change in the
 * bonus.
 */
using System;
using System.Collections.Generic;

public class CardAbilityReferenceInspire : CardAbilityReferenceBase
{
	private const string DISPLAY_VALUE_KEY_INSPIRE_ATTACK_DAMAGE		= "[INSPIRE_ATTACK_DAMAGE]";
	private const string DISPLAY_VALUE_KEY_INSPIRE_ATTACK_DAMAGE_BONUS	= "[INSPIRE_ATTACK_DAMAGE_BONUS]";
	private const string DISPLAY_VALUE_KEY_INSPIRE_RANGE				= "[INSPIRE_RANGE]";

	private CardAbilityInspire m_ability_inspire;

	public CardAbilityReferenceInspire( int level, CardAbilityBase ability )
	: base( level ) { }

	public CardAbilityInspire AbilityInspire
	{
		get
		{
			// The cast result is cached once it is non-null; a null result is retried on each
			// read.
			if ( m_ability_inspire == null )
				m_ability_inspire = CardAbilityBase as CardAbilityInspire;

			return m_ability_inspire;
		}
	}

	/// <summary>
	/// All three level values read index Level - 1, so a level 1 card reads index 0 of each array.
	/// </summary>
	public int AttackDamage
	{
		get { return ListHelper.get_clamped_entry( AbilityInspire.AttackDamage, Level - 1 ); }
	}

	public int AttackDamageBonus
	{
		get { return ListHelper.get_clamped_entry( AbilityInspire.AttackDamageBonus, Level - 1 ); }
	}

	public int Range
	{
		get { return ListHelper.get_clamped_entry( AbilityInspire.Range, Level - 1 ); }
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();
		
		// The two damage keys are added only when their arrays exist, so a missing array leaves no
		// entry.
		if ( AbilityInspire.AttackDamage != null )
			display_values_table[DISPLAY_VALUE_KEY_INSPIRE_ATTACK_DAMAGE] = AttackDamage.ToString();

		if ( AbilityInspire.AttackDamageBonus != null )
			display_values_table[DISPLAY_VALUE_KEY_INSPIRE_ATTACK_DAMAGE_BONUS] = AttackDamageBonus.ToString();
		
		// The range key is written with no null check, so Range is read every time the table is
		// built.
		display_values_table[DISPLAY_VALUE_KEY_INSPIRE_RANGE] = Range.ToString();

		return display_values_table;
	}

	public override List<CardUpgradeData> get_upgrade_data( CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded )
	{
		List<CardUpgradeData> upgrade_data = base.get_upgrade_data( ability_original, ability_upgraded );

		CardAbilityReferenceInspire original = ability_original as CardAbilityReferenceInspire;
		CardAbilityReferenceInspire upgraded = ability_upgraded as CardAbilityReferenceInspire;

		if ( original == null || upgraded == null )
			return upgrade_data;

		// Only the bonus is compared, so a change in AttackDamage or Range adds no row; a bonus of
		// 2 at the original level and 3 at the upgraded one adds one row carrying 2 and 3.
		if ( original.AttackDamageBonus != upgraded.AttackDamageBonus )
			upgrade_data.Add( new CardUpgradeData( CardStatType.InspireAttackDamageBonus, Localization.Get("DISPLAY_NAME_STAT_INSPIRE_ATTACK_DAMAGE_BONUS"), DISPLAY_VALUE_KEY_INSPIRE_ATTACK_DAMAGE_BONUS, original.AttackDamageBonus, upgraded.AttackDamageBonus ) );

		return upgrade_data;
	}
}
