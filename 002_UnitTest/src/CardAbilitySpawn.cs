/*
 * Parses a spawn ability's spawn_unit list into CardReferenceData entries, one per list element in
 * order. SpawnedUnits stays null when the key is missing or its value is not a list.
 */
using System.Collections;
using System.Collections.Generic;

public class CardAbilitySpawn : CardAbilityBase
{
	const string KEY_SPAWN_UNIT = "spawn_unit";
	
	
	public List<CardReferenceData> SpawnedUnits { get; private set; }

	
	public CardAbilitySpawn(IDictionary data) : base(data)
	{
		if (!data.contains_all_keys(KEY_SPAWN_UNIT))
		{
			return;
		}
		
		var spawn_units = data[KEY_SPAWN_UNIT] as IList;
		
		if (spawn_units == null)
		{
			return;
		}
		
		SpawnedUnits = new List<CardReferenceData>();
		
		foreach (var entry in spawn_units)
		{
			var dict = entry as IDictionary;
			
			var data_unit = new CardReferenceData(dict);
			SpawnedUnits.Add(data_unit);
		}
	}
}
