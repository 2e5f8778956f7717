/*
 * Turns a serial damage effect's per-level arrays into values for this card level: damage to all,
 * tower and troop targets, plus target count. The display table always includes target count and
 * adds each damage amount only when its array exists. The upgrade list compares two references and
 * records changes only when both act in the CardPlay phase.
 */
using System.Collections.Generic;


public class CardEffectReferenceSerial : CardEffectReferenceBase
{
  private const string DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_ALL  = "[SERIAL_DAMAGE_AMOUNT_ALL]";
  private const string DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TOWER= "[SERIAL_DAMAGE_AMOUNT_TOWER]";
  private const string DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TROOP= "[SERIAL_DAMAGE_AMOUNT_TROOP]";
  private const string DISPLAY_VALUE_KEY_SERIAL_TARGET_COUNT       = "[SERIAL_TARGET_COUNT]";
  private CardEffectSerial m_effect_serial;


  public CardEffectReferenceSerial(int level, CardEffectBase effect) : base(level) {}
  
  
  public CardEffectSerial EffectSerial
  {
    get
    {
      // Caches the cast on first read. If the cast gives null, the field stays null and the cast
      // runs again on the next read.
      return 
        m_effect_serial == null ?
        m_effect_serial = CardEffectBase as CardEffectSerial : 
        m_effect_serial;
    }
  }


  public int DamageAmountAll
  {
    get { return ListHelper.get_clamped_entry(EffectSerial.DamageAmountAll, Level - 1); }
  }


  public int DamageAmountTroop
  {
    get { return ListHelper.get_clamped_entry(EffectSerial.DamageAmountTroop, Level - 1); }
  }


  public int DamageAmountTower
  {
    get { return ListHelper.get_clamped_entry(EffectSerial.DamageAmountTower, Level - 1); }
  }


  public bool HasValidDamageAmountAll
  {
    get { return EffectSerial.DamageAmountAll != null && EffectSerial.DamageAmountAll.Length > 0; }
  }


  public bool HasValidDamageAmountTower
  {
    get { return EffectSerial.DamageAmountTower != null && EffectSerial.DamageAmountTower.Length > 0; }
  }


  public bool HasValidDamageAmountTroop
  {
    get { return EffectSerial.DamageAmountTroop != null && EffectSerial.DamageAmountTroop.Length > 0; }
  }

  
  public PhaseType Phase
  {
    get { return EffectSerial.Phase; }
  }


  /// <summary>
  /// The target count has no validity flag, so its array is read unconditionally.
  /// </summary>
  public int TargetCount
  {
    get { return ListHelper.get_clamped_entry(EffectSerial.TargetCount, Level - 1); }
  }


  public override Dictionary<string, string> get_display_values_table()
  {
    Dictionary<string, string> dictionary = base.get_display_values_table();
          
    if (HasValidDamageAmountAll)
    {
      dictionary[DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_ALL] = DamageAmountAll.ToString();
    }

    if (HasValidDamageAmountTower)
    {
      dictionary[DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TOWER] = DamageAmountTower.ToString();
    }

    if (HasValidDamageAmountTroop)
    {
      dictionary[DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TROOP] = DamageAmountTroop.ToString();
    }

    // This key is written even when no damage arrays exist.
    dictionary[DISPLAY_VALUE_KEY_SERIAL_TARGET_COUNT] = TargetCount.ToString();

    return dictionary;
  }


  public override List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase ability_original, CardEffectReferenceBase ability_upgraded)
  {
    List<CardUpgradeData> upgrade_data_list = base.get_upgrade_data(ability_original, ability_upgraded);
    CardEffectReferenceSerial ref_obj          = ability_original as CardEffectReferenceSerial;
    CardEffectReferenceSerial ref_obj_upgraded = ability_upgraded as CardEffectReferenceSerial;

    if (ref_obj == null || ref_obj_upgraded == null)
    {
      return upgrade_data_list;
    }

    // References in any other phase report no serial stat changes, only the base entries.
    if (ref_obj.Phase == PhaseType.CardPlay && ref_obj_upgraded.Phase == PhaseType.CardPlay)
    {
      // The validity flags come from this instance's effect, while the compared values come from
      // the two arguments.
      if (HasValidDamageAmountAll && ref_obj.DamageAmountAll != ref_obj_upgraded.DamageAmountAll)
      {
        upgrade_data_list.Add(new CardUpgradeData(CardStatType.SerialDamageAll, Localization.Get("DISPLAY_NAME_STAT_SERIAL_DAMAGE_ALL"), DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_ALL, ref_obj.DamageAmountAll, ref_obj_upgraded.DamageAmountAll));
      }

      if (HasValidDamageAmountTower && ref_obj.DamageAmountTower != ref_obj_upgraded.DamageAmountTower)
      {
        upgrade_data_list.Add(new CardUpgradeData(CardStatType.SerialDamageTower, Localization.Get("DISPLAY_NAME_STAT_SERIAL_DAMAGE_TOWER"), DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TOWER, ref_obj.DamageAmountTower, ref_obj_upgraded.DamageAmountTower));
      }

      if (HasValidDamageAmountTroop && ref_obj.DamageAmountTroop != ref_obj_upgraded.DamageAmountTroop)
      {
        upgrade_data_list.Add(new CardUpgradeData(CardStatType.SerialDamageTroop, Localization.Get("DISPLAY_NAME_STAT_SERIAL_DAMAGE_TROOP"), DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TROOP, ref_obj.DamageAmountTroop, ref_obj_upgraded.DamageAmountTroop));
      }
      
      // For example, with TargetCount [2, 3], an original at level 1 gives 2 and an upgrade at
      // level 2 gives 3. That adds an entry recording 2 to 3.
      if (ref_obj.TargetCount != ref_obj_upgraded.TargetCount)
      {
        upgrade_data_list.Add(new CardUpgradeData(CardStatType.SerialTargetCount, Localization.Get("DISPLAY_NAME_STAT_SERIAL_TARGET_COUNT"), DISPLAY_VALUE_KEY_SERIAL_TARGET_COUNT, ref_obj.TargetCount, ref_obj_upgraded.TargetCount));
      }
    }

    return upgrade_data_list;
  }
}
