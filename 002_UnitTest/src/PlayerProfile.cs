/*
 * Builds a player profile from a server reply whose "profile" entry holds the fields. apply_data
 * checks a set of required keys, then reads in order: arena ids, stats, the optional clan section,
 * the deck, tower and coin HP, level, name, tag, trophies and XP. It stops with false at the first
 * failure. apply_stats_data fills four stat objects from the stats section. Stat and clan objects
 * are created on first use and reused on later calls, while the deck is rebuilt every time.
 */
using System.Collections;
using UnityEngine;

#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

public class PlayerProfile
{
    private const string KEY_ARENA_ID = "arena_id";
    private const string KEY_MAX_ARENA_ID = "max_arena_id";
    /// <summary>
    /// Used both for the optional clan section of the profile and for the clan entry inside stats.
    /// </summary>
    private const string KEY_CLAN = "clan";
    private const string KEY_COIN_HP = "coin_hp";
    private const string KEY_DECK = "deck";
    private const string KEY_DISPLAY_NAME = "display_name";
    private const string KEY_XP = "xp";
    private const string KEY_LEGENDARY = "legendary";
    private const string KEY_LEVEL = "level";
    private const string KEY_PLAYER_TAG = "player_tag";
    private const string KEY_PROFILE = "profile";
    private const string KEY_STANDARD = "standard";
    private const string KEY_STATS = "stats";
    private const string KEY_TOURNAMENT = "tournament";
    private const string KEY_TOWER_HP = "tower_hp";
    private const string KEY_TROPHIES = "trophies";

    public int ArenaID { get; private set; }
    public int MaxArenaLevel { get; private set; }
    public int BaseTowerHP { get; private set; }
    public PlayerClanInfo ClanInfo { get; private set; }
    public int CoinHP { get; private set; }
    public Deck Deck { get; private set; }
    public int Level { get; private set; }
    public string PlayerName { get; private set; }
    public PlayerStatsClan StatsClan { get; private set; }
    public PlayerStatsLegendary StatsLegendary { get; private set; }
    public PlayerStatsStandard StatsStandard { get; private set; }
    public PlayerStatsTournament StatsTournament { get; private set; }
    public string Tag { get; private set; }
    public int Trophies { get; private set; }
    public int XP { get; private set; }

    /// <summary>
    /// A false result can leave earlier properties already updated; PlayerProfileManager discards
    /// any profile for which this returns false.
    /// </summary>
    public bool apply_data(IDictionary data)
    {
        IDictionary profile;
        if (!DictHelper.try_get_object<IDictionary>(data, KEY_PROFILE, out profile, true))
        {
            return false;
        }

        // The pre-check covers only some fields. Tower HP, coin HP, display name and XP are not in
        // it, and a missing one of those fails later at its own read.
        if (!DictHelper.contains_all_keys(profile, KEY_ARENA_ID, KEY_MAX_ARENA_ID, KEY_DECK, KEY_LEVEL, KEY_STATS, KEY_PLAYER_TAG, KEY_TROPHIES))
        {
            return false;
        }

        int arena_id = -1;
        if (DictHelper.try_get_int(profile, KEY_ARENA_ID, out arena_id, true))
        {
            this.ArenaID = arena_id;
        }
        else
        {
            return false;
        }

        int max_arena_level = -1;
        if (DictHelper.try_get_int(profile, KEY_MAX_ARENA_ID, out max_arena_level, true))
        {
            this.MaxArenaLevel = max_arena_level;
        }
        else
        {
            return false;
        }

        IDictionary stats;
        if (!DictHelper.try_get_object<IDictionary>(profile, KEY_STATS, out stats, true) || !apply_stats_data(stats))
        {
            return false;
        }

        IDictionary clan_data;
        // A missing or empty clan section clears ClanInfo. When present, an existing ClanInfo is
        // updated in place, and a parse failure fails the whole profile.
        if (DictHelper.try_get_object<IDictionary>(profile, KEY_CLAN, out clan_data, false) && clan_data.Count > 0)
        {
            if(ClanInfo == null)
            {
                ClanInfo = new PlayerClanInfo();
            }

            if(!ClanInfo.apply_data(clan_data))
            {
                return false;
            }
        }
        else
        {
            ClanInfo = null;
        }

        IList deck_list;
        if (!DictHelper.try_get_object<IList>(profile, KEY_DECK, out deck_list, true))
        {
            return false;
        }

        // A new Deck is made on every call, so references to the previous Deck do not see the new
        // cards.
        this.Deck = new Deck();
        this.Deck.apply_data(deck_list, -1);

        int tower_hp = 0;
        if (DictHelper.try_get_int(profile, KEY_TOWER_HP, out tower_hp, true))
        {
            this.BaseTowerHP = tower_hp;
        }
        else
        {
            return false;
        }

        int coin_hp = 0;
        if (DictHelper.try_get_int(profile, KEY_COIN_HP, out coin_hp, true))
        {
            this.CoinHP = coin_hp;
        }
        else
        {
            return false;
        }

        int level = 0;
        if (DictHelper.try_get_int(profile, KEY_LEVEL, out level, true))
        {
            this.Level = level;
        }
        else
        {
            return false;
        }

        string name = null;
        if (DictHelper.try_get_object<string>(profile, KEY_DISPLAY_NAME, out name, true))
        {
            this.PlayerName = name;
        }
        else
        {
            return false;
        }

        string tag = null;
        if (DictHelper.try_get_object<string>(profile, KEY_PLAYER_TAG, out tag, true))
        {
            this.Tag = tag;
        }
        else
        {
            return false;
        }

        int trophies = 0;
        if (DictHelper.try_get_int(profile, KEY_TROPHIES, out trophies, true))
        {
            // Negative trophy counts are clamped; for example, -12 becomes 0.
            this.Trophies = Mathf.Max(0, trophies);
        }
        else
        {
            return false;
        }

        int xp = 0;
        if (DictHelper.try_get_int(profile, KEY_XP, out xp, true))
        {
            this.XP = xp;
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Needs all four stat sections. Each stat object is created only if missing, so a repeat call
    /// updates the same instances, and the first section that fails stops the rest.
    /// </summary>
    private bool apply_stats_data(IDictionary data)
    {
        if (!DictHelper.contains_all_keys(data, KEY_CLAN, KEY_LEGENDARY, KEY_STANDARD, KEY_TOURNAMENT))
        {
            return false;
        }

        if (StatsClan == null)
        {
            StatsClan = new PlayerStatsClan();
        }

        IDictionary dict;
        if(!DictHelper.try_get_object<IDictionary>(data, KEY_CLAN, out dict, true) || !StatsClan.apply_data(dict))
        {
            return false;
        }

        if (StatsLegendary == null)
        {
            StatsLegendary = new PlayerStatsLegendary();
        }

        if (!DictHelper.try_get_object<IDictionary>(data, KEY_LEGENDARY, out dict, true) || !StatsLegendary.apply_data(dict))
        {
            return false;
        }

        if (StatsStandard == null)
        {
            StatsStandard = new PlayerStatsStandard();
        }

        if (!DictHelper.try_get_object<IDictionary>(data, KEY_STANDARD, out dict, true) || !StatsStandard.apply_data(dict))
        {
            return false;
        }

        if (StatsTournament == null)
        {
            StatsTournament = new PlayerStatsTournament();
        }

        if (!DictHelper.try_get_object<IDictionary>(data, KEY_TOURNAMENT, out dict, true) || !StatsTournament.apply_data(dict))
        {
            return false;
        }

        return true;
    }
}
