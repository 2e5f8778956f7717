/// <summary>
/// Turns a splash effect's per-level arrays into values for this card level: damage to all, tower
/// and troop targets, plus splash range. Target type and the row-only flag are passed straight
/// through from the effect. The display table always includes range and adds each damage amount
/// only when its array exists. The upgrade list records each damage amount that differs between an
/// original and an upgraded reference.
/// </summary>
public class CardEffectReferenceSplash : CardEffectReferenceBase
{
  private const string DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_ALL   = "[SPLASH_DAMAGE_AMOUNT_ALL]";
  private const string DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TOWER = "[SPLASH_DAMAGE_AMOUNT_TOWER]";
  private const string DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TROOP = "[SPLASH_DAMAGE_AMOUNT_TROOP]";
  private const string DISPLAY_VALUE_KEY_SPLASH_RANGE               = "[SPLASH_RANGE]";
  private CardEffectSplash m_effect_splash;


  public CardEffectReferenceSplash(int level, CardEffectBase effect) : base(level) {}


  public CardEffectSplash EffectSplash
  {
    get
    {
      // Caches the cast on first read. If the cast gives null, the field stays null and the cast
      // runs again on the next read.
      return 
        m_effect_splash == null ?
        m_effect_splash = CardEffectBase as CardEffectSplash : 
        m_effect_splash;
    }
  }


  public int DamageAmountAll
  {
    // Returns -1 when the array is null or empty instead of indexing it. With DamageAmountAll [40,
    // 55] at Level 2, it returns 55.
    get { return HasValidDamageAmountAll ? ListHelper.get_clamped_entry(EffectSplash.DamageAmountAll, Level - 1) : -1; }
  }


  public int DamageAmountTower
  {
    get { return HasValidDamageAmountTower ? ListHelper.get_clamped_entry(EffectSplash.DamageAmountTower, Level - 1) : -1; }
  }


  public int DamageAmountTroop
  {
    get { return HasValidDamageAmountTroop ? ListHelper.get_clamped_entry(EffectSplash.DamageAmountTroop, Level - 1) : -1; }
  }

  
  public bool HasValidDamageAmountAll
  {
    get { return EffectSplash.DamageAmountAll != null && EffectSplash.DamageAmountAll.Length > 0; }
  }


  public bool HasValidDamageAmountTower
  {
    get { return EffectSplash.DamageAmountTower != null && EffectSplash.DamageAmountTower.Length > 0; }
  }


  public bool HasValidDamageAmountTroop
  {
    get { return EffectSplash.DamageAmountTroop != null && EffectSplash.DamageAmountTroop.Length > 0; }
  }


  public int Range
  {
    // Range has no validity check, unlike the damage amounts, so it is always indexed.
    get { return ListHelper.get_clamped_entry(EffectSplash.Range, Level - 1); }
  }
  

  public TargetType TargetType
  {
    get { return EffectSplash.TargetType; }
  }


  public bool TargetRowOnly
  {
    get { return EffectSplash.TargetRowOnly; }
  }
  

  public override System.Collections.Generic.Dictionary<string, string> get_display_values_table()
  {
    System.Collections.Generic.Dictionary<string, string> dictionary = base.get_display_values_table();
          
    if (HasValidDamageAmountAll)
    {
      dictionary[DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_ALL] = DamageAmountAll.ToString();
    }

    if (HasValidDamageAmountTower)
    {
      dictionary[DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TOWER] = DamageAmountTower.ToString();
    }

    if (HasValidDamageAmountTroop)
    {
      dictionary[DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TROOP] = DamageAmountTroop.ToString();
    }

    // The range key is written even when no damage arrays are present.
    dictionary[DISPLAY_VALUE_KEY_SPLASH_RANGE] = Range.ToString();

    return dictionary;
  }


  public override System.Collections.Generic.List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase effect_original, CardEffectReferenceBase effect_upgraded)
  {
    System.Collections.Generic.List<CardUpgradeData> upgrade_data_list = base.get_upgrade_data(effect_original, effect_upgraded);
    CardEffectReferenceSplash ref_obj          = effect_original as CardEffectReferenceSplash;
    CardEffectReferenceSplash ref_obj_upgraded = effect_upgraded as CardEffectReferenceSplash;

    if (ref_obj == null || ref_obj_upgraded == null)
    {
      return upgrade_data_list;
    }

    // The validity check reads this instance's effect. An argument whose own array is missing
    // contributes its -1 sentinel to the comparison.
    if (HasValidDamageAmountAll && ref_obj.DamageAmountAll != ref_obj_upgraded.DamageAmountAll)
    {
      upgrade_data_list.Add(new CardUpgradeData(CardStatType.SplashDamageAmountAll, Localization.Get("DISPLAY_NAME_STAT_SPLASH_DAMAGE_AMOUNT_ALL"), DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_ALL, ref_obj.DamageAmountAll, ref_obj_upgraded.DamageAmountAll));
    }

    if (HasValidDamageAmountTower && ref_obj.DamageAmountTower != ref_obj_upgraded.DamageAmountTower)
    {
      upgrade_data_list.Add(new CardUpgradeData(CardStatType.SplashDamageAmountTower, Localization.Get("DISPLAY_NAME_STAT_SPLASH_DAMAGE_AMOUNT_TOWER"), DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TOWER, ref_obj.DamageAmountTower, ref_obj_upgraded.DamageAmountTower));
    }

    if (HasValidDamageAmountTroop && ref_obj.DamageAmountTroop != ref_obj_upgraded.DamageAmountTroop)
    {
      upgrade_data_list.Add(new CardUpgradeData(CardStatType.SplashDamageAmountTroop, Localization.Get("DISPLAY_NAME_STAT_SPLASH_DAMAGE_AMOUNT_TROOP"), DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TROOP, ref_obj.DamageAmountTroop, ref_obj_upgraded.DamageAmountTroop));
    }

    return upgrade_data_list;
  }
}
