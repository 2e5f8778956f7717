/*
 * Turns one player leaderboard entry from a server dictionary into read-only values. It keeps the
 * rank both as received text for display and as an integer used for sorting.
 */
using System.Collections;

public class LeaderboardPlayer : ISortable
{
    #region Constructors

    public LeaderboardPlayer(IDictionary data)
    {
        // If any of the five keys is missing, the constructor returns early, leaving strings null
        // and Rank and TrophyCount at zero.
        if (!DictHelper.contains_all_keys(data,
                KEY_RANK,
                KEY_DISPLAY_NAME,
                KEY_CLAN_NAME,
                KEY_TROPHIES,
                KEY_PLAYER_TAG))
        {
            return;
        }

        // ToString lets the rank arrive either as a number or as a string; the text is kept
        // unchanged for display.
        DisplayRank = data[KEY_RANK]
         .ToString()
         ;
        var number_parse_result = 0;
        // A rank that is not an integer string, such as "-", becomes int.MaxValue, giving that
        // player the largest SortWeight, while "12" stays 12.
        if (!int.TryParse(DisplayRank, out number_parse_result))
        {
            number_parse_result = int.MaxValue;
        }

        Rank = number_parse_result;
        PlayerName = data[KEY_DISPLAY_NAME] as string;
        ClanName = data[KEY_CLAN_NAME] as string;
        TrophyCount = System.Convert.ToInt32(data[KEY_TROPHIES]
        );
        PlayerTag = data[KEY_PLAYER_TAG] as string;
    }

    #endregion

    #region Properties

    public string ClanName { get; private set; }
    public string PlayerName { get; private set; }
    public string PlayerTag { get; private set; }
    public string DisplayRank { get; private set; }
    public int Rank { get; private set; }
    public int TrophyCount { get; private set; }

    #endregion

    #region Property value for interface

    public string DisplayName
    {
        get { return PlayerName; }
    }

    public string ObjectName
    {
        get { return PlayerName; }
    }

    public int SortWeight
    {
        get { return Rank; }
    }

    #endregion
    #region Variables

    private const string KEY_CLAN_NAME = "clan_name";
    private const string KEY_DISPLAY_NAME = "display_name";
    private const string KEY_PLAYER_TAG = "player_tag";
    private const string KEY_RANK = "rank";
    private const string KEY_TROPHIES = "trophies";

    #endregion
}
