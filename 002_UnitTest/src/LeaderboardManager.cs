/*
 * Fetches leaderboard lists from the server and keeps them as four arrays of clan and player
 * entries. refresh_data sends the request with on_leaderboards_get_list_result as its callback.
 * That callback checks the response for the four list keys and, only if the check passes, hands
 * the data to set_data. set_data rebuilds every array and then raises the static
 * on_leaderboard_data_set_event, so listeners can read all four properties once it fires.
 */
using System;
using System.Collections;

public class LeaderboardManager : MonoBehaviourSingleton<LeaderboardManager>
{
    #region Variables

    private const string KEY_CLANS_GLOBAL = "clans_global";
    private const string KEY_CLANS_LOCAL = "clans_local";
    private const string KEY_PLAYERS_GLOBAL = "players_global";
    private const string KEY_PLAYERS_LOCAL = "players_local";

    #endregion

    #region Properties

    public LeaderboardClan[] GlobalClans { get; private set; }
    public LeaderboardClan[] LocalClans { get; private set; }
    public LeaderboardPlayer[] GlobalPlayers { get; private set; }
    public LeaderboardPlayer[] LocalPlayers { get; private set; }

    #endregion

    #region Events

    /// <summary>
    /// Static, so subscribers need no reference to the instance; it fires only after all four
    /// arrays have been replaced.
    /// </summary>
    public static event Action on_leaderboard_data_set_event;

    #endregion

    #region Methods

    public void refresh_data()
    {
        RESTfulServerCallManager.send(RESTfulActionType.LeaderboardsGetList,
            null,
            on_leaderboards_get_list_result
            );
    }

    /// <summary>
    /// Each key must hold an IList. A value that is not a list makes the cast yield null and Count
    /// throw, leaving the later arrays unchanged and the event unraised.
    /// </summary>
    private void set_data(IDictionary data)
    {
        var clans_global = data[KEY_CLANS_GLOBAL] as IList;
        GlobalClans = new LeaderboardClan[clans_global.Count];
        for (int i = 0; i < clans_global.Count; ++i)
        {
            GlobalClans[i] = new LeaderboardClan(clans_global[i] as IDictionary);
        }

        var players_global = data[KEY_PLAYERS_GLOBAL] as IList;
        GlobalPlayers = new LeaderboardPlayer[players_global.Count];
        for (int i = 0; i < players_global.Count; ++i)
        {
            GlobalPlayers[i] = new LeaderboardPlayer(players_global[i] as IDictionary);
        }

        var clans_local = data[KEY_CLANS_LOCAL] as IList;
        LocalClans = new LeaderboardClan[clans_local.Count];
        for (int i = 0; i < clans_local.Count; ++i)
        {
            LocalClans[i] = new LeaderboardClan(clans_local[i] as IDictionary);
        }

        var players_local = data[KEY_PLAYERS_LOCAL] as IList;
        LocalPlayers = new LeaderboardPlayer[players_local.Count];
        for (int i = 0; i < players_local.Count; ++i)
        {
            LocalPlayers[i] = new LeaderboardPlayer(players_local[i] as IDictionary);
        }

        // The null check skips raising the event when nothing has subscribed.
        if (on_leaderboard_data_set_event != null)
        {
            on_leaderboard_data_set_event();
        }
    }

    #endregion

    #region Callbacks
    private void on_leaderboards_get_list_result(object obj)
    {
        var response = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(response,
                KEY_CLANS_GLOBAL,
                KEY_CLANS_LOCAL,
                KEY_PLAYERS_GLOBAL,
                KEY_PLAYERS_LOCAL
            ))
        {
            // On failed validation the existing arrays are kept and no event fires.
            return;
        }

        set_data(response.ResponseData);
    }

    #endregion

    /// <summary>
    /// Registers this component as the singleton instance when Unity wakes it.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }
}
