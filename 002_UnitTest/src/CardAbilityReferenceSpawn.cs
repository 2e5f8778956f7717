/*
 * Wraps a spawn ability at a card level and picks the unit reference for that level. The spawned
 * unit's attack, attack range, HP and move range go into the display table. Those stats come from
 * the card manager's unit reference for that unit. get_upgrade_data reports a change in the
 * spawned unit's card level when both levels spawn the same base unit.
 */
using System.Collections.Generic;

public class CardAbilityReferenceSpawn : CardAbilityReferenceBase
{
	/// <summary>
	/// Format strings whose {0} is filled with SpawnedUnitIndex, giving keys such as
	/// [SPAWNED_UNIT_0_HP].
	/// </summary>
	private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_ALL		= "[SPAWNED_UNIT_{0}_ATTACK_ALL]";
	private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_RANGE	= "[SPAWNED_UNIT_{0}_ATTACK_RANGE]";
	private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_HP				= "[SPAWNED_UNIT_{0}_HP]";
	private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_MOVE_RANGE		= "[SPAWNED_UNIT_{0}_MOVE_RANGE]";

	private CardAbilitySpawn m_ability_spawn;

	public CardAbilityReferenceSpawn( int level, CardAbilityBase ability )
	: base( level ) { }

	public CardAbilitySpawn AbilitySpawn
	{
		get
		{
			// The cast result is cached once it is non-null; a null result is retried on each
			// read.
			if ( m_ability_spawn == null )
				m_ability_spawn = CardAbilityBase as CardAbilitySpawn;

			return m_ability_spawn;
		}
	}

	public CardReferenceData SpawnedUnit
	{
		// The unit reference at index Level - 1 of the spawned unit list, so a level 1 card reads
		// the first one.
		get { return ListHelper.get_clamped_entry( AbilitySpawn.SpawnedUnits, Level - 1 ); }
	}

	/// <summary>
	/// Always 0, so every key this class builds uses slot 0.
	/// </summary>
	public int SpawnedUnitIndex
	{
		get { return 0; }
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		// If the lookup does not yield a CardReferenceUnit, the base table is returned with no
		// spawn keys added.
		CardReferenceUnit card_reference_unit = Main.CardManager.get_card_reference( SpawnedUnit ) as CardReferenceUnit;

		if ( card_reference_unit == null )
			return display_values_table;

		string attack_all_base		= string.Format( DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_ALL,		SpawnedUnitIndex );
		string attack_range_base	= string.Format( DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_RANGE,	SpawnedUnitIndex );
		string hp_base				= string.Format( DISPLAY_VALUE_KEY_SPAWNED_UNIT_HP,				SpawnedUnitIndex );
		string move_range_base		= string.Format( DISPLAY_VALUE_KEY_SPAWNED_UNIT_MOVE_RANGE,		SpawnedUnitIndex );

		display_values_table[attack_all_base		] = card_reference_unit.AttackDamageAll.ToString();
		display_values_table[attack_range_base		] = card_reference_unit.AttackRange.ToString();
		display_values_table[hp_base				] = card_reference_unit.HP.ToString();
		display_values_table[move_range_base		] = card_reference_unit.MoveRange.ToString();

		return display_values_table;
	}

	public override List<CardUpgradeData> get_upgrade_data( CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded )
	{
		List<CardUpgradeData> upgrade_data = base.get_upgrade_data( ability_original, ability_upgraded );

		CardAbilityReferenceSpawn original = ability_original as CardAbilityReferenceSpawn;
		CardAbilityReferenceSpawn upgraded = ability_upgraded as CardAbilityReferenceSpawn;

		if ( original == null || upgraded == null )
			return upgrade_data;

		// A row is added only when both levels spawn the same base ID at different card levels,
		// for example that unit at level 1 against level 2. The row uses the HP key for slot 0.
		if ( original.SpawnedUnit.BaseID == upgraded.SpawnedUnit.BaseID )
			if ( original.SpawnedUnit.CardLevel != upgraded.SpawnedUnit.CardLevel )
				upgrade_data.Add( new CardUpgradeData( CardStatType.SpawnUnitLevelDeathrattle, Localization.Get("DISPLAY_NAME_STAT_SPAWN_UNIT_LEVEL"), string.Format( DISPLAY_VALUE_KEY_SPAWNED_UNIT_HP, 0 ), original.SpawnedUnit.CardLevel, upgraded.SpawnedUnit.CardLevel ) );

		return upgrade_data;
	}
}
