/// <summary>
/// Turns a heal effect's per-level arrays into values for this card level, and feeds two consumers.
/// The display table fills bracketed placeholder keys with the current level's heal amounts and
/// range. The upgrade list compares an original and an upgraded reference and records each heal
/// amount that changes. Both consumers first build on the base class result and only add entries. A
/// stat is skipped when its array on this instance's effect is null or empty, so a card whose data
/// has no tower heal never gets that key.
/// </summary>
public class CardEffectReferenceHeal : CardEffectReferenceBase
{
  private const string DISPLAY_VALUE_KEY_HEAL_AMOUNT_ALL   = "[HEAL_AMOUNT_ALL]";
  private const string DISPLAY_VALUE_KEY_HEAL_AMOUNT_TOWER = "[HEAL_AMOUNT_TOWER]";
  private const string DISPLAY_VALUE_KEY_HEAL_AMOUNT_TROOP = "[HEAL_AMOUNT_TROOP]";
  private const string DISPLAY_VALUE_KEY_HEAL_RANGE        = "[HEAL_RANGE]";
  /// <summary>
  /// Holds the effect cast to its heal type. It is filled lazily by EffectHeal.
  /// </summary>
  private CardEffectHeal m_effect_heal;


  public CardEffectReferenceHeal(int level, CardEffectBase effect) : base(level) {}


  public CardEffectHeal EffectHeal
  {
    get
    {
      // Caches the cast on first read. If the cast gives null, the field stays null and the cast
      // runs again on the next read.
      return 
        m_effect_heal == null ?
        m_effect_heal = CardEffectBase as CardEffectHeal : 
        m_effect_heal;
    }
  }

  
  public int HealAmountAll
  {
    // Arrays are indexed from zero and levels from one. At Level 3 with HealAmountAll [10, 15,
    // 20], this reads index 2 and returns 20.
    get { return ListHelper.get_clamped_entry(EffectHeal.HealAmountAll, Level - 1); }
  }


  public int HealAmountTower
  {
    get { return ListHelper.get_clamped_entry(EffectHeal.HealAmountTower, Level - 1); }
  }


  public int HealAmountTroop
  {
    get { return ListHelper.get_clamped_entry(EffectHeal.HealAmountTroop, Level - 1); }
  }


  public int HealRange
  {
    get { return ListHelper.get_clamped_entry(EffectHeal.HealRange, Level - 1); }
  }


  /// <summary>
  /// Callers check this before reading HealAmountAll, so a missing or empty array never reaches the
  /// indexed lookup.
  /// </summary>
  public bool HasValidHealAmountAll
  {
    get { return EffectHeal.HealAmountAll != null && EffectHeal.HealAmountAll.Length > 0; }
  }


  public bool HasValidHealAmountTower
  {
    get { return EffectHeal.HealAmountTower != null && EffectHeal.HealAmountTower.Length > 0; }
  }


  public bool HasValidHealAmountTroop
  {
    get { return EffectHeal.HealAmountTroop != null && EffectHeal.HealAmountTroop.Length > 0; }
  }


  public bool HasValidHealRange
  {
    get { return EffectHeal.HealRange != null && EffectHeal.HealRange.Length > 0; }
  }

  
  public override System.Collections.Generic.Dictionary<string, string> get_display_values_table()
  {
    System.Collections.Generic.Dictionary<string, string> dictionary = base.get_display_values_table();
          
    // Each key is written only when its array exists. A template that uses a skipped key gets no
    // value for it from this table.
    if (HasValidHealAmountAll)
    {
      dictionary[DISPLAY_VALUE_KEY_HEAL_AMOUNT_ALL] = HealAmountAll.ToString();
    }

    if (HasValidHealAmountTower)
    {
      dictionary[DISPLAY_VALUE_KEY_HEAL_AMOUNT_TOWER] = HealAmountTower.ToString();
    }

    if (HasValidHealAmountTroop)
    {
      dictionary[DISPLAY_VALUE_KEY_HEAL_AMOUNT_TROOP] = HealAmountTroop.ToString();
    }

    if (HasValidHealRange)
    {
      dictionary[DISPLAY_VALUE_KEY_HEAL_RANGE] = HealRange.ToString();
    }

    return dictionary;
  }


  /// <summary>
  /// Only the three heal amounts are compared here. Entries from the base class come first in the
  /// list.
  /// </summary>
  public override System.Collections.Generic.List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase effect_original, CardEffectReferenceBase effect_upgraded)
  {
    System.Collections.Generic.List<CardUpgradeData> upgrade_data_list = base.get_upgrade_data(effect_original, effect_upgraded);
    CardEffectReferenceHeal ref_obj          = effect_original as CardEffectReferenceHeal;
    CardEffectReferenceHeal ref_obj_upgraded = effect_upgraded as CardEffectReferenceHeal;

    // A reference of another effect type contributes nothing beyond the base entries.
    if (ref_obj == null || ref_obj_upgraded == null)
    {
      return upgrade_data_list;
    }

    // The validity check reads this instance's effect, not either argument's. The values compared
    // come from the two arguments at their own levels.
    if (HasValidHealAmountAll && ref_obj.HealAmountAll != ref_obj_upgraded.HealAmountAll)
    {
      upgrade_data_list.Add(new CardUpgradeData(CardStatType.HealAmountAll, Localization.Get("DISPLAY_NAME_STAT_HEAL_AMOUNT_ALL"), DISPLAY_VALUE_KEY_HEAL_AMOUNT_ALL, ref_obj.HealAmountAll, ref_obj_upgraded.HealAmountAll));
    }

    if (HasValidHealAmountTower && ref_obj.HealAmountTower != ref_obj_upgraded.HealAmountTower)
    {
      upgrade_data_list.Add(new CardUpgradeData(CardStatType.HealAmountTower, Localization.Get("DISPLAY_NAME_STAT_HEAL_AMOUNT_TOWER"), DISPLAY_VALUE_KEY_HEAL_AMOUNT_TOWER, ref_obj.HealAmountTower, ref_obj_upgraded.HealAmountTower));
    }

    if (HasValidHealAmountTroop && ref_obj.HealAmountTroop != ref_obj_upgraded.HealAmountTroop)
    {
      upgrade_data_list.Add(new CardUpgradeData(CardStatType.HealAmountTroop, Localization.Get("DISPLAY_NAME_STAT_HEAL_AMOUNT_TROOP"), DISPLAY_VALUE_KEY_HEAL_AMOUNT_TROOP, ref_obj.HealAmountTroop, ref_obj_upgraded.HealAmountTroop));
    }

    return upgrade_data_list;
  }
}
