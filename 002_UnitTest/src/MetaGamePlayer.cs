/*
 * Drives sign-in for the player's "GCSocialAccount" through the AccountsManager singleton and
 * reports progress through LoginStatus and static events. setup must run first: it subscribes the
 * token-renewal and session-expiry listeners and marks the player busy until the first token
 * renewal finishes. login_or_create_gc then either logs in or creates an account. Each of those
 * requests subscribes a one-shot listener that unsubscribes itself as soon as it runs. A
 * successful account step hashes the GCID into BattleID, passes the GCID to the A/B test manager,
 * starts a server session and requests initial game data, and that final result ends the attempt
 * through on_login_result.
 */
using System;
using System.Collections.Generic;

#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

public class MetaGamePlayer
{
    /// <summary>
    /// SaveSystem keys; the values they hold persist locally, so the account-created flag and GUID
    /// survive between runs.
    /// </summary>
    private const string SAVE_KEY_GC_ACCOUNT_CREATED = "MetaGamePlayer::GCAccountCreated";
    private const string SAVE_KEY_SERVER_NAME = "MetaGamePlayer::Server";
    private const string SAVE_KEY_USER_GUID = "MetaGamePlayer::UserGUID";

    /// <summary>
    /// Service type of the request in flight; empty means idle, and IsBusy is derived from it. Only
    /// the token-renewal listener and on_login_result clear it, so a login or creation stays busy
    /// until game data initialization reports back.
    /// </summary>
    private string m_last_service_type = string.Empty;

    public static event Action on_player_account_created_event;
    public static event Action on_player_login_begin_event;
    public static event Action<bool> on_player_login_event;
    public static event Action<string, bool> on_player_logout_event;
    public static event Action<string> on_leanplum_user_id_set_event;

    /// <summary>
    /// SHA-256 hash of the AccountsManager GCID, set after each successful login, account creation
    /// or refresh_account_data.
    /// </summary>
    public string BattleID { get; private set; }
    public LoginStatus LoginStatus { get; private set; }
    public bool IsBusy { get { return !string.IsNullOrEmpty(m_last_service_type); } }
    /// <summary>
    /// Read from SaveSystem on every access. Setting it to true also raises
    /// on_player_account_created_event; setting it to false raises nothing.
    /// </summary>
    public bool IsGCAccountCreated
    {
        get { return SaveSystem.get_bool(SAVE_KEY_GC_ACCOUNT_CREATED, false); }

        private set
        {
            SaveSystem.set_bool(SAVE_KEY_GC_ACCOUNT_CREATED, value);
            if (value && on_player_account_created_event != null)
            {
                on_player_account_created_event();
            }
        }
    }
    /// <summary>
    /// Reads the level held by PlayerResourceManager; nothing is cached here.
    /// </summary>
    public int Level { get { return MonoBehaviourSingleton<PlayerResourceManager>.Instance.PlayerLevel; } }
    /// <summary>
    /// The user GUID last saved through SaveSystem; empty when none is stored.
    /// </summary>
    public string UserGUID
    {
        get { return SaveSystem.get_string(SAVE_KEY_USER_GUID, string.Empty); }

        private set
        {
            SaveSystem.set_string(SAVE_KEY_USER_GUID, value);
        }
    }

    /// <summary>
    /// The begin event fires before any check, so listeners see it even when the request is later
    /// dropped because IsBusy is set.
    /// </summary>
    public void login_or_create_gc()
    {
        if (on_player_login_begin_event != null)
        {
            on_player_login_begin_event();
        }

        // With an existing account the saved GUID takes precedence. If none is saved, the current
        // one from UserIDs is stored. If the two differ, UserIDs.reset_user_guid is called with
        // the saved value before logging in.
        if (IsGCAccountCreated)
        {
            string ug_guid = UserIDs.get_user_id(UserIDType.UserGUID);
            if (string.IsNullOrEmpty(UserGUID))
            {
                UserGUID = ug_guid;
            }
            else if (UserGUID != ug_guid)
            {
                UserIDs.reset_user_guid(UserGUID);
            }
            login("GCSocialAccount");
        }
        else
        {
            create_account("GCSocialAccount");
            // Read right after create_account is called. When the server reports the GUID in use,
            // the create listener resets it and saves the new value once the account is created.
            UserGUID = UserIDs.get_user_id(UserIDType.UserGUID);
        }
    }

    /// <summary>
    /// Ignored while another request is in flight. The logout listener is attached before the
    /// request is made, so the reply is not missed, and it detaches itself on the first reply.
    /// </summary>
    public void logout()
    {
        if (this.IsBusy)
        {
            return;
        }

        LoginStatus = LoginStatus.LoggingOut;
        AccountsManager.on_account_logout_event += on_account_logout_listener;
        Singleton<AccountsManager>.Instance.logout("GCSocialAccount");
    }

    /// <summary>
    /// Acts only when AccountsManager already reports a login. It reruns the post-login steps
    /// (BattleID, A/B test user id, session start) without sending a new login request.
    /// </summary>
    public void refresh_account_data()
    {
        if (Singleton<AccountsManager>.Instance.IsLoggedIn)
        {
            BattleID = CryptoHelper.hash_sha256(Singleton<AccountsManager>.Instance.GCID);
            set_leanplum_user_id(Singleton<AccountsManager>.Instance.GCID);
            start_session();
        }
    }

    /// <summary>
    /// Status and the busy flag are set before initialize, so a renewal that finishes during
    /// initialize is not overwritten afterwards.
    /// </summary>
    public void setup()
    {
        add_listeners();

        LoginStatus = LoginStatus.RenewingToken;
        m_last_service_type = "GCSocialAccount";
        Singleton<AccountsManager>.Instance.initialize();
    }

    /// <summary>
    /// The Conditional attributes make the compiler drop every call to this method unless DEBUG or
    /// UNITY_EDITOR is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_clear_account()
    {
        // The flags below are cleared at once, while the logout completes later through its
        // listener. logout does nothing if a request is in flight.
        if (Singleton<AccountsManager>.Instance.IsLoggedIn)
        {
            logout();
        }

        IsGCAccountCreated = false;
        UserGUID = string.Empty;
    }

    /// <summary>
    /// Calls are compiled out the same way. It only sends the debug expire action while logged in.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
    public void debug_expire_session()
    {
        if (Singleton<AccountsManager>.Instance.IsLoggedIn)
        {
            RESTfulServerCallManager.send(RESTfulActionType.DebugSessionHandlingExpire, (Dictionary<string, object>)null);
        }
    }

    /// <summary>
    /// Both AccountsManager and GCSocialManager can report the end of a token renewal; the shared
    /// listener detaches from both on the first report.
    /// </summary>
    private void add_listeners()
    {
        AccountsManager.on_account_renew_token_finished_event += on_account_renew_token_finished_listener;
        GCSocialManager.on_account_renew_token_finished_event += on_account_renew_token_finished_listener;
        RESTfulServerCallBase.on_restful_server_call_session_expired_event += on_restful_server_call_session_expired_listener;
    }

    /// <summary>
    /// Same busy guard as login. The create listener stays subscribed across GUID-in-use retries.
    /// </summary>
    private void create_account(string service_type)
    {
        if (this.IsBusy)
        {
            return;
        }

        m_last_service_type = service_type;
        LoginStatus = LoginStatus.CreatingAccount;

        AccountsManager.on_account_login_event += on_account_create_listener;
        Singleton<AccountsManager>.Instance.create_account(service_type, string.Empty, string.Empty);
    }

    /// <summary>
    /// Being logged in is checked before IsBusy, so a refresh happens even while another request is
    /// pending.
    /// </summary>
    private void login(string service_type)
    {
        if (Singleton<AccountsManager>.Instance.IsLoggedIn)
        {
            refresh_account_data();
            return;
        }

        if (this.IsBusy)
        {
            return;
        }

        m_last_service_type = service_type;
        LoginStatus = LoginStatus.LoggingIn;

        AccountsManager.on_account_login_event += on_account_login_listener;
        Singleton<AccountsManager>.Instance.login(service_type, string.Empty, string.Empty);
    }

    /// <summary>
    /// The A/B test user id is the raw GCID, while BattleID holds its hash.
    /// </summary>
    private void set_leanplum_user_id(string user_id)
    {
        Singleton<ABTestManager>.Instance.user_id = user_id;
        if (on_leanplum_user_id_set_event != null)
        {
            on_leanplum_user_id_set_event(user_id);
        }
    }

    private void start_session()
    {
        RESTfulServerCall.start_session(init_game_data);
    }

    /// <summary>
    /// Detaching from both sources is harmless when only one was attached, because removing an
    /// absent handler from a C# event does nothing. The successful flag is not checked, so status
    /// becomes RenewedToken either way.
    /// </summary>
    private void on_account_renew_token_finished_listener(bool successful)
    {
        AccountsManager.on_account_renew_token_finished_event -= on_account_renew_token_finished_listener;
        GCSocialManager.on_account_renew_token_finished_event -= on_account_renew_token_finished_listener;

        LoginStatus = LoginStatus.RenewedToken;
        m_last_service_type = string.Empty;
    }

    /// <summary>
    /// Detaches first so each reply is handled once. On GUID-in-use with a suggested name, it
    /// reattaches, switches UserIDs to the suggestion and retries with the same service type. This
    /// repeats for as long as the server keeps answering that way.
    /// </summary>
    private void on_account_create_listener(AccountResponseInfo response)
    {
        AccountsManager.on_account_login_event -= on_account_create_listener;

        if (response.ErrorCode == AccountErrorCode.USER_GUID_IN_USE && !string.IsNullOrEmpty(response.SuggestedUsername))
        {
            AccountsManager.on_account_login_event += on_account_create_listener;
            UserIDs.reset_user_guid(response.SuggestedUsername);
            Singleton<AccountsManager>.Instance.create_account(m_last_service_type, string.Empty, string.Empty);
        }
        else if (response.ErrorCode != AccountErrorCode.NONE)
        {
            LoginStatus = LoginStatus.CreateAccountFailed;

            on_login_result(false);
        }
        else
        {
            // On success the created flag and the GUID now held by UserIDs are saved, and
            // Main.save is called, all before the session starts. So a GUID changed by a retry is
            // the one persisted.
            LoginStatus = LoginStatus.LoggedIn;
            IsGCAccountCreated = true;
            UserGUID = UserIDs.get_user_id(UserIDType.UserGUID);
            Main.save();

            BattleID = CryptoHelper.hash_sha256(Singleton<AccountsManager>.Instance.GCID);
            set_leanplum_user_id(Singleton<AccountsManager>.Instance.GCID);

            start_session();
        }
    }

    /// <summary>
    /// Unlike creation, a successful login leaves LoginStatus unchanged until game data
    /// initialization sets it.
    /// </summary>
    private void on_account_login_listener(AccountResponseInfo response)
    {
        AccountsManager.on_account_login_event -= on_account_login_listener;

        if (response.ErrorCode != AccountErrorCode.NONE)
        {
            LoginStatus = LoginStatus.LoginFailed;
            on_login_result(false);
        }
        else
        {
            BattleID = CryptoHelper.hash_sha256(Singleton<AccountsManager>.Instance.GCID);
            set_leanplum_user_id(Singleton<AccountsManager>.Instance.GCID);

            start_session();
        }
    }

    /// <summary>
    /// Status becomes LoggedOut whether or not the logout succeeded; the outcome is only passed on
    /// to event subscribers.
    /// </summary>
    private void on_account_logout_listener(string service_type, bool successful)
    {
        AccountsManager.on_account_logout_event -= on_account_logout_listener;

        LoginStatus = LoginStatus.LoggedOut;

        if (on_player_logout_event != null)
        {
            on_player_logout_event(service_type, successful);
        }
    }

    /// <summary>
    /// Ends every login or creation attempt. The busy flag is cleared before subscribers run, so
    /// they can start another request.
    /// </summary>
    private void on_login_result(bool successful)
    {
        m_last_service_type = string.Empty;

        if (on_player_login_event != null)
        {
            on_player_login_event(successful);
        }
    }

    /// <summary>
    /// Runs as the completion callback of start_session and is the last step before
    /// on_player_login_event.
    /// </summary>
    private void init_game_data()
    {
        RESTfulServerCallManager.send(RESTfulActionType.AccountInitGameData, this.on_init_game_data_call_finished);
    }

    /// <summary>
    /// Either outcome finishes the attempt; the status records whether data initialization failed.
    /// </summary>
    private void on_init_game_data_call_finished(System.Object obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(response))
        {
            LoginStatus = LoginStatus.InitializeDataFailed;

            on_login_result(false);
            return;
        }

        LoginStatus = LoginStatus.InitializedData;
        on_login_result(true);
    }

    /// <summary>
    /// Re-enters the renewing state and marks the player busy. Only the AccountsManager renewal
    /// event is reattached here.
    /// </summary>
    private void on_restful_server_call_session_expired_listener()
    {
        AccountsManager.on_account_renew_token_finished_event += on_account_renew_token_finished_listener;
        LoginStatus = LoginStatus.RenewingToken;
        m_last_service_type = "GCSocialAccount";
        Singleton<AccountsManager>.Instance.renew_token();
    }
}
