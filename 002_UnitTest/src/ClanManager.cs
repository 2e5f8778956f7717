/*
 * Singleton holding the player's clan state and making the server calls for clan lookup, creation,
 * editing, joining, search and the country list used as regions. load requests the player's clan,
 * and its reply sets ClanMembersMax, CurrentClan and IsSetup before raising on_loaded_event. The
 * other requests report back through static events or a callback, each storing its result here
 * first. setup only lays out the required-trophy choices, and shutdown clears loaded state. Clan
 * reads emblems, types and regions from this instance, so Awake must register it before data is
 * applied to any Clan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClanManager : MonoBehaviourSingleton<ClanManager>, IServerDataManager
{
    public const string CLAN_TYPE_CLOSED = "Closed";
    public const string CLAN_TYPE_INVITE = "Invite";
    public const string CLAN_TYPE_OPEN = "Open";

    private const string KEY_CLAN = "clan";
    private const string KEY_CLAN_ROLE = "clan_role";
    private const string KEY_CLAN_TAG = "clan_tag";
    private const string KEY_CLANS = "clans";
    private const string KEY_CLANS_CAN_JOIN = "clans_can_join";
    private const string KEY_COUNTRIES = "countries";
    private const string KEY_DESCRIPTION = "description";
    private const string KEY_ICON = "icon";
    private const string KEY_MAX_MEMBER_COUNT = "max_member_count";
    private const string KEY_MEMBERS_MINIMUM = "members_minimum";
    private const string KEY_MEMBERS_MAXIMUM = "members_maximum";
    private const string KEY_NAME = "name";
    private const string KEY_PROFILE = "profile";
    private const string KEY_LOCATION = "location";
    private const string KEY_REQUIRED_TROPHIES = "required_trophies";
    private const string KEY_TAG = "tag";
    private const string KEY_TYPE = "type";

    [SerializeField] private ClanEmblem[] m_clan_emblems;
    [SerializeField] private ClanType[] m_clan_types;

    /// <summary>
    /// Inspector range for the required-trophy choices that setup lays out: min, max and the step
    /// between them. The step must be above zero, since setup divides by it.
    /// </summary>
    [SerializeField]
    private int m_clan_required_trophies_min;
    private int[] m_clan_required_trophies;

    [SerializeField]
    private int m_clan_required_trophies_increments = 200;

    [SerializeField]
    private int m_clan_required_trophies_max = 4000;

    /// <summary>
    /// Static events fire from whichever instance handles the reply. on_loaded_event is per
    /// instance and reports whether load succeeded.
    /// </summary>
    public static event Action on_clan_regions_loaded_event;
    public static event Action<Clan[]> on_clans_recommended_finished_event;
    public static event Action<Clan[]> on_clans_search_finished_event;
    public static event Action<Clan> on_player_clan_data_loaded_event;

    public event Action<IServerDataManager, bool> on_loaded_event;

    public int ClanMembersMax { get; private set; }

    public ClanRegion[] ClanRegions { get; private set; }

    public bool IsClanRegionDataLoaded { get; private set; }

    public Clan[] ClansRecommended { get; private set; }

    public Clan[] ClansSearched { get; private set; }

    public Clan CurrentClan { get; private set; }

    public string CurrentClanRole { get; private set; }

    public bool IsSetup { get; private set; }

    public bool IsReadyToLoad { get { return true; } }

    /// <summary>
    /// Locked while the player's level is below ABVariables.CLANS_UNLOCK_LEVEL; a level equal to it
    /// counts as unlocked.
    /// </summary>
    public bool IsLocked
    {
        get { return MonoBehaviourSingleton<PlayerResourceManager>.Instance.PlayerLevel < ABVariables.CLANS_UNLOCK_LEVEL.Value; }
    }

    public bool HasClan
    {
        get { return CurrentClan != null; }
    }

    public ClanEmblem[] ClanEmblems
    {
        get { return m_clan_emblems; }
    }

    public ClanType[] ClanTypes
    {
        get { return m_clan_types; }
    }

    public int[] ClanRequiredTrophies
    {
        get { return m_clan_required_trophies; }
    }

    /// <summary>
    /// IsReadyToLoad is always true, so only a finished load blocks this call. The reply goes to
    /// on_init_clan_data_call_finished.
    /// </summary>
    public void load()
    {
        if (IsSetup || !IsReadyToLoad)
        {
            return;
        }

        RESTfulServerCallManager.send(RESTfulActionType.ClansGetPlayerClan, null, on_init_clan_data_call_finished);
    }

    public void setup()
    {
        if (IsSetup)
        {
            return;
        }

        // The count includes both ends, and integer division drops a partial last step. For
        // example, min 0, max 4000 and step 200 give 21 entries: 0, 200, … 4000. Max 4100 still
        // gives 21, ending at 4000.
        int trophy_count = ((m_clan_required_trophies_max - m_clan_required_trophies_min) / m_clan_required_trophies_increments) + 1;
        m_clan_required_trophies = new int[trophy_count];

        for (int i = 0; i < trophy_count; i++)
        {
            m_clan_required_trophies[i] = m_clan_required_trophies_min + (i * m_clan_required_trophies_increments);
        }

        IsSetup = false;
    }

    /// <summary>
    /// Clears the loaded state. With IsClanRegionDataLoaded false, load_clan_locations fetches the
    /// regions again.
    /// </summary>
    public void shutdown()
    {
        m_clan_required_trophies = null;

        IsSetup = false;
        ClanMembersMax = 0;
        ClanRegions = null;
        IsClanRegionDataLoaded = false;
        ClansRecommended = null;
        ClansSearched = null;
        CurrentClan = null;
        CurrentClanRole = null;
    }

    /// <summary>
    /// Returns true only when regions are already cached. Otherwise it starts the request and
    /// returns false, and callers wait for on_clan_regions_loaded_event.
    /// </summary>
    public bool load_clan_locations()
    {
        if (IsClanRegionDataLoaded)
        {
            return true;
        }

        RESTfulServerCallManager.send(RESTfulActionType.AccountGetCountries, null, on_get_countries_result);

        return false;
    }

    public void get_clan(Action<Clan> callback, string clan_tag = null)
    {
        // A null or empty tag is answered at once with null, and no request is sent.
        if (string.IsNullOrEmpty(clan_tag))
        {
            callback.Invoke(null);
            return;
        }

        var request = new Dictionary<string, object>();
        request[KEY_CLAN_TAG] = clan_tag;

        RESTfulServerCallManager.send(RESTfulActionType.ClansGetClan, request, (x) => { on_get_clan_reponse(x, callback); });
    }

    private void on_get_clan_reponse(object obj, Action<Clan> callback)
    {
        var response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response))
        {
            // show failure 
            if (callback != null)
            {
                callback.Invoke(null);
            }

            return;
        }

        // The clan is built from the whole response body. If required keys are missing, the
        // callback receives an invalid Clan rather than null.
        var requested_clan = new Clan(response.ResponseData);

        if (callback != null)
        {
            callback.Invoke(requested_clan);
        }
    }

    public void create_clan(string clan_name, string description, ClanEmblem emblem, ClanType clan_type, int required_trophies, ClanRegion region)
    {
        var request = new Dictionary<string, object>();
        request[KEY_NAME] = clan_name;
        request[KEY_DESCRIPTION] = description;
        request[KEY_ICON] = emblem.ID;
        request[KEY_TYPE] = clan_type.ID;
        // Required trophies go out as a string, so 400 becomes "400". Emblem, type and region must
        // be non-null, because their IDs are read.
        request[KEY_REQUIRED_TROPHIES] = required_trophies.ToString();
        request[KEY_LOCATION] = region.ID;

        RESTfulServerCallManager.send(RESTfulActionType.ClansManagementCreateClan, request, on_create_clan_result);
    }

    public void edit_clan(string description, ClanEmblem emblem, ClanType clan_type, int required_trophies, ClanRegion region)
    {
        var request = new Dictionary<string, object>();
        request[KEY_DESCRIPTION] = description;
        request[KEY_ICON] = emblem.ID;
        request[KEY_TYPE] = clan_type.ID;
        request[KEY_REQUIRED_TROPHIES] = required_trophies.ToString();
        request[KEY_LOCATION] = region.ID;

        RESTfulServerCallManager.send(RESTfulActionType.ClansManagementEditClan, request, on_edit_clan_result);
    }

    public void join_clan(string clan_tag)
    {
        var request = new Dictionary<string, object>();
        request[KEY_CLAN_TAG] = clan_tag;

        RESTfulServerCallManager.send(RESTfulActionType.ClansManagementJoinClan, request, on_join_clan_result);
    }

    /// <summary>
    /// Each filter is sent only when set: a non-empty phrase, a non-negative trophy or member
    /// bound, or a region. For example, search_clan("abc", 0) sends name "abc", required trophies
    /// "0" and the join flag.
    /// </summary>
    public void search_clan(string clan_search_phrase = null, int required_trophies = -1, ClanRegion region = null, int member_count_min = -1, int member_count_max = -1, bool can_join = false)
    {
        var request = new Dictionary<string, object>();

        if (!string.IsNullOrEmpty(clan_search_phrase))
        {
            request[KEY_NAME] = clan_search_phrase;
        }

        if (required_trophies >= 0)
        {
            request[KEY_REQUIRED_TROPHIES] = required_trophies.ToString();
        }

        if (region != null)
        {
            request[KEY_LOCATION] = region.ID;
        }

        if (member_count_min >= 0)
        {
            request[KEY_MEMBERS_MINIMUM] = member_count_min;
        }

        if (member_count_max >= 0)
        {
            request[KEY_MEMBERS_MAXIMUM] = member_count_max;
        }

        // The join flag is always sent, lowercased from the bool's text, so false becomes "false".
        request[KEY_CLANS_CAN_JOIN] = can_join.ToString().ToLower();

        RESTfulServerCallManager.send(RESTfulActionType.ClansSearchClan, request, on_search_clan_result);
    }

    /// <summary>
    /// Uses the search action with no filters. Its reply fills ClansRecommended instead of
    /// ClansSearched.
    /// </summary>
    public void get_recommended_clans()
    {

        RESTfulServerCallManager.send(RESTfulActionType.ClansSearchClan, null, on_get_recommended_clans_result);
    }

    // listeners
    private void on_get_countries_result(object obj)
    {
        // Only the first successful reply is stored, and later replies are dropped.
        if (IsClanRegionDataLoaded)
        {
            return;
        }

        var response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response, KEY_COUNTRIES))
        {
            return;
        }

        var data = response.ResponseData[KEY_COUNTRIES] as IDictionary;
        ClanRegions = new ClanRegion[data.Count];

        int index = 0;
        // Each region's sort weight is its position in the server dictionary's enumeration, so
        // regions keep the order they arrived in.
        foreach (DictionaryEntry kvp in data)
        {
            ClanRegions[index] = new ClanRegion(kvp.Key as string, kvp.Value as string, index);
            index++;
        }

        // Listeners run before the flag is set. Inside the handler, ClanRegions is filled but
        // IsClanRegionDataLoaded still reads false.
        if (on_clan_regions_loaded_event != null)
        {
            on_clan_regions_loaded_event();
        }

        IsClanRegionDataLoaded = true;
    }

    private void on_get_clan_result(object obj)
    {
        var response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response, KEY_PROFILE))
        {
            return;
        }
    }

    private void on_create_clan_result(object obj)
    {
        var response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response))
        {
            return;
        }

        apply_current_clan(response.ResponseData[KEY_CLAN] as IDictionary);
    }

    private void on_edit_clan_result(object obj)
    {
        var response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response))
        {
            return;
        }

        apply_current_clan(response.ResponseData[KEY_CLAN] as IDictionary);
    }

    /// <summary>
    /// The join reply is only validated; CurrentClan is not changed here.
    /// </summary>
    private void on_join_clan_result(object obj)
    {
        var response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response))
        {
            return;
        }
    }

    private void on_search_clan_result(object obj)
    {
        var response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response, KEY_CLANS))
        {
            return;
        }

        ClansSearched = get_clans(response.ResponseData[KEY_CLANS] as IList);

        if (on_clans_search_finished_event != null)
        {
            on_clans_search_finished_event(ClansSearched);
        }
    }

    private void on_get_recommended_clans_result(GCServerRelay obj)
    {
        var response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response, KEY_CLANS))
        {
            return;
        }

        ClansRecommended = get_clans(response.ResponseData[KEY_CLANS] as IList);

        if (on_clans_recommended_finished_event != null)
        {
            on_clans_recommended_finished_event(ClansRecommended);
        }
    }

    private void on_init_clan_data_call_finished(object obj)
    {
        var response = obj as RESTfulServerCallBase;

        // Clan and max member count must both be present. Otherwise listeners get false and
        // IsSetup stays false, so load can run again.
        if (!RESTfulServerCallManager.validate_response(response, KEY_CLAN, KEY_MAX_MEMBER_COUNT))
        {
            if (on_loaded_event != null)
            {
                on_loaded_event(this, false);
            }

            return;
        }


        ClanMembersMax = Convert.ToInt32(response.ResponseData[KEY_MAX_MEMBER_COUNT]);
        // The load is reported as successful even if the clan entry is not a valid clan;
        // CurrentClan then keeps its earlier value.
        apply_current_clan(response.ResponseData[KEY_CLAN] as IDictionary);

        IsSetup = true;

        if (on_loaded_event != null)
        {
            on_loaded_event(this, true);
        }

        return;
    }

    /// <summary>
    /// Keeps the input's length and positions: entries that are not dictionaries or not valid leave
    /// null slots. For example, three entries with the second nameless give [clan, null, clan].
    /// </summary>
    private Clan[] get_clans(IList clan_list_data)
    {
        if (clan_list_data == null)
        {
            return null;
        }

        var clans = new Clan[clan_list_data.Count];

        for (int i = 0; i < clan_list_data.Count; i++)
        {
            var clan_data = clan_list_data[i] as IDictionary;

            if (clan_data == null)
            {
                continue;
            }

            var clan = new Clan(clan_data);

            if (!clan.IsValid)
            {
                continue;
            }

            clans[i] = clan;
        }

        return clans;
    }

    /// <summary>
    /// CurrentClan is replaced only by a valid clan. The role is updated only when the data carries
    /// clan_role, so an earlier role otherwise remains.
    /// </summary>
    private void apply_current_clan(IDictionary clan_data)
    {
        if (clan_data == null)
        {
            return;
        }

        var clan = new Clan(clan_data);

        if (!clan.IsValid)
        {
            return;
        }

        CurrentClan = clan;

        if (!DictHelper.contains_all_keys(clan_data, KEY_CLAN_ROLE))
        {
            return;
        }

        CurrentClanRole = clan_data[KEY_CLAN_ROLE] as string;
    }

    /// <summary>
    /// Registers this component as the singleton that Clan and other callers reach through
    /// Instance.
    /// </summary>
    private void Awake()
    {
        MonoBehaviourSingleton<ClanManager>.Instance = this;
    }
}
