/*
 * Parses a splash effect from a loosely typed dictionary: damage factor, target type, per-level
 * range, a row-only flag and per-level damage arrays for all, tower and troop targets. Target type
 * and range are required. Without them, every property keeps its default.
 */
using System;
using System.Collections;
using System.Collections.Generic;


public class CardEffectSplash: CardEffectBase
{
  private const string KEY_ALL                = "all";
  private const string KEY_DAMAGE_AMOUNT      = "damage_amount";
  private const string KEY_DAMAGE_FACTOR      = "damage_factor";
  private const string KEY_RANGE              = "range";
  private const string KEY_TARGET_TYPE        = "target_type";
  private const string KEY_TARGET_ROW_ONLY    = "target_row_only";
  private const string KEY_TOWER              = "tower";
  private const string KEY_TROOP              = "troop";


  public CardEffectSplash(IDictionary data) : base(data)
  {
    if (!DictHelper.contains_all_keys(data, KEY_TARGET_TYPE, KEY_RANGE))
    {
      return;
    }

    float damage_factor = 0.0f;

    // A missing or unreadable damage_factor falls back to 1.0.
    if (!DictHelper.try_get_float(data, KEY_DAMAGE_FACTOR, out damage_factor))
    {
      damage_factor = 1.0f;
    }

    DamageFactor = damage_factor;
    // The string is parsed by name into TargetTypeServer, then converted to TargetType through its
    // integer value. The two enums must therefore share numeric values. Enum.Parse throws on a
    // name that is not defined.
    TargetType = (TargetType)(int)Enum.Parse(typeof(TargetTypeServer), data[KEY_TARGET_TYPE] as string);
    Range      = ListHelper.to_array_int(data[KEY_RANGE] as IList);
    // Convert.ToBoolean returns false for a null value, so a missing target_row_only flag reads as
    // false.
    TargetRowOnly = Convert.ToBoolean(data[KEY_TARGET_ROW_ONLY]);
    IDictionary damage_amount = data[KEY_DAMAGE_AMOUNT] as IDictionary;

    if (damage_amount == null)
    {
      // If damage_amount is not a dictionary, the damage arrays stay null and their validity flags
      // in the reference class are false.
      return;
    }

    DamageAmountAll  = ListHelper.to_array_int(damage_amount[KEY_ALL] as IList);
    DamageAmountTower= ListHelper.to_array_int(damage_amount[KEY_TOWER] as IList);
    DamageAmountTroop= ListHelper.to_array_int(damage_amount[KEY_TROOP] as IList);
  }

  
  public int[] DamageAmountAll
  {
    get;
    private set;
  }


  public int[] DamageAmountTower
  {
    get;
    private set;
  }


  public int[] DamageAmountTroop
  {
    get;
    private set;
  }


  public float DamageFactor
  {
    get;
    private set;
  }


  public int[] Range
  {
    get;
    private set;
  }
  

  public TargetType TargetType
  {
    get;
    private set;
  }


  public bool TargetRowOnly
  {
    get;
    private set;
  }
}
