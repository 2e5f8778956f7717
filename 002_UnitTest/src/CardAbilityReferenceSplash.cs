/*
 * Exposes a splash ability's per-level numbers for one card level. It casts the shared ability
 * definition to CardAbilitySplash, reads each damage array and the range at index Level - 1, and
 * publishes them as text under bracketed placeholder keys for display. When two levels are
 * compared for an upgrade, it emits one CardUpgradeData per damage value that differs. It picks
 * attack or death-rattle stat types by the phase that both levels share.
 */
using System.Collections.Generic;

public class CardAbilityReferenceSplash : CardAbilityReferenceBase
{
	const string DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_ALL   = "[SPLASH_DAMAGE_AMOUNT_ALL]";
	const string DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TOWER = "[SPLASH_DAMAGE_AMOUNT_TOWER]";
	const string DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TROOP = "[SPLASH_DAMAGE_AMOUNT_TROOP]";
	const string DISPLAY_VALUE_KEY_SPLASH_RANGE               = "[SPLASH_RANGE]";
	
	/// <summary>
	/// Cache for AbilitySplash, filled on the first successful cast.
	/// </summary>
	CardAbilitySplash m_ability_splash;
	
	
	public CardAbilityReferenceSplash(int level, CardAbilityBase ability) : base(level)
	{
		
	}
	
	public CardAbilitySplash AbilitySplash
	{
		// A failed cast stores null, so the cast is tried again on every access.
		get { return m_ability_splash ?? (m_ability_splash = CardAbilityBase as CardAbilitySplash); }
	}
	
	public int DamageAmountAll
	{
		get
		{
			// -1 stands for an absent or empty damage array, not a real damage value.
			if (!HasValidDamageAmountAll)
			{
				return -1;
			}
			
			// Level 1 reads index 0 and level 3 reads index 2, through get_clamped_entry.
			return AbilitySplash.DamageAmountAll.get_clamped_entry(Level - 1);
		}
	}
	
	public int DamageAmountTower
	{
		get
		{
			if (!HasValidDamageAmountTower)
			{
				return -1;
			}
			
			return AbilitySplash.DamageAmountTower.get_clamped_entry(Level - 1);
		}
	}
	
	public int DamageAmountTroop
	{
		get
		{
			if (!HasValidDamageAmountTroop)
			{
				return -1;
			}
			
			return AbilitySplash.DamageAmountTroop.get_clamped_entry(Level - 1);
		}
	}
	
	/// <summary>
	/// Valid means the array exists and has at least one entry. The three damage getters, the
	/// display table and the upgrade comparison all test this before reading.
	/// </summary>
	public bool HasValidDamageAmountAll
	{
		get { return AbilitySplash.DamageAmountAll != null && AbilitySplash.DamageAmountAll.Length > 0; }
	}
	
	public bool HasValidDamageAmountTower
	{
		get { return AbilitySplash.DamageAmountTower != null && AbilitySplash.DamageAmountTower.Length > 0; }
	}
	
	public bool HasValidDamageAmountTroop
	{
		get { return AbilitySplash.DamageAmountTroop != null && AbilitySplash.DamageAmountTroop.Length > 0; }
	}
	
	public int Range
	{
		// Unlike the damage getters, this has no presence check; get_display_values_table tests
		// Range for null before calling it.
		get { return AbilitySplash.Range.get_clamped_entry(Level - 1); }
	}
	
	public bool TargetRowOnly
	{
		get { return AbilitySplash.TargetRowOnly; }
	}
	
	/// <summary>
	/// Starts from the base table and adds only keys whose source data is present. For example, a
	/// splash with only a troop damage array yields [SPLASH_DAMAGE_AMOUNT_TROOP] but no ALL or
	/// TOWER entry.
	/// </summary>
	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> dict = base.get_display_values_table();
		
		if (HasValidDamageAmountAll)
		{
			dict[DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_ALL] = DamageAmountAll.ToString();
		}
		
		if (HasValidDamageAmountTower)
		{
			dict[DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TOWER] = DamageAmountTower.ToString();
		}
		
		if (HasValidDamageAmountTroop)
		{
			dict[DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TROOP] = DamageAmountTroop.ToString();
		}
		
		// Range is tested only for null, not for length.
		if (AbilitySplash.Range != null)
		{
			dict[DISPLAY_VALUE_KEY_SPLASH_RANGE] = Range.ToString();
		}
		
		return dict;
	}
	
	/// <summary>
	/// Starts from the base upgrade list and returns it unchanged unless both arguments are splash
	/// references.
	/// </summary>
	public override List<CardUpgradeData> get_upgrade_data(CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded)
	{
		var list = base.get_upgrade_data(ability_original, ability_upgraded);
		
		var original = ability_original as CardAbilityReferenceSplash;
		var upgraded = ability_upgraded as CardAbilityReferenceSplash;
		
		if (original == null || upgraded == null)
		{
			return list;
		}
		
		// Both levels must share the phase. If one is AttackDone and the other
		// UnitDeathrattleDone, or either has some other phase, no splash rows are added.
		if (original.Phase == PhaseType.AttackDone && upgraded.Phase == PhaseType.AttackDone)
		{
			// Presence is checked on this instance, while the compared values come from the two
			// arguments. A row is added only when the numbers differ: 3 at the original level and
			// 5 at the upgraded level gives a SplashDamageAmountAll row from 3 to 5.
			if (HasValidDamageAmountAll && original.DamageAmountAll != upgraded.DamageAmountAll)
			{
				list.Add(new CardUpgradeData(
					CardStatType.SplashDamageAmountAll,
					Localization.Get("DISPLAY_NAME_STAT_SPLASH_ATTACK_DAMAGE_AMOUNT_ALL"),
					DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_ALL,
					original.DamageAmountAll,
					upgraded.DamageAmountAll));
			}
			
			if (HasValidDamageAmountTower && original.DamageAmountTower != upgraded.DamageAmountTower)
			{
				list.Add(new CardUpgradeData(
					CardStatType.SplashDamageAmountTower,
					Localization.Get("DISPLAY_NAME_STAT_SPLASH_ATTACK_DAMAGE_AMOUNT_TOWER"),
					DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TOWER,
					original.DamageAmountTower,
					upgraded.DamageAmountTower));
			}
			
			if (HasValidDamageAmountTroop && original.DamageAmountTroop != upgraded.DamageAmountTroop)
			{
				list.Add(new CardUpgradeData(
					CardStatType.SplashDamageAmountTroop,
					Localization.Get("DISPLAY_NAME_STAT_SPLASH_ATTACK_DAMAGE_AMOUNT_TROOP"),
					DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TROOP,
					original.DamageAmountTroop,
					upgraded.DamageAmountTroop));
			}
		}
		else if (original.Phase == PhaseType.UnitDeathrattleDone && upgraded.Phase == PhaseType.UnitDeathrattleDone)
		{
			// Same three checks as the attack branch, tagged with death-rattle stat types and
			// display names but reusing the same placeholder keys.
			if (HasValidDamageAmountAll && original.DamageAmountAll != upgraded.DamageAmountAll)
			{
				list.Add(new CardUpgradeData(
					CardStatType.SplashDeathRattleDamageAmountAll,
					Localization.Get("DISPLAY_NAME_STAT_SPLASH_DEATH_RATTLE_DAMAGE_AMOUNT_ALL"),
					DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_ALL,
					original.DamageAmountAll,
					upgraded.DamageAmountAll));
			}
			
			if (HasValidDamageAmountTower && original.DamageAmountTower != upgraded.DamageAmountTower)
			{
				list.Add(new CardUpgradeData(
					CardStatType.SplashDeathRattleDamageAmountTower,
					Localization.Get("DISPLAY_NAME_STAT_SPLASH_DEATH_RATTLE_DAMAGE_AMOUNT_TOWER"),
					DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TOWER,
					original.DamageAmountTower,
					upgraded.DamageAmountTower));
			}
			
			if (HasValidDamageAmountTroop && original.DamageAmountTroop != upgraded.DamageAmountTroop)
			{
				list.Add(new CardUpgradeData(
					CardStatType.SplashDeathRattleDamageAmountTroop,
					Localization.Get("DISPLAY_NAME_STAT_SPLASH_DEATH_RATTLE_DAMAGE_AMOUNT_TROOP"),
					DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TROOP,
					original.DamageAmountTroop,
					upgraded.DamageAmountTroop));
			}
		}
		
		return list;
	}
}
