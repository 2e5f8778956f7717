/*
 * Turns one clan leaderboard entry from a server dictionary into read-only values. It looks up the
 * icon ID among ClanManager's emblems to get a ClanEmblem, and exposes the rank as the ISortable
 * sort weight.
 */
using System.Collections;
using System.Linq;

public class LeaderboardClan : ISortable
{
    #region Constructors

    public LeaderboardClan(IDictionary data)
    {
        // If any of the six keys is missing, the constructor returns early, so every property
        // stays at its default: null strings, zero counts and zero Rank.
        if (!DictHelper.contains_all_keys(data,
                KEY_RANK, 
                KEY_CLAN_NAME,
                KEY_CLAN_ICON,
                KEY_MEMBER_COUNT,
                KEY_CLAN_SCORE,
                KEY_CLAN_TAG))
        {
            return;
        }

        // Convert.ToInt32 accepts a boxed number or a numeric string; a null value gives 0, and a
        // non-numeric string throws FormatException.
        Rank = System.Convert.ToInt32(data[KEY_RANK]
        );
        ClanName = data[KEY_CLAN_NAME] as string;
        
        var clan_icon_id = data[KEY_CLAN_ICON] as string;

        // Searches the loaded emblems one by one; when no ID matches, ClanEmblem is left at its
        // default value.
        ClanEmblem = MonoBehaviourSingleton<ClanManager>.Instance.ClanEmblems.FirstOrDefault(x => x.ID == clan_icon_id);

        ClanMemberCount = System.Convert.ToInt32(data[KEY_MEMBER_COUNT]
        );
        ClanScore = System.Convert.ToInt32(data[KEY_CLAN_SCORE]);
        ClanTag = data[KEY_CLAN_TAG] as string;
    }

    #endregion

    #region Properties

    public ClanEmblem ClanEmblem { get; private set; }
    public int ClanMemberCount { get; private set; }
    public string ClanName { get; private set; }
    public string ClanTag { get; private set; }
    public int ClanScore { get; private set; }
    public int Rank { get; private set; }

    #endregion

    #region Property value for interface

    public string DisplayName
    {
        get { return ClanName; }
    }

    public string ObjectName
    {
        get { return ClanName; }
    }

    /// <summary>
    /// Rank doubles as the sort weight, so a clan ranked 1 weighs less than one ranked 5.
    /// </summary>
    public int SortWeight
    {
        get { return Rank; }
    }

    #endregion
    #region Variables

    private const string KEY_CLAN_ICON = "clan_icon";
    private const string KEY_CLAN_NAME = "clan_name";
    private const string KEY_CLAN_TAG = "clan_tag";
    private const string KEY_MEMBER_COUNT = "member_count";
    private const string KEY_RANK = "rank";
    private const string KEY_CLAN_SCORE = "clan_score";

    #endregion
}
