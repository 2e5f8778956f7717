/*
 * Holds a player's trophy totals for the best season, the last season and all time, filled from a
 * server dictionary by apply_data.
 */
using System.Collections;

public class PlayerStatsLegendary
{
	public PlayerStatsLegendary()
	{
	}

	// keys ================================================

	static string KEY_BEST_SEASON_TROPHIES      = "best_season_trophies";
	static string KEY_LAST_SEASON_TROPHIES      = "last_season_trophies";
	static string KEY_TOTAL_TROPHIES_EARNED     = "total_trophies_earned";

	// public accessors ====================================
	
	public int BestSeasonTrophies { get; private set; }
	public int LastSeasonTrophies { get; private set; }
	public int TotalTrophiesEarned { get; private set; }

	// Public methods ======================================
	
	public bool apply_data(IDictionary data)
	{
		// All three keys must be present before any assignment. Each value is then read and stored
		// in turn, so an unreadable later value returns false after the earlier properties have
		// already changed. For example, a bad total_trophies_earned updates both season values and
		// keeps the old total.
		if (! DictHelper.contains_all_keys(
			data, 
			KEY_BEST_SEASON_TROPHIES, 
			KEY_LAST_SEASON_TROPHIES,
			KEY_TOTAL_TROPHIES_EARNED))
		{
			return false;
		}
		
		// best season
		int best_season_trophies = 0;
		if (! DictHelper.try_get_int(data, KEY_BEST_SEASON_TROPHIES, out best_season_trophies, true))
		{
			return false;
		}
		BestSeasonTrophies = best_season_trophies;

		// last season 
		int last_season_trophies = 0;
		if (! DictHelper.try_get_int(data, KEY_LAST_SEASON_TROPHIES, out last_season_trophies, true))
		{
			return false;
		}
		LastSeasonTrophies = last_season_trophies;

		// total trophies earned 
		int total_trophies_earned = 0;
		if (! DictHelper.try_get_int(data, KEY_TOTAL_TROPHIES_EARNED, out total_trophies_earned, true))
		{
			return false;
		}
		TotalTrophiesEarned = total_trophies_earned;
		return true;
	}
};
