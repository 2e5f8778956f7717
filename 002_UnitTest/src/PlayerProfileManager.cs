/*
 * Keeps the local player's profile and fetches other players' profiles on request through
 * ProfileGetProfile. load runs once CardManager is set up and triggers the first forced refresh;
 * that result marks the manager set up and raises on_loaded_event. After that, chest openings,
 * deck activation or saving, level-ups and trophy changes not caused by Setup each force another
 * refresh. Replies are parsed into a new PlayerProfile. One whose tag matches PlayerTag replaces
 * LocalProfile and reports arena changes.
 */
using System;
using System.Collections.Generic;

#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

public class PlayerProfileManager : IServerDataManager
{
    private const string KEY_NAME = "name";
    private const string KEY_PLAYER_TAG = "player_tag";

    public event Action<bool> on_display_name_set_event;
    public event Action<IServerDataManager, bool> on_loaded_event;
    public event Action<PlayerProfile> on_player_profile_refreshed_event;
    public event Action<int, int> on_arena_level_changed_event;

    public bool IsSetup { get; private set; }
    public PlayerProfile LocalProfile { get; private set; }
    public string PlayerTag { get; private set; }
    /// <summary>
    /// Loading waits until CardManager has finished its setup.
    /// </summary>
    public bool IsReadyToLoad { get { return Main.CardManager.IsSetup; } }

    public void load()
    {
        if (IsSetup || !IsReadyToLoad)
        {
            return;
        }

        refresh_profile();
    }

    /// <summary>
    /// Listeners attach here, before load, so events raised between setup and load already trigger
    /// refreshes.
    /// </summary>
    public void setup()
    {
        add_listeners();
        IsSetup = false;
    }

    public void shutdown()
    {
        remove_listeners();

        IsSetup = false;

        LocalProfile = null;
    }

    /// <summary>
    /// Answers from the cache, synchronously, when a local profile exists, no refresh is forced,
    /// and the tag is empty or matches. Otherwise it asks the server, sending player_tag only when
    /// one is given. The callback gets null on a failed or unparsable reply.
    /// </summary>
    public void get_profile(Action<PlayerProfile> callback, string player_tag = null, bool force_refresh = false)
    {
        if (LocalProfile != null && !force_refresh)
        {
            if (string.IsNullOrEmpty(player_tag) || LocalProfile.Tag == player_tag)
            {
                callback(LocalProfile);
                return;
            }
        }

        Dictionary<string, System.Object> data = new Dictionary<string, System.Object>();
        if (!string.IsNullOrEmpty(player_tag))
        {
            data[KEY_PLAYER_TAG] = player_tag;
        }

        RESTfulServerCallManager.send(RESTfulActionType.ProfileGetProfile, data, (response) => this.on_get_profile_call_finished(response, callback));
    }

    public void refresh_profile()
    {
        get_profile(this.on_refresh_profile, null, true);
    }

    public void set_display_name(string display_name)
    {
        Dictionary<string, System.Object> data = new Dictionary<string, System.Object>();
        data[KEY_NAME] = display_name;

        RESTfulServerCallManager.send(RESTfulActionType.ProfileNameChange, data, this.on_set_display_name_finished);
    }

    private void add_listeners()
    {
        ChestBase.on_chest_open_event += on_chest_open_listener;
        Deck.on_deck_activated_event += on_deck_activated_listener;
        Deck.on_deck_saved_event += on_deck_saved_listener;
        PlayerResource.on_trophy_changed_event += on_trophy_changed_listener;
        PlayerResourceManager.on_player_level_up_finished_event += on_player_level_up_finished_listener;
    }

    private void remove_listeners()
    {
        ChestBase.on_chest_open_event -= on_chest_open_listener;
        Deck.on_deck_activated_event -= on_deck_activated_listener;
        Deck.on_deck_saved_event -= on_deck_saved_listener;
        PlayerResource.on_trophy_changed_event -= on_trophy_changed_listener;
        PlayerResourceManager.on_player_level_up_finished_event -= on_player_level_up_finished_listener;
    }

    private void on_chest_open_listener(ChestBase chest, ChestRewardData data)
    {
        this.refresh_profile();
    }

    private void on_deck_activated_listener(Deck deck)
    {
        this.refresh_profile();
    }

    private void on_deck_saved_listener(Deck deck)
    {
        this.refresh_profile();
    }

    private void on_player_level_up_finished_listener()
    {
        this.refresh_profile();
    }

    private void on_trophy_changed_listener(int amount, int delta, PlayerResourceSource source)
    {
        if (source != PlayerResourceSource.Setup)
        {
            this.refresh_profile();
        }
    }

    /// <summary>
    /// A null profile leaves the cache alone. Only the first refresh raises on_loaded_event, with
    /// false if that refresh failed. IsSetup still becomes true in that case, so load will not
    /// retry.
    /// </summary>
    private void on_refresh_profile(PlayerProfile profile)
    {
        if (profile != null)
        {
            this.LocalProfile = profile;
            this.PlayerTag = profile.Tag;

            if (on_player_profile_refreshed_event != null)
            {
                on_player_profile_refreshed_event(profile);
            }
        }

        if(IsSetup)
        {
            return;
        }

        IsSetup = true;
        if (on_loaded_event != null)
        {
            on_loaded_event(this, profile != null);
        }
    }

    /// <summary>
    /// Success is judged from the error code, and the result of validate_response is not used. On
    /// success the reply is parsed as profile data with no callback, which can update LocalProfile.
    /// A null reply raises no event.
    /// </summary>
    private void on_set_display_name_finished(object obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;
        if (response == null)
        {
            return;
        }

        RESTfulServerCallManager.validate_response(response);
        bool success = response.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.None;
        if(success)
        {
            on_get_profile_call_finished(obj, null);
        }

        if(on_display_name_set_event != null)
        {
            on_display_name_set_event(success);
        }
    }

    /// <summary>
    /// Replies for other players never touch LocalProfile. On the first refresh PlayerTag is still
    /// unset, so on_refresh_profile fills the cache instead.
    /// </summary>
    private void on_get_profile_call_finished(object obj, Action<PlayerProfile> callback)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(response))
        {
            if (callback != null)
            {
                callback(null);
            }
            return;
        }

        PlayerProfile profile = new PlayerProfile();
        if (!profile.apply_data(response.ResponseData))
        {
            profile = null;
        }
        else if(profile.Tag == this.PlayerTag)
        {
            // With no previous profile the new one stands in, so no arena change is reported.
            // Example: ArenaID 3 before and 4 after raises the event with (3, 4).
            PlayerProfile old_profile = LocalProfile ?? profile;
            this.LocalProfile = profile;

            if (old_profile.ArenaID != profile.ArenaID && on_arena_level_changed_event != null)
            {
                on_arena_level_changed_event(old_profile.ArenaID, profile.ArenaID);
            }
        }

        if (callback != null)
        {
            callback(profile);
        }
    }
}
