/*
 * Wraps a damage ability at one card level and turns its per-level arrays of damage against all
 * targets, towers and troops, plus range, into single values. The ability object is fetched lazily
 * through the base class. get_display_values_table fills bracketed placeholder keys with those
 * values, and get_upgrade_data compares two wrappers of this type to list the stats that change
 * between levels. Each level value is read at index Level - 1, so a level 1 card reads the first
 * entry.
 */
using System;
using System.Collections.Generic;

public class CardAbilityReferenceDamage : CardAbilityReferenceBase
{
	/// <summary>
	/// Bracketed keys under which the level values go into the display table; get_upgrade_data
	/// passes the same keys so each upgrade row points at the matching placeholder.
	/// </summary>
	private const string DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL		= "[DAMAGE_AMOUNT_ALL]";
	private const string DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TOWER		= "[DAMAGE_AMOUNT_TOWER]";
	private const string DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TROOP		= "[DAMAGE_AMOUNT_TROOP]";
	private const string DISPLAY_VALUE_KEY_DAMAGE_RANGE				= "[DAMAGE_RANGE]";

	private CardAbilityDamage m_ability_damage;

	public CardAbilityReferenceDamage( int level, CardAbilityBase ability ) : base( level ) { }

	public CardAbilityDamage AbilityDamage
	{
		get
		{
			// The cast result is cached in the field, but a null result is not kept, so the cast
			// runs again on the next read.
			if ( m_ability_damage == null )
				m_ability_damage = CardAbilityBase as CardAbilityDamage;

			return m_ability_damage;
		}
	}

	public int DamageAmountAll
	{
		get { return ListHelper.get_clamped_entry( AbilityDamage.DamageAmountAll, Level - 1 ); }
	}

	public int DamageAmountTroop
	{
		get { return ListHelper.get_clamped_entry( AbilityDamage.DamageAmountTroop, Level - 1 ); }
	}

	public int DamageAmountTower
	{
		get { return ListHelper.get_clamped_entry( AbilityDamage.DamageAmountTower, Level - 1 ); }
	}

	/// <summary>
	/// True only when the array exists and has at least one entry; a null or empty array gives
	/// false and keeps that stat out of the display table.
	/// </summary>
	public bool HasValidDamageAmountAll
	{
		get { return AbilityDamage.DamageAmountAll != null && AbilityDamage.DamageAmountAll.Length > 0; }
	}

	public bool HasValidDamageAmountTower
	{
		get { return AbilityDamage.DamageAmountTower != null && AbilityDamage.DamageAmountTower.Length > 0; }
	}

	public bool HasValidDamageAmountTroop
	{
		get { return AbilityDamage.DamageAmountTroop != null && AbilityDamage.DamageAmountTroop.Length > 0; }
	}

	public int Range
	{
		get { return ListHelper.get_clamped_entry( AbilityDamage.Range, Level - 1 ); }
	}

	public TargetType TargetType
	{
		get { return AbilityDamage.TargetType; }
	}

	/// <summary>
	/// Starts from the base class table and adds a key only for stats whose data is present, so a
	/// missing stat leaves no entry rather than a default number.
	/// </summary>
	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();
		
		if ( HasValidDamageAmountAll )
			display_values_table[DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL] = DamageAmountAll.ToString();

		if ( HasValidDamageAmountTower )
			display_values_table[DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TOWER] = DamageAmountTower.ToString();

		if ( HasValidDamageAmountTroop )
			display_values_table[DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TROOP] = DamageAmountTroop.ToString();

		// Range is gated by a null check only, without the length test the three damage amounts
		// use.
		if ( AbilityDamage.Range != null )
			display_values_table[DISPLAY_VALUE_KEY_DAMAGE_RANGE] = Range.ToString();

		return display_values_table;
	}

	public override List<CardUpgradeData> get_upgrade_data( CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded )
	{
		List<CardUpgradeData> upgrade_data = base.get_upgrade_data(ability_original, ability_upgraded);

		CardAbilityReferenceDamage original = ability_original as CardAbilityReferenceDamage;
		CardAbilityReferenceDamage upgraded = ability_upgraded as CardAbilityReferenceDamage;

		// If either argument is not a damage wrapper, only the rows from the base class are
		// returned.
		if ( original == null || upgraded == null )
			return upgrade_data;

		// Adds one row only when both sides target the performer and the all-targets amount
		// differs, for example 4 at the original level against 6 at the upgraded one.
		if ( original.TargetType == TargetType.Performer && upgraded.TargetType == TargetType.Performer )
			if ( original.DamageAmountAll != upgraded.DamageAmountAll )
				upgrade_data.Add( new CardUpgradeData( CardStatType.DamagePerformerDamageAll, Localization.Get("DISPLAY_NAME_STAT_DAMAGE_PREFORMER_DAMAGE_ALL"), DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL, original.DamageAmountAll, upgraded.DamageAmountAll ) );

		// When both sides run in the UnitDeathrattleDone phase, each changed amount adds its own
		// row, in the order all, tower, troop.
		if ( original.Phase == PhaseType.UnitDeathrattleDone && upgraded.Phase == PhaseType.UnitDeathrattleDone )
		{
			if ( HasValidDamageAmountAll )
				if ( original.DamageAmountAll != upgraded.DamageAmountAll )
					upgrade_data.Add( new CardUpgradeData( CardStatType.DamageDeathRattleDamageAll, Localization.Get("DISPLAY_NAME_STAT_DAMAGE_DEATH_RATTLE_DAMAGE_ALL"), DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL, original.DamageAmountAll, upgraded.DamageAmountAll ) );

			if ( HasValidDamageAmountTower )
				if ( original.DamageAmountTower != upgraded.DamageAmountTower )
					upgrade_data.Add( new CardUpgradeData( CardStatType.DamageDeathRattleDamageTower, Localization.Get("DISPLAY_NAME_STAT_DAMAGE_DEATH_RATTLE_DAMAGE_TOWER"), DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TOWER, original.DamageAmountTower, upgraded.DamageAmountTower ) );

			if ( HasValidDamageAmountTroop )
				if ( original.DamageAmountTroop != upgraded.DamageAmountTroop )
					upgrade_data.Add( new CardUpgradeData( CardStatType.DamageDeathRattleDamageTroop, Localization.Get("DISPLAY_NAME_STAT_DAMAGE_DEATH_RATTLE_DAMAGE_TROOP"), DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TROOP, original.DamageAmountTroop, upgraded.DamageAmountTroop ) );
		}

		return upgrade_data;
	}
}
