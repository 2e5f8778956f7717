/*
 * Exposes a damage effect at one card level and turns it into display values and upgrade rows. The
 * amounts and the range come from the per-level arrays at index Level - 1. The HasValid checks
 * decide which amounts are shown or compared. get_upgrade_data compares two damage references and
 * emits a row for each amount that changes. It skips tower and troop rows that only repeat the all
 * value.
 */
using System.Collections.Generic;

/**
現在: `phase` `range` `target_type` 		
					`all` *流用のみです
					damage {
									`damage_amount` {
										 `all`
											`tower`
											`troop`
										}
					}
 */

public class CardEffectReferenceDamage : CardEffectReferenceBase
{
	//--------------------------------------------------------------------------------

	private const string DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL = "[DAMAGE_AMOUNT_ALL]";
	/// <summary>
	/// The display table stores values under these keys, and the same keys are handed to
	/// CardUpgradeData.
	/// </summary>
	private const string DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TOWER = "[DAMAGE_AMOUNT_TOWER]";
	private const string DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TROOP = "[DAMAGE_AMOUNT_TROOP]";
	private const string DISPLAY_VALUE_KEY_DAMAGE_RANGE = "[DAMAGE_RANGE]";

	//--------------------------------------------------------------------------------
	// field

	private CardEffectDamage m_effect_damage;

	//--------------------------------------------------------------------------------

	public CardEffectReferenceDamage(int level, CardEffectBase effect) : base(level)
	{
	}

	//--------------------------------------------------------------------------------
	// property

	public CardEffectDamage EffectDamage
	{
		// Casts once and caches a non-null result. The value is null until create assigns
		// CardEffectBase, and until then the properties below that read EffectDamage cannot be
		// used.
		get
		{
			if (m_effect_damage == null)
			{
				m_effect_damage = CardEffectBase as CardEffectDamage;
			}

			return m_effect_damage;
		}
	}

	/// <summary>
	/// Passes Level - 1, so level 1 reads entry 0 of DamageAmountAll. What an out-of-range or empty
	/// array yields is decided by get_clamped_entry.
	/// </summary>
	public int DamageAmountAll
	{
		get
		{
			return ListHelper.get_clamped_entry(EffectDamage.DamageAmountAll, Level - 1);
		}
	}

	public int DamageAmountTroop
	{
		get
		{
			return ListHelper.get_clamped_entry(EffectDamage.DamageAmountTroop, Level - 1); 
		}
	}

	public int DamageAmountTower
	{
		get
		{
			return ListHelper.get_clamped_entry(EffectDamage.DamageAmountTower, Level - 1);
		}
	}

	/// <summary>
	/// True only for a non-null, non-empty array. It gates both the display table entry and the
	/// upgrade row.
	/// </summary>
	public bool HasValidDamageAmountAll
	{
		get
		{
			return EffectDamage.DamageAmountAll != null && EffectDamage.DamageAmountAll.Length > 0;
		}
	}

	public bool HasValidDamageAmountTower
	{
		get
		{
			return EffectDamage.DamageAmountTower != null && EffectDamage.DamageAmountTower.Length > 0;
		}
	}

	public bool HasValidDamageAmountTroop
	{
		get
		{
			return EffectDamage.DamageAmountTroop != null && EffectDamage.DamageAmountTroop.Length > 0;
		}
	}

	public PhaseType Phase
	{
		get
		{
			return EffectDamage.Phase;
		}
	}

	/// <summary>
	/// Uses the same Level - 1 indexing as the amounts, applied to the range array.
	/// </summary>
	public int Range
	{
		get
		{
			return ListHelper.get_clamped_entry(EffectDamage.Range, Level - 1);
		}
	}

	public TargetType TargetType
	{
		get
		{
			return EffectDamage.TargetType;
		}
	}
	
	//--------------------------------------------------------------------------------
	// other methods

	public override Dictionary<string, string> get_display_values_table()
	{
		// Starts from the base's new empty table.
		var values = base.get_display_values_table();

		if (HasValidDamageAmountAll)
		{
			values[DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL] = DamageAmountAll.ToString();
		}

		if (HasValidDamageAmountTower)
		{
			values[DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TOWER] = DamageAmountTower.ToString();
		}

		if (HasValidDamageAmountTroop)
		{
			values[DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TROOP] = DamageAmountTroop.ToString();
		}
		
		// The range is added whenever its array is non-null, even if it is empty. The amounts, by
		// contrast, need at least one entry.
		if (EffectDamage.Range != null)
		{
			values[DISPLAY_VALUE_KEY_DAMAGE_RANGE] = Range.ToString();
		}

		return values;
	}

	public override List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase effect_original, CardEffectReferenceBase effect_upgraded)
	{
		// The HasValid checks below read this instance's effect, not the effects of original or
		// upgraded.
		List<CardUpgradeData> upgrade_data = base.get_upgrade_data(effect_original, effect_upgraded);

		CardEffectReferenceDamage original = effect_original as CardEffectReferenceDamage;
		CardEffectReferenceDamage upgraded = effect_upgraded as CardEffectReferenceDamage;

		// If either argument is not a damage reference, the base's empty list is returned.
		if (original == null || upgraded == null)
		{
			return upgrade_data;
		}

		// 文章「ダメージ」を使用
		if (HasValidDamageAmountAll && original.DamageAmountAll != upgraded.DamageAmountAll)
		{
			upgrade_data.Add(new CardUpgradeData(
				CardStatType.DamageDamageAmountAll,
				Localization.Get("DISPLAY_NAME_STAT_DAMAGE_DAMAGE_AMOUNT_ALL"),
				DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL,
				original.DamageAmountAll,
				upgraded.DamageAmountAll));
		}

		// A tower row needs a change between the two levels and a tower value that differs from
		// the all value at both levels. Example: original all 10, tower 20 and upgraded all 12,
		// tower 25 give a row. If the original tower were 10, it would equal the original all and
		// be skipped.
		if (HasValidDamageAmountTower && original.DamageAmountTower != upgraded.DamageAmountTower
			    && original.DamageAmountTower != original.DamageAmountAll
					&& upgraded.DamageAmountTower != upgraded.DamageAmountAll)
		{
			upgrade_data.Add(new CardUpgradeData(
				CardStatType.DamageDamageAmountTower,
				Localization.Get("DISPLAY_NAME_STAT_DAMAGE_DAMAGE_AMOUNT_TOWER"),
				DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TOWER,
				original.DamageAmountTower,
				upgraded.DamageAmountTower));
		}

		// The same rule applies to troop: a troop value equal to the all value at either level is
		// left to the all row.
		if (HasValidDamageAmountTroop && original.DamageAmountTroop != upgraded.DamageAmountTroop
				&& original.DamageAmountTroop != original.DamageAmountAll
				&& upgraded.DamageAmountTroop != upgraded.DamageAmountAll)
		{
			upgrade_data.Add(new CardUpgradeData(
				CardStatType.DamageDamageAmountTroop,
				Localization.Get("DISPLAY_NAME_STAT_DAMAGE_DAMAGE_AMOUNT_TROOP"),
				DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TROOP,
				original.DamageAmountTroop,
				upgraded.DamageAmountTroop));
		}
		
		return upgrade_data;
	}
}
