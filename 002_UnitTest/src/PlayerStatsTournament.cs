/*
 * Holds a player's tournament counts for cards won, tournaments played and tournaments won, filled
 * from a server dictionary by apply_data.
 */
using System.Collections;

public class PlayerStatsTournament
{
	public PlayerStatsTournament()
	{
	}

	// keys ================================================

	static string KEY_CARDS_WON                 = "cards_won";
	/// <summary>
	/// tournament_played and tournament_won feed MatchesPlayed and MatchesWon. All three keys are
	/// checked first, and a later unreadable value returns false after the earlier properties have
	/// already been set.
	/// </summary>
	static string KEY_TOURNAMENT_PLAYED         = "tournament_played";
	static string KEY_TOURNAMENT_WON             = "tournament_won";
	
	// public accessors ====================================
	
	public int CardsWon { get; private set; }
	public int MatchesPlayed { get; private set; }
	public int MatchesWon { get; private set; }

	// Public methods ======================================
	
	public bool apply_data(IDictionary data)
	{
		if (! DictHelper.contains_all_keys(
			data, 
			KEY_CARDS_WON, 
			KEY_TOURNAMENT_PLAYED, 
			KEY_TOURNAMENT_WON))
		{
			return false;
		}
		
		// cards won
		int cards_won = 0;
		if (! DictHelper.try_get_int(data, KEY_CARDS_WON, out cards_won, true))
		{
			return false;
		}
		CardsWon = cards_won;

		// matches played
		int matches_played = 0;
		if (! DictHelper.try_get_int(data, KEY_TOURNAMENT_PLAYED, out matches_played, true))
		{
			return false;
		}
		MatchesPlayed = matches_played;

		// matches won 
		int matches_won = 0;
		if (! DictHelper.try_get_int(data, KEY_TOURNAMENT_WON, out matches_won, true))
		{
			return false;
		}
		MatchesWon = matches_won;
		return true;
	}
};
