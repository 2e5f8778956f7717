/*
 * Exchanges achievement data with the game server: posting progress, loading the player's list,
 * and two debug calls that reset one achievement or force its progress. Every request is a
 * dictionary holding an action name, the session token and all ids from UserIDs. It is sent
 * through a new AchievementsApiRelay whose finish event calls back into this class. Requests are
 * skipped while the player is logged out or a token renewal is pending. Loaded entries are parsed
 * into CoreTech.Achievement objects and handed out through a static event, and the two debug calls
 * report a bool result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class GCAchievements : Singleton<GCAchievements> 
{
    #region CONST

    private const string ACTION_ACHIEVEMENTS_POST = "achievements/post";

    private const string ACTION_ACHIEVEMENTS_GET = "achievements/get_achievements";

    private const string ACTION_ACHIEVEMENT_RESET = "achievements/reset_achievement";

    private const string ACTION_ACHIEVEMENT_PROGRESS = "achievements/progress_achievement";

    private const string KEY_ACTION = "action";
    private const string KEY_SESSION_TOKEN = "session_token";

    private const string KEY_ACHIEVEMENTS = "achievements";
    private const string KEY_IDENTIFIER = "identifier";
    private const string KEY_DISPLAY_NAME = "name";
    private const string KEY_DESCRIPTION = "description";
    private const string KEY_CURRENT_AMOUNT = "progress";
    private const string KEY_TARGET_AMOUNT = "target";
    private const string KEY_CLAIMED = "claimed";
    private const string KEY_HIDDEN = "hidden";
    private const string KEY_ADDITIONAL_DATA = "additional_data";

    private const string KEY_NEW_AMOUNT = "amount";

    #endregion CONST

    #region Events

    /// <summary>
    /// Raised only when a load produced a list. Subscribers may receive an empty list if every
    /// entry failed to parse.
    /// </summary>
    public static event System.Action<List<AchievementBase>> on_achievement_progress_received_event;

    public static event System.Action<bool> on_achievement_reset_event;

    public static event System.Action<bool> on_achievement_forced_progress_event;

    #endregion Events

    #region Variables

    /// <summary>
    /// Prevents overlapping loads. load_data sets it, and on_achievement_updates clears it on every
    /// exit path of the load listener.
    /// </summary>
    private bool m_load_in_progress = false;

    #endregion Variables

    #region Public Methods

    public void init()
    {

    }

    /// <summary>
    /// For a logged-out or renewing player this returns before anything is copied, so the given
    /// achievements are not sent.
    /// </summary>
    public void post_data(List<AchievementBase> achievements)
    {
        if (!AccountsManager.Instance.IsLoggedIn)
        {
            // Don't want to throw, just fail silntly, no need to have events or bugsnag pinged about achievements failing to load if someone needs to login to play the game, it's expected for many platform.
            // For the platforms that it's not expected, the achievements will still load later once they're logged in.
            return;
        }

        if (AccountsManager.Instance.RenewTokenPending)
        {
             // Don't want to throw, just fail silntly, no need to have events or bugsnag pinged about achievements failing to load if someone needs to login to play the game, it's expected for many platform.
            // For the platforms that it's not expected, the achievements will still load later once they're logged in.
            return;
        }

        // Each achievement is flattened into a dictionary keyed by the server's field names;
        // current progress goes under "progress" and the goal under "target".
        List< Dictionary<string, object> > send_achievements_data = new List< Dictionary<string, object> >();

        foreach (AchievementBase achievement in achievements)
        {
            Dictionary<string,object> achievement_data = new Dictionary<string, object>();
            achievement_data[KEY_IDENTIFIER] = achievement.Identifier;
            achievement_data[KEY_CURRENT_AMOUNT] = achievement.CurrentAmount;
            achievement_data[KEY_TARGET_AMOUNT] = achievement.TargetAmount;
            achievement_data[KEY_HIDDEN] = achievement.IsHidden;
            achievement_data[KEY_CLAIMED] = achievement.HasClaimed;
            achievement_data[KEY_ADDITIONAL_DATA] = achievement.AdditionalData;

            send_achievements_data.Add(achievement_data);
        }

        Dictionary<string, object> send_data = new Dictionary<string, object>();
        send_data[KEY_ACTION] = ACTION_ACHIEVEMENTS_POST;
        send_data[KEY_ACHIEVEMENTS] = send_achievements_data;
        send_data[KEY_SESSION_TOKEN] = AccountsManager.Instance.SessionToken;

        // User ids are added after the fixed keys, so an id whose key equals action, achievements
        // or session_token would overwrite that entry.
        UserIDs.get_all_available_ids().ToList().ForEach(x => { send_data[x.Key] = x.Value; });

        AchievementsApiRelay relay = new AchievementsApiRelay(send_data);
        relay.on_call_finished_event += on_post_data_finished_listener;

        relay.send();
    }

    /// <summary>
    /// Success and failure both end here without any further action or event.
    /// </summary>
    private void on_post_data_finished_listener(object obj)
    {
        AchievementsApiRelay relay = obj as AchievementsApiRelay;
        if (relay == null)
        {
            // This would be thanks to a server error, don't really need to notify the user
            return;
        }

        if (relay.ResponseErrorCode != GCServerRelay.ErrorCode.NoError)
        {
            // This would be thanks to a server error, don't really need to notify the user
            return;
        }
    }

    public void load_data()
    {
        if (!AccountsManager.Instance.IsLoggedIn || AccountsManager.Instance.RenewTokenPending)
        {
            // Don't want to throw, just fail silntly, no need to have events or bugsnag pinged about achievements failing to load if someone needs to login to play the game, it's expected for many platform.
            // For the platforms that it's not expected, the achievements will still load later once they're logged in.
            return;
        }

        // A second call while a load is pending returns without queueing anything, so the caller
        // only ever sees the first load's result.
        if (m_load_in_progress)
        {
            return;
        }

        m_load_in_progress = true;

        Dictionary<string, object> send_data = new Dictionary<string, object>();
        send_data[KEY_ACTION] = ACTION_ACHIEVEMENTS_GET;
        send_data[KEY_SESSION_TOKEN] = AccountsManager.Instance.SessionToken;

        UserIDs.get_all_available_ids().ToList().ForEach(x => { send_data[x.Key] = x.Value; });

        AchievementsApiRelay relay = new AchievementsApiRelay(send_data);
        relay.on_call_finished_event += on_achievement_data_loaded_listener;

        relay.send();
    }

    /// <summary>
    /// Every early exit calls on_achievement_updates with no list, which clears the in-progress
    /// flag without raising the event. An empty achievements array counts as one of these exits.
    /// </summary>
    private void on_achievement_data_loaded_listener(object obj)
    {
        // Attempt to parse the data into AchievementBases
        AchievementsApiRelay relay = obj as AchievementsApiRelay;
        if (relay == null)
        {
            on_achievement_updates();
            return;
        }

        if (relay.ResponseErrorCode != GCServerRelay.ErrorCode.NoError)
        {
            on_achievement_updates();
            return;
        }

        Dictionary<string, object> response_data = relay.ResponseData;
        if (response_data == null)
        {
            on_achievement_updates();
            return;
        }

        object achievements_raw_list_data;
        if (!response_data.TryGetValue(KEY_ACHIEVEMENTS, out achievements_raw_list_data))
        {
            on_achievement_updates();
            return;
        }

        List<object> achievements_raw_list = achievements_raw_list_data as List<object>;
        if (achievements_raw_list == null)
        {
            on_achievement_updates();
            return;
        }

        if (achievements_raw_list.Count <= 0)
        {
            on_achievement_updates();
            return;
        }

        List<AchievementBase> achievements = new List<AchievementBase>();
        // An entry is skipped if it isn't a dictionary, lacks an identifier, or its progress or
        // target isn't a double. For example, progress 3.0 and target 10.0 give an achievement at
        // 3 of 10, while a target stored as an integer type drops the whole entry.
        foreach (object obj_achievement_data in achievements_raw_list)
        {
            Dictionary<string, object> achievement_data = obj_achievement_data as Dictionary<string, object>;
            if (achievement_data == null)
            {
                continue;
            }

            string identifier;

            string display_name = string.Empty;
            string description = string.Empty;
            float current_amount, target_amount;
            bool is_hidden = false;
            bool claimed = false;
            string additional_data = string.Empty;

            try
            {
                object obj_data;

                // Required
                if (!achievement_data.TryGetValue(KEY_IDENTIFIER, out obj_data))
                {
                    continue;
                }
                // The identifier key is required, but a non-string value becomes null instead of
                // causing the entry to be skipped.
                identifier = obj_data as string;

                if (!achievement_data.TryGetValue(KEY_CURRENT_AMOUNT, out obj_data)
                    || !(obj_data is double))
                {
                    continue;
                }
                // The double is narrowed to float, so values needing more than float precision
                // lose digits.
                current_amount = Convert.ToSingle((double)obj_data);

                if (!achievement_data.TryGetValue(KEY_TARGET_AMOUNT, out obj_data)
                    || !(obj_data is double))
                {
                    continue;
                }
                target_amount = Convert.ToSingle((double)obj_data);

                // Optional
                if (achievement_data.TryGetValue(KEY_DISPLAY_NAME, out obj_data))
                {
                    // A name or description that is present but not a string becomes null,
                    // replacing the empty-string default.
                    display_name = obj_data as string;
                }

                if (achievement_data.TryGetValue(KEY_DESCRIPTION, out obj_data))
                {
                    description = obj_data as string;
                }

                if (achievement_data.TryGetValue(KEY_HIDDEN, out obj_data)
                    && obj_data is bool)
                {
                    is_hidden = (bool)obj_data;
                }

                if (achievement_data.TryGetValue(KEY_CLAIMED, out obj_data)
                    && obj_data is bool)
                {
                    claimed = (bool)obj_data;
                }

                if (achievement_data.TryGetValue(KEY_ADDITIONAL_DATA, out obj_data))
                {
                    additional_data = obj_data as string;
                }
            
                // The constructor takes the target before the current amount. An exception while
                // building one entry drops only that entry.
                AchievementBase achievement = new CoreTech.Achievement(identifier, target_amount, current_amount, display_name, description, is_hidden, claimed, additional_data);
                achievements.Add(achievement);
            }
            catch (Exception e)
            {
                // Do nothing -- an error has occurred with one of the data members
            }
        }

        // Update with what we got
        on_achievement_updates(achievements);
    }

    /// <summary>
    /// The load flag is cleared first, so a new load can start even when there is nothing to
    /// report.
    /// </summary>
    private void on_achievement_updates(List<AchievementBase> achievements = null)
    {
        m_load_in_progress = false;
        if (achievements == null)
        {
            return;
        }

        if (on_achievement_progress_received_event != null)
        {
            on_achievement_progress_received_event.Invoke(achievements);
        }
    }

    /// <summary>
    /// This debug call returns silently for a logged-out player, a pending token renewal or an
    /// empty identifier. In those cases on_achievement_reset_event is not raised.
    /// </summary>
    public void DEBUG_reset_achievement(string identifier)
    {
        if (!AccountsManager.Instance.IsLoggedIn)
        {
            return;
        }

        if (AccountsManager.Instance.RenewTokenPending)
        {
            return;
        }

        if (string.IsNullOrEmpty(identifier))
        {
            return;
        }

        Dictionary<string, object> send_data = new Dictionary<string, object>();
        send_data[KEY_ACTION] = ACTION_ACHIEVEMENT_RESET;
        send_data[KEY_IDENTIFIER] = identifier;
        send_data[KEY_SESSION_TOKEN] = AccountsManager.Instance.SessionToken;

        UserIDs.get_all_available_ids().ToList().ForEach(x => { send_data[x.Key] = x.Value; });

        AchievementsApiRelay relay = new AchievementsApiRelay(send_data);
        relay.on_call_finished_event += on_reset_achievements_listener;

        relay.send();
    }

    /// <summary>
    /// Reports false for a missing relay or any server error code, and true otherwise.
    /// </summary>
    private void on_reset_achievements_listener(object obj)
    {
        AchievementsApiRelay relay = obj as AchievementsApiRelay;
        if (relay == null)
        {
            if (on_achievement_reset_event != null)
                on_achievement_reset_event(false);
            return;
        }

        if (relay.ResponseErrorCode != GCServerRelay.ErrorCode.NoError)
        {
            if (on_achievement_reset_event != null)
                on_achievement_reset_event(false);
            return;
        }

        if (on_achievement_reset_event != null)
            on_achievement_reset_event(true);
    }

    /// <summary>
    /// Sends the new amount exactly as given; unlike post_data, no target is included.
    /// </summary>
    public void DEBUG_force_progress_achievement(string identifier, float new_amount)
    {
        if (!AccountsManager.Instance.IsLoggedIn)
        {
            return;
        }

        if (AccountsManager.Instance.RenewTokenPending)
        {
            return;
        }

        if (string.IsNullOrEmpty(identifier))
        {
            return;
        }

        Dictionary<string, object> send_data = new Dictionary<string, object>();
        send_data[KEY_ACTION] = ACTION_ACHIEVEMENT_PROGRESS;
        send_data[KEY_IDENTIFIER] = identifier;
        send_data[KEY_SESSION_TOKEN] = AccountsManager.Instance.SessionToken;
        send_data[KEY_NEW_AMOUNT] = new_amount;

        UserIDs.get_all_available_ids().ToList().ForEach(x => { send_data[x.Key] = x.Value; });

        AchievementsApiRelay relay = new AchievementsApiRelay(send_data);
        relay.on_call_finished_event += on_force_achievement_progress_listener;

        relay.send();
    }

    /// <summary>
    /// Uses the same result rule as the reset listener: false for a missing relay or an error code,
    /// true otherwise.
    /// </summary>
    private void on_force_achievement_progress_listener(object obj)
    {
        AchievementsApiRelay relay = obj as AchievementsApiRelay;
        if (relay == null)
        {
            if (on_achievement_forced_progress_event != null)
                on_achievement_forced_progress_event(false);
            return;
        }

        if (relay.ResponseErrorCode != GCServerRelay.ErrorCode.NoError)
        {
            if (on_achievement_forced_progress_event != null)
                on_achievement_forced_progress_event(false);
            return;
        }

        if (on_achievement_forced_progress_event != null)
            on_achievement_forced_progress_event(true);
    }

    #endregion Public Methods
}
