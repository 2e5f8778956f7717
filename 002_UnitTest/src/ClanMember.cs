/*
 * Reads one clan member from a server dictionary. If the dictionary is null or lacks role, clan
 * tag, display name, player tag or trophies, every property keeps its default. Sorting uses the
 * trophy count, and the player tag is both the display and object name.
 */
using System;
using System.Collections;

public class ClanMember : ISortable
{
    private const string KEY_CARDS_GIFTED_THIS_WEEK = "cards_gifted_this_week";
    private const string KEY_CLAN_ROLE = "clan_role";
    private const string KEY_CLAN_TAG = "clan_tag";
    private const string KEY_DISPLAY_NAME = "display_name";
    private const string KEY_PLAYER_TAG = "player_tag";
    private const string KEY_TROPHIES = "trophies";

    public ClanMember(IDictionary data)
    {
        if (data == null || !DictHelper.contains_all_keys(data, KEY_CLAN_ROLE, KEY_CLAN_TAG, KEY_DISPLAY_NAME, KEY_PLAYER_TAG, KEY_TROPHIES))
        {
            return;
        }

        ClanTag = data[KEY_CLAN_TAG] as string;
        PlayerDisplayName = data[KEY_DISPLAY_NAME] as string;
        PlayerRole = data[KEY_CLAN_ROLE] as string;
        PlayerTag = data[KEY_PLAYER_TAG] as string;
        // Trophies and weekly gifted cards go through Convert.ToInt32, so values boxed as long or
        // double, or numeric strings, are accepted.
        PlayerTrophyCount = Convert.ToInt32(data[KEY_TROPHIES]);
        WeeklyDonationCount = Convert.ToInt32(data[KEY_CARDS_GIFTED_THIS_WEEK]);
    }

    public string ClanTag { get; private set; }

    public string PlayerDisplayName { get; private set; }

    public string PlayerLevel { get; private set; }

    public string PlayerRole { get; private set; }

    public string PlayerTag { get; private set; }

    public int PlayerTrophyCount { get; private set; }

    public int WeeklyDonationCount { get; private set; }

    //ISortable
    public string DisplayName
    {
        get { return PlayerTag; }
    }

    public string ObjectName
    {
        get
        {
            return PlayerTag;
        }
    }

    public int SortWeight
    {
        get { return PlayerTrophyCount; }
    }
}
