/*
 * Builds a list of spawned unit card data from the spawn_unit list in the effect dictionary. Each
 * list item becomes one CardReferenceData, in the same order.
 */
using System.Collections;
using System.Collections.Generic;


public class CardEffectSpawn : CardEffectBase
{
  private const string KEY_SPAWN_UNIT = "spawn_unit";

  
  public CardEffectSpawn(IDictionary data) : base(data)
  {
    if (!DictHelper.contains_all_keys(data, KEY_SPAWN_UNIT))
    {
      return;
    }

    IList spawn_unit_list = data[KEY_SPAWN_UNIT] as IList;

    // If the key is missing or its value is not a list, SpawnedUnits stays null.
    if (spawn_unit_list == null)
    {
      return;
    }

    SpawnedUnits = new List<CardReferenceData>();
    
    foreach (object item in spawn_unit_list)
    {
      IDictionary item_data = item as IDictionary;
      // An item that is not a dictionary is passed on as null.
      CardReferenceData info_obj = new CardReferenceData(item_data);
      SpawnedUnits.Add(info_obj);
    }
  }

  
  public List<CardReferenceData> SpawnedUnits
  {
    get;
    private set;
  }
}
