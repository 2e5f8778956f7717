/*
 * Holds a player's general counts for battles won, cards found, highest trophy count and towers
 * destroyed, filled from a server dictionary by apply_data.
 */
using System.Collections;

public class PlayerStatsStandard
{
	public PlayerStatsStandard()
	{	
	}

	// keys ================================================

	static string KEY_BATTLES_WON               = "battles_won";
	static string KEY_CARDS_FOUND               = "cards_found";
	static string KEY_HIGHEST_TROPHY_COUNT      = "highest_trophy_count";
	static string KEY_TOWERS_DESTROYED          = "towers_destroyed";
	
	// public accessors ====================================
	
	public int BattlesWon { get; private set; }
	public int CardsFound { get; private set; }
	public int HighestTrophyCount { get; private set; }
	public int TowersDestoyed { get; private set; }

	// Public methods ======================================
	
	public bool apply_data(IDictionary data)
	{
		// Requires all four keys before any assignment. Values are then stored one at a time, and
		// the first one try_get_int rejects returns false while keeping what was stored before it.
		// For example, a bad towers_destroyed leaves the other three updated and TowersDestoyed
		// unchanged.
		if (! DictHelper.contains_all_keys(
			data, 
			KEY_BATTLES_WON, 
			KEY_CARDS_FOUND, 
			KEY_HIGHEST_TROPHY_COUNT,
			KEY_TOWERS_DESTROYED))
		{
			return false;
		}
		
		// battles won
		int battles_won = 0;
		if (! DictHelper.try_get_int(data, KEY_BATTLES_WON, out battles_won, true))
		{
			return false;
		}
		BattlesWon = battles_won;

		// cards found 
		int cards_found = 0;
		if (! DictHelper.try_get_int(data, KEY_CARDS_FOUND, out cards_found, true))
		{
			return false;
		}
		CardsFound = cards_found;

		// highest trophy count 
		int highest_trophy_count = 0;
		if (! DictHelper.try_get_int(data, KEY_HIGHEST_TROPHY_COUNT, out highest_trophy_count, true))
		{
			return false;
		}
		HighestTrophyCount = highest_trophy_count;

		// towers destroyed 
		int towers_destoyed = 0;
		if (! DictHelper.try_get_int(data, KEY_TOWERS_DESTROYED, out towers_destoyed, true))
		{
			return false;
		}
		TowersDestoyed = towers_destoyed;
		return true;
	}
};
