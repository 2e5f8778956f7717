/*
 * Turns a property-modifying effect's per-level arrays into values for this card level: attack
 * damage change, duration and move count. The display table always shows duration. It shows attack
 * damage as a magnitude and move count only when their arrays are present. The upgrade list
 * records a change in attack damage, labelled as a buff or debuff from the effect's modify type.
 */
using System;
using UnityEngine;


public class CardEffectReferenceModifyProperty : CardEffectReferenceBase
{
  private const string DISPLAY_VALUE_KEY_MODIFY_AMOUNT_ATTACK_DAMAGE = "[MODIFY_AMOUNT_ATTACK_DAMAGE]";
  private const string DISPLAY_VALUE_KEY_MODIFY_AMOUNT_DURATION      = "[MODIFY_AMOUNT_DURATION]";
  private const string DISPLAY_VALUE_KEY_MODIFY_AMOUNT_MOVE_RANGE    = "[MODIFY_AMOUNT_MOVE_RANGE]";
  private CardEffectModifyProperty m_effect_modify_property;


  public CardEffectReferenceModifyProperty(int level, CardEffectBase effect) : base(level) {}


  public CardEffectModifyProperty EffectModifyProperty
  {
    get
    {
      // Caches the cast on first read. If the cast gives null, the field stays null and the cast
      // runs again on the next read.
      return 
        m_effect_modify_property == null ?
        m_effect_modify_property = CardEffectBase as CardEffectModifyProperty : 
        m_effect_modify_property;
    }
  }

  
  public int AttackDamage
  {
    get { return ListHelper.get_clamped_entry(EffectModifyProperty.AttackDamage, Level - 1); }
  }


  /// <summary>
  /// No validity flag guards this array. It is read whenever the display table is built.
  /// </summary>
  public int Duration
  {
    get { return ListHelper.get_clamped_entry(EffectModifyProperty.Duration, Level - 1); }
  }


  public int MoveCount
  {
    get { return ListHelper.get_clamped_entry(EffectModifyProperty.MoveCount, Level - 1); }
  }


  public bool HasValidAttackDamage
  {
    get { return EffectModifyProperty.AttackDamage != null && EffectModifyProperty.AttackDamage.Length > 0; }
  }


  public bool HasValidMoveCount
  {
    get { return EffectModifyProperty.MoveCount != null && EffectModifyProperty.MoveCount.Length > 0; }
  }
  

  public override System.Collections.Generic.Dictionary<string, string> get_display_values_table()
  {
    System.Collections.Generic.Dictionary<string, string> dictionary = base.get_display_values_table();
          
    if (HasValidAttackDamage)
    {
      // The sign is dropped for display, so an attack damage of -3 on a debuff shows as "3".
      dictionary[DISPLAY_VALUE_KEY_MODIFY_AMOUNT_ATTACK_DAMAGE] = Mathf.Abs(AttackDamage).ToString();
    }

    if (HasValidMoveCount)
    {
      // The move count value is stored under the MOVE_RANGE key.
      dictionary[DISPLAY_VALUE_KEY_MODIFY_AMOUNT_MOVE_RANGE] = MoveCount.ToString();
    }

    dictionary[DISPLAY_VALUE_KEY_MODIFY_AMOUNT_DURATION] = Duration.ToString();

    return dictionary;
  }


  public override System.Collections.Generic.List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase effect_original, CardEffectReferenceBase effect_upgraded)
  {
    System.Collections.Generic.List<CardUpgradeData> upgrade_data_list = base.get_upgrade_data(effect_original, effect_upgraded);
    CardEffectReferenceModifyProperty ref_obj          = effect_original as CardEffectReferenceModifyProperty;
    CardEffectReferenceModifyProperty ref_obj_upgraded = effect_upgraded as CardEffectReferenceModifyProperty;

    if (ref_obj == null || ref_obj_upgraded == null)
    {
      return upgrade_data_list;
    }

    if (HasValidAttackDamage && ref_obj.AttackDamage != ref_obj_upgraded.AttackDamage)
    {
      CardStatType  stat_type;
      string        display_name;


      // The modify type picks the stat type and label. Any type other than Buff or Debuff yields
      // CardStatType.Invalid and a null display name, and the entry is still added.
      switch (EffectModifyProperty.ModifyType)
      {
        case CardEffectModifyType.Buff:
        {
          stat_type       = CardStatType.ModifyAttackDamageBuff;
          display_name    = Localization.Get("DISPLAY_NAME_STAT_MODIFY_ATTACK_DAMAGE_BUFF");
        } break;

        case CardEffectModifyType.Debuff:
        {
          stat_type       = CardStatType.ModifyAttackDamageDebuff;
          display_name    = Localization.Get("DISPLAY_NAME_STAT_MODIFY_ATTACK_DAMAGE_DEBUFF");
        } break;

        default:
        {
          stat_type       = CardStatType.Invalid;
          display_name    = null;
        }break;
      }

      // Both values are stored as magnitudes, matching the display table. A debuff going from -2
      // to -4 is recorded as 2 to 4.
      upgrade_data_list.Add(new CardUpgradeData(stat_type, display_name, DISPLAY_VALUE_KEY_MODIFY_AMOUNT_ATTACK_DAMAGE, Math.Abs(ref_obj.AttackDamage), Math.Abs(ref_obj_upgraded.AttackDamage)));
    }

    return upgrade_data_list;
  }
}
