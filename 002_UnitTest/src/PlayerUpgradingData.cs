/*
 * Builds a snapshot of a level-up from the leveling dictionary: old level, XP threshold, coin
 * bonus and tower health at the top level, and new values from its level_up_data.
 */
using System.Collections;

public class PlayerUpgradingData
{
	// keys ================================================

	private const string KEY_COIN_HP        = "coin_hp";
	private const string KEY_LEVEL          = "level";
	private const string KEY_LEVEL_UP_DATA  = "level_up_data";
	private const string KEY_TOWER_BASE_HP  = "tower_base_hp";
	private const string KEY_TOWER_HP       = "tower_hp";
	private const string KEY_FOR_NEXT_LEVEL_XP = "for_next_level_xp";
	
	// public methods ======================================
	
	public PlayerUpgradingData(IDictionary data)
	{
		// Check to see if the dictionary we passed in has all the needed fields
		if (! DictHelper.contains_all_keys(
			data, 
			KEY_COIN_HP, 
			KEY_LEVEL, 
			KEY_FOR_NEXT_LEVEL_XP,
			KEY_TOWER_HP,
			KEY_LEVEL_UP_DATA))
		{
			// If any top-level key is missing, the object is left with every property at 0.
			return;
		}

		// Store the current data
		PlayerLevelOld = System.Convert.ToInt32(data[KEY_LEVEL]);
		PlayerXpThresholdOld = System.Convert.ToInt32(data[KEY_FOR_NEXT_LEVEL_XP]);

		// Store the new (to be) data		
		// Check the level up data dictionary
		IDictionary level_up_data = data[KEY_LEVEL_UP_DATA] as IDictionary;
		// The nested dictionary is checked separately. When it lacks a key, only PlayerLevelOld
		// and PlayerXpThresholdOld are filled and every other property stays 0.
		if (! DictHelper.contains_all_keys(
			level_up_data,
			KEY_COIN_HP,
			KEY_LEVEL,
			KEY_TOWER_BASE_HP))
		{
			return;
		}
		
		// Store things
		PlayerLevelNew = System.Convert.ToInt32(level_up_data[KEY_LEVEL]);
		
		ManaCoinHealthBonusOld = System.Convert.ToInt32(data[KEY_COIN_HP]);
		ManaCoinHealthBonusNew = System.Convert.ToInt32(level_up_data[KEY_COIN_HP]);

		TowerHealthOld = System.Convert.ToInt32(data[KEY_TOWER_HP]);
		// Old tower health comes from the top-level tower_hp, while the new value comes from the
		// tower_base_hp key inside level_up_data.
		TowerHealthNew = System.Convert.ToInt32(level_up_data[KEY_TOWER_BASE_HP]);
	}
	
	// public accessors ====================================
	
	
	public int ManaCoinHealthBonusOld { get; private set; }
	public int ManaCoinHealthBonusNew { get; private set; }

	public int PlayerLevelOld { get; private set; }
	public int PlayerLevelNew { get; private set; }
	public int PlayerXpThresholdOld { get; private set; }

	public int TowerHealthOld { get; private set; }
	public int TowerHealthNew { get; private set; }
};
