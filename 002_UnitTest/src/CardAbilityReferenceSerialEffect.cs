/*
 * Wraps a serial effect ability at a card level and reads per-level damage against all targets,
 * towers and troops, and a target count. The display table gets a key for each damage array that
 * exists and is non-empty. It gets the target count key in every case. get_upgrade_data adds
 * damage rows only when both sides run in the UnitSpawnDone phase, and it adds a target count row
 * whatever the phase.
 */
using System.Collections.Generic;

public class CardAbilityReferenceSerialEffect : CardAbilityReferenceBase
{
	/// <summary>
	/// Bracketed keys shared by the display table and the upgrade rows, so each row points at the
	/// placeholder that shows the same stat.
	/// </summary>
	private const string DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_ALL		= "[SERIAL_DAMAGE_AMOUNT_ALL]";
	private const string DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TOWER	= "[SERIAL_DAMAGE_AMOUNT_TOWER]";
	private const string DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TROOP	= "[SERIAL_DAMAGE_AMOUNT_TROOP]";
	private const string DISPLAY_VALUE_KEY_SERIAL_TARGET_COUNT			= "[SERIAL_TARGET_COUNT]";

	private CardAbilitySerialEffect m_ability_serial_effect;

	public CardAbilityReferenceSerialEffect( int level, CardAbilityBase ability )
	: base( level ) { }

	public CardAbilitySerialEffect AbilitySerialEffect
	{
		get
		{
			// The cast result is cached once it is non-null; a null result is retried on each
			// read.
			if ( m_ability_serial_effect == null )
				m_ability_serial_effect = CardAbilityBase as CardAbilitySerialEffect;

			return m_ability_serial_effect;
		}
	}

	public int DamageAmountAll
	{
		get { return ListHelper.get_clamped_entry( AbilitySerialEffect.DamageAmountAll, Level - 1 ); }
	}

	public int DamageAmountTroop
	{
		get { return ListHelper.get_clamped_entry( AbilitySerialEffect.DamageAmountTroop, Level - 1 ); }
	}

	public int DamageAmountTower
	{
		get { return ListHelper.get_clamped_entry( AbilitySerialEffect.DamageAmountTower, Level - 1 ); }
	}

	/// <summary>
	/// True only for an array that is non-null and has at least one entry; these flags decide which
	/// damage keys reach the display table.
	/// </summary>
	public bool HasValidDamageAmountAll
	{
		get { return AbilitySerialEffect.DamageAmountAll != null && AbilitySerialEffect.DamageAmountAll.Length > 0; }
	}

	public bool HasValidDamageAmountTower
	{
		get { return AbilitySerialEffect.DamageAmountTower != null && AbilitySerialEffect.DamageAmountTower.Length > 0; }
	}

	public bool HasValidDamageAmountTroop
	{
		get { return AbilitySerialEffect.DamageAmountTroop != null && AbilitySerialEffect.DamageAmountTroop.Length > 0; }
	}

	/// <summary>
	/// The target count for this level, read at index Level - 1 like the damage values.
	/// </summary>
	public int TargetCount
	{
		get { return ListHelper.get_clamped_entry( AbilitySerialEffect.TargetCount, Level - 1 ); }
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();
		
		if ( HasValidDamageAmountAll )
			display_values_table[DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_ALL] = DamageAmountAll.ToString();

		if ( HasValidDamageAmountTroop )
			display_values_table[DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TROOP] = DamageAmountTroop.ToString();

		if ( HasValidDamageAmountTower )
			display_values_table[DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TOWER] = DamageAmountTower.ToString();
			
		// The target count key is written without any presence check, unlike the damage keys above
		// it.
		display_values_table[DISPLAY_VALUE_KEY_SERIAL_TARGET_COUNT] = TargetCount.ToString();

		return display_values_table;
	}

	public override List<CardUpgradeData> get_upgrade_data( CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded )
	{
		List<CardUpgradeData> upgrade_data = base.get_upgrade_data( ability_original, ability_upgraded );

		CardAbilityReferenceSerialEffect original = ability_original as CardAbilityReferenceSerialEffect;
		CardAbilityReferenceSerialEffect upgraded = ability_upgraded as CardAbilityReferenceSerialEffect;

		// If either side is not a serial effect wrapper, only the base rows are returned.
		if ( original == null || upgraded == null )
			return upgrade_data;

		if ( original.Phase == PhaseType.UnitSpawnDone && upgraded.Phase == PhaseType.UnitSpawnDone )
		{
			if ( HasValidDamageAmountAll )
				if ( original.DamageAmountAll != upgraded.DamageAmountAll )
					upgrade_data.Add( new CardUpgradeData( CardStatType.SerialBattleCryDamageAll, Localization.Get("DISPLAY_NAME_STAT_SERIAL_BATTLE_CRY_DAMAGE_ALL"), DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_ALL, original.DamageAmountAll, upgraded.DamageAmountAll ) );

			// A tower row needs three things: the tower amount must change, and on each side it
			// must differ from that side's all-targets amount. Original all 3 and tower 6 against
			// upgraded all 4 and tower 8 adds a row. An upgraded tower of 4 would equal the
			// upgraded all amount, so no row is added.
			if ( HasValidDamageAmountTower )
				if ( original.DamageAmountTower != upgraded.DamageAmountTower && original.DamageAmountTower != original.DamageAmountAll && upgraded.DamageAmountTower != upgraded.DamageAmountAll )
					upgrade_data.Add( new CardUpgradeData( CardStatType.SerialBattleCryDamageTower, Localization.Get("DISPLAY_NAME_STAT_SERIAL_BATTLE_CRY_DAMAGE_TOWER"), DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TOWER, original.DamageAmountTower, upgraded.DamageAmountTower ) );

			// Troop rows pass the same three-part test as tower rows: a change, and a value on
			// each side that differs from that side's all-targets amount.
			if ( HasValidDamageAmountTroop )
				if ( original.DamageAmountTroop != upgraded.DamageAmountTroop && original.DamageAmountTroop != original.DamageAmountAll && upgraded.DamageAmountTroop != upgraded.DamageAmountAll )
					upgrade_data.Add( new CardUpgradeData( CardStatType.SerialBattleCryDamageTroop, Localization.Get("DISPLAY_NAME_STAT_SERIAL_BATTLE_CRY_DAMAGE_TROOP"), DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TROOP, original.DamageAmountTroop, upgraded.DamageAmountTroop ) );
		}

		// Compared outside the phase check, so a target count going from 2 to 3 adds a row in any
		// phase.
		if ( original.TargetCount != upgraded.TargetCount )
			upgrade_data.Add( new CardUpgradeData( CardStatType.SerialTargetCount, Localization.Get("DISPLAY_NAME_STAT_SERIAL_TARGET_COUNT"), DISPLAY_VALUE_KEY_SERIAL_TARGET_COUNT, original.TargetCount, upgraded.TargetCount ) );

		return upgrade_data;
	}
}
