/*
 * Turns a spawn effect into display and upgrade data about the unit it creates at this card level.
 * The spawned unit's card data is chosen from the effect's list by level. For display, that data
 * is resolved through the card manager into a unit reference, whose attack, range, HP and move
 * range fill indexed placeholder keys. For upgrades, a level change of the same unit between two
 * references is recorded.
 */
using System.Collections.Generic;


public class CardEffectReferenceSpawn : CardEffectReferenceBase
{
  private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_ALL = "[SPAWNED_UNIT_{0}_ATTACK_ALL]";
  private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_RANGE = "[SPAWNED_UNIT_{0}_ATTACK_RANGE]";
  private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_HP = "[SPAWNED_UNIT_{0}_HP]";
  private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_MOVE_RANGE = "[SPAWNED_UNIT_{0}_MOVE_RANGE]";
  private CardEffectSpawn m_effect_spawn;


  public CardEffectReferenceSpawn(int level, CardEffectBase effect) : base(level) {}


  public CardEffectSpawn EffectSpawn
  {
    get
    {
      // Caches the cast on first read. If the cast gives null, the field stays null and the cast
      // runs again on the next read.
      return 
        m_effect_spawn == null ?
        m_effect_spawn = CardEffectBase as CardEffectSpawn : 
        m_effect_spawn;
    }
  }
  

  public CardReferenceData SpawnedUnit
  {
    // Uses the same level-to-index mapping as the stat arrays: level 1 picks the first spawn
    // entry.
    get { return ListHelper.get_clamped_entry(EffectSpawn.SpawnedUnits, Level - 1); }
  }


  public int SpawnedUnitIndex
  {
    // Fixed at 0, so every key is formatted with unit index 0, for example "[SPAWNED_UNIT_0_HP]".
    get { return 0; }
  }
  

  public override System.Collections.Generic.Dictionary<string, string> get_display_values_table()
  {
    System.Collections.Generic.Dictionary<string, string> dictionary = base.get_display_values_table();
    CardReferenceUnit ref_unit = Main.CardManager.get_card_reference(SpawnedUnit) as CardReferenceUnit;

    // When the lookup does not produce a unit reference, none of the spawned unit keys are
    // written.
    if (ref_unit == null)
    {
      return dictionary;
    }

    string attack_all_key     = string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_ALL, SpawnedUnitIndex);
    string attack_range_key   = string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_RANGE, SpawnedUnitIndex);
    string hp_key             = string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_HP, SpawnedUnitIndex);
    string move_range_key     = string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_MOVE_RANGE, SpawnedUnitIndex);

    dictionary[attack_all_key]    = ref_unit.AttackDamageAll.ToString();
    dictionary[attack_range_key]  = ref_unit.AttackRange.ToString();
    dictionary[hp_key]            = ref_unit.HP.ToString();
    dictionary[move_range_key]    = ref_unit.MoveRange.ToString();

    return dictionary;
  }


  public override List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase effect_original, CardEffectReferenceBase effect_upgraded)
  {
    List<CardUpgradeData> upgrade_data_list       = base.get_upgrade_data(effect_original, effect_upgraded);
    CardEffectReferenceSpawn ref_obj          = effect_original as CardEffectReferenceSpawn;
    CardEffectReferenceSpawn ref_obj_upgraded = effect_upgraded as CardEffectReferenceSpawn;

    if (ref_obj == null || ref_obj_upgraded == null)
    {
      return upgrade_data_list;
    }

    // A level change is reported only when both references spawn the same base unit. A different
    // unit produces no entry.
    if (ref_obj.SpawnedUnit.BaseID == ref_obj_upgraded.SpawnedUnit.BaseID)
    {
      if (ref_obj.SpawnedUnit.CardLevel != ref_obj_upgraded.SpawnedUnit.CardLevel)
      {
        // The entry is keyed to the spawned unit's HP placeholder with index 0, and it carries the
        // two card levels.
        upgrade_data_list.Add(new CardUpgradeData(CardStatType.SpawnUnitLevel, Localization.Get("DISPLAY_NAME_STAT_SPAWN_UNIT_LEVEL"), string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_HP, 0), ref_obj.SpawnedUnit.CardLevel, ref_obj_upgraded.SpawnedUnit.CardLevel));
      }
    }

    return upgrade_data_list;
  }
}
