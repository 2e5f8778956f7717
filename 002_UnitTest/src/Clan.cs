/*
 * Builds a clan model from server dictionaries. It resolves emblem and type IDs against
 * ClanManager's inspector lists, and resolves the location ID against the loaded regions only when
 * ClanRegion is first read. apply_data is the one method that fills properties. The constructor
 * calls it with clan and optional stats data. get_profile_data sends ClanTag to the server, and
 * the reply runs apply_data again with clan, stats and member lists before raising
 * on_profile_data_loaded_event. ClanTag must already be set before get_profile_data, since it is
 * the only request field.
 */
using System;
using System.Collections;
using System.Linq;

public class Clan : ISortable
{

    private const string KEY_CARDS_DONATED = "cards_donated";
    private const string KEY_CLAN = "clan";
    private const string KEY_CLAN_ID = "clan_id";
    private const string KEY_CLAN_SCORE = "clan_score";
    private const string KEY_CLAN_TAG = "clan_tag";
    private const string KEY_DESCRIPTION = "description";
    private const string KEY_ICON = "icon";
    private const string KEY_LOCATION = "location";
    private const string KEY_MEMBER_COUNT = "member_count";
    private const string KEY_NAME = "name";
    private const string KEY_PROFILE = "profile";
    private const string KEY_REQUIRED_TROPHIES = "required_trophies";
    private const string KEY_STATS = "stats";
    private const string KEY_TROPHY_SUM = "trophy_sum";
    private const string KEY_TYPE = "type";
    private const string KEY_MEMBERS = "members";

    /// <summary>
    /// Filled from the first region whose ID equals m_clan_location_id, on the first read of
    /// ClanRegion. apply_data does not reset it, so a later location change keeps the earlier
    /// match.
    /// </summary>
    private ClanRegion m_clan_region;
    private string m_clan_location_id;

    public Clan(IDictionary clan_data, IDictionary clan_stats_data = null)
    {
        apply_data(clan_data, clan_stats_data);
    }

    public event Action on_profile_data_loaded_event;

    public int ClanCardsDonated { get; private set; }


    public string ClanDescription { get; private set; }

    public ClanEmblem ClanEmblem { get; private set; }

    public ClanMember[] ClanMembers { get; private set; }

    public int ClanMemberCount { get; private set; }

    public string ClanName { get; private set; }

    public int ClanRequiredTrophies { get; private set; }

    public int ClanScore { get; private set; }

    public string ClanTag { get; private set; }

    public ClanType ClanType { get; private set; }

    public int ClanTrophyCount { get; private set; }

    public int ClanWeeklyDonations { get; private set; }

    /// <summary>
    /// ClanName is set only in apply_data, so a Clan counts as valid only after accepted data with
    /// a string name. ClanManager drops clans for which this is false.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return !string.IsNullOrEmpty(ClanName);
        }
    }

    // ISortable
    public string DisplayName { get { return ClanTag; } }

    public string ObjectName { get { return ClanTag; } }

    public int SortWeight { get { return ClanTrophyCount; } }

    public ClanRegion ClanRegion
    {
        get
        {
            // If the regions are not loaded yet or none matches, the field stays null and the
            // search runs again on the next read.
            if (m_clan_region == null)
            {
                m_clan_region = MonoBehaviourSingleton<ClanManager>.Instance.ClanRegions.FirstOrDefault(x => x.ID == m_clan_location_id);
            }

            return m_clan_region;
        }
    }

    /// <summary>
    /// Returns without changing anything when the clan dictionary is null, has no name, or lacks
    /// any of icon, description, required trophies, location, tag or type. Stats and member data
    /// are optional, and each only touches its own properties.
    /// </summary>
    public void apply_data(IDictionary clan_data, IDictionary clan_stats_data = null, IList clan_member_data = null)
    {
        if (clan_data == null || !clan_data.Contains(KEY_NAME))
        {
            return;
        }

        if (!DictHelper.contains_all_keys(clan_data, KEY_ICON, KEY_DESCRIPTION, KEY_REQUIRED_TROPHIES, KEY_LOCATION, KEY_CLAN_TAG, KEY_TYPE))
        {
            return;
        }

        ClanName = clan_data[KEY_NAME] as string;

        var clan_emblem_id = clan_data[KEY_ICON] as string;
        // Emblem is replaced even when no ID matches, which leaves it null.
        ClanEmblem = MonoBehaviourSingleton<ClanManager>.Instance.ClanEmblems.FirstOrDefault(x => x.ID == clan_emblem_id);

        ClanDescription = clan_data[KEY_DESCRIPTION] as string;
        ClanRequiredTrophies = Convert.ToInt32(clan_data[KEY_REQUIRED_TROPHIES]);
        ClanTag = clan_data[KEY_CLAN_TAG] as string;

        ClanTrophyCount = Convert.ToInt32(clan_data[KEY_TROPHY_SUM]);

        m_clan_location_id = clan_data[KEY_LOCATION] as string;

        var clan_type_id = clan_data[KEY_TYPE] as string;
        var type = MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes.FirstOrDefault(x => x.ID == clan_type_id);

        // An unknown type ID keeps the previous ClanType, which is null on a fresh Clan.
        if (type != null)
        {
            ClanType = type;
        }

        // The clan dictionary's member count wins, and the stats count is used only when the clan
        // dictionary has none. For example, clan 12 and stats 11 give 12.
        if (clan_data.Contains(KEY_MEMBER_COUNT))
        {
            ClanMemberCount = Convert.ToInt32(clan_data[KEY_MEMBER_COUNT]);
        }

        if (clan_stats_data != null)
        {
            ClanScore = Convert.ToInt32(clan_stats_data[KEY_CLAN_SCORE]);
            ClanCardsDonated = Convert.ToInt32(clan_stats_data[KEY_CARDS_DONATED]);

            if (!clan_data.Contains(KEY_MEMBER_COUNT))
            {
                ClanMemberCount = Convert.ToInt32(clan_stats_data[KEY_MEMBER_COUNT]);
            }
        }

        // Members are rebuilt from scratch when a list is given. An entry that is not a dictionary
        // becomes a ClanMember with default fields.
        if (clan_member_data != null)
        {
            ClanMembers = new ClanMember[clan_member_data.Count];

            for (int i = 0; i < clan_member_data.Count; i++)
            {
                ClanMembers[i] = new ClanMember(clan_member_data[i] as IDictionary);
            }
        }
    }

    public void get_profile_data()
    {
        var request = new System.Collections.Generic.Dictionary<string, object>();
        request[KEY_CLAN_TAG] = ClanTag;

        RESTfulServerCallManager.send(RESTfulActionType.ClansGetProfile, request, on_get_profile_result);
    }

    /// <summary>
    /// Replies that fail validation, or that lack profile, clan, stats or members, are ignored. So
    /// the event is raised only after a full apply_data call.
    /// </summary>
    private void on_get_profile_result(object obj)
    {
        var response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response, KEY_PROFILE))
        {
            return;
        }

        var profile_data = response.ResponseData[KEY_PROFILE] as IDictionary;

        if (!DictHelper.contains_all_keys(profile_data, KEY_CLAN, KEY_STATS, KEY_MEMBERS))
        {
            return;
        }

        apply_data(profile_data[KEY_CLAN] as IDictionary, profile_data[KEY_STATS] as IDictionary, profile_data[KEY_MEMBERS] as IList);

        if (on_profile_data_loaded_event != null)
        {
            on_profile_data_loaded_event();
        }
    }
}
