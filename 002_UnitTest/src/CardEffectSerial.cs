/*
 * Parses a serial damage effect from a loosely typed dictionary. It reads the phase, a per-level
 * target count array, and per-level damage arrays for all, tower and troop targets. Properties
 * stay at their defaults when a required key is missing or the damage_amount value is not a
 * dictionary.
 */
using System.Collections;
using System.Collections.Generic;


public class CardEffectSerial : CardEffectBase 
{
  private const string KEY_ALL                = "all";
  private const string KEY_DAMAGE_AMOUNT      = "damage_amount";
  private const string KEY_PHASE              = "phase";
  private const string KEY_TARGET_COUNT       = "target_count";
  private const string KEY_TOWER              = "tower";
  private const string KEY_TROOP              = "troop";


  public CardEffectSerial(IDictionary data) : base(data)
  {
    // Both damage_amount and target_count must be present. Otherwise Phase keeps its default and
    // every array stays null.
    if (!DictHelper.contains_all_keys(data, KEY_DAMAGE_AMOUNT, KEY_TARGET_COUNT))
    {
      return;
    }

    Phase        = CardManager.get_phase_type(data[KEY_PHASE] as string);
    TargetCount  = ListHelper.to_array_int(data[KEY_TARGET_COUNT] as IList);
    IDictionary damage_amount = data[KEY_DAMAGE_AMOUNT] as IDictionary;

    if (damage_amount == null)
    {
      // The target count and phase are already set here. The damage arrays stay null, so the
      // reference class reports them as invalid.
      return;
    }

    // Damage arrays go through a separate conversion from the int conversion used for target
    // count.
    DamageAmountAll  = ListHelper.to_serial_damage_array(damage_amount[KEY_ALL] as IList);
    DamageAmountTower= ListHelper.to_serial_damage_array(damage_amount[KEY_TOWER] as IList);
    DamageAmountTroop= ListHelper.to_serial_damage_array(damage_amount[KEY_TROOP] as IList);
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


  public PhaseType Phase
  {
    get;
    private set;
  }


  public int[] TargetCount
  {
    get;
    private set;
  }
}
