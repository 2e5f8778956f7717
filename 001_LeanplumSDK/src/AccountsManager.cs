using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the backend login state (GC ID, session token, display name), keeps it in PlayerPrefs and
/// coordinates social account adapters.
/// </summary>
public class AccountsManager : Singleton<AccountsManager>
{
	#region Constants

	// actions
	private const string ACTION_ACCOUNT_CREATE    = "account/create";
	private const string ACTION_ACCOUNT_LOGIN     = "account/login";
	private const string ACTION_ACCOUNT_LOGOUT    = "account/logout";
	/// <summary>
	/// Used both for display name changes and for linking social accounts.
	/// </summary>
	private const string ACTION_ACCOUNT_CHANGE    = "account/id_change_link";
	private const string ACTION_ACCOUNT_RENEW_TOKEN = "account/token_renew";

	// keys
	private const string KEY_GC_ID			 = "gc_id";
	private const string KEY_SESSION_TOKEN	 = "session_token";
	private const string KEY_ACTION			 = "action";
	private const string KEY_SUGGESTED_USERNAME = "suggested";
	private const string KEY_USERNAME		 = "username";
	private const string KEY_PASSWORD_HASH	 = "password_hash";
	private const string KEY_NEW_PASSWORD_HASH = "new_password_hash";
	private const string KEY_DISPLAY_NAME	  = "player_name";
	private const string KEY_VENDOR_ID		 = "vendor_id";
	private const string KEY_ADVERTISER_ID	 = "advertiser_id";

	// player prefs keys
	private const string SAVE_KEY_GC_ID			 = "AccountsManager::gc_id";
	private const string SAVE_KEY_SESSION_TOKEN	 = "AccountsManager::session_token";
	private const string SAVE_KEY_DISPLAY_NAME	  = "AccountsManager::display_name";

	// mockup test callback usernames
	private const string VALID_USER_NAME	 = "valid";
	private const string INVALID_USER_NAME   = "invalid";


	// maps social service type to account ID key strings
	private static readonly Dictionary<string, string> KEYS_ID =
	new Dictionary<string, string>
	{
		{ "DalraTec",      "gc_id"       },
		{ "Facebook",        "facebook_id" },
		{ "GameCenter",      "gamecenter_id" },
		{ "GooglePlayGames", "gpgs_id" },
		{ "GameCircle",      "amazon_id" },
	};

	// maps social service type to session token key strings
	private static readonly Dictionary<string, string> KEYS_SESSION_TOKEN =
	new Dictionary<string, string>
	{
		{ "DalraTec",      "gc_session_token" },
		{ "Facebook",        "facebook_session_token" },
		{ "GameCenter",      "gamecenter_session_token" },
		{ "GooglePlayGames", "gpgs_session_token" },
		{ "GameCircle",      "amazon_session_token" },
	};

	public const string GC_SOCIAL_ADAPTER_NAME = "GCSocialAccount";

	#endregion

	// events
	public static event Action<string> on_account_exists_event = null;
	public static event Action<AccountResponseInfo> on_account_login_event = null;
	public static event Action<bool> on_account_add_event = null;
	public static event Action<string, bool> on_account_logout_event = null;
	public static event Action<bool> on_accounts_logout_event = null;
	public static event Action on_account_renew_token_started_event = null;
	public static event Action<bool> on_account_renew_token_finished_event = null;
	public static event Action<bool, string> on_account_change_event = null; // (bool changeSucceeded, string suggestedUsername)

	// member variables
	public string GCID { get; private set; }
	public string SessionToken { get; private set; }
	public string DisplayName { get; private set; }
	public bool RenewTokenPending { get; private set; }
	/// <summary>
	/// A pending renew counts as logged in even though SessionToken is cleared while it runs.
	/// </summary>
	public bool IsLoggedIn { get { return !string.IsNullOrEmpty(SessionToken) || RenewTokenPending == true; } }

	/// <summary>
	/// Only one display name change or account link may run at a time; every path through
	/// on_account_change_result clears it.
	/// </summary>
	private bool m_account_change_in_progress = false;
	static ReadOnlyCollection<AccountAdapterBase> s_account_adapters = null;

	public void initialize ()
	{
		// Must run before any other call; the adapter list stays null until then.
		s_account_adapters = AccountAdapterConfig.AccountAdapters;

		GCID = PlayerPrefs.GetString (SAVE_KEY_GC_ID, string.Empty);
		SessionToken = PlayerPrefs.GetString (SAVE_KEY_SESSION_TOKEN, string.Empty);
		DisplayName = PlayerPrefs.GetString (SAVE_KEY_DISPLAY_NAME, string.Empty);

		// initialize all the social account adapters
		foreach (AccountAdapterBase account_adapter in s_account_adapters)
		{
			// Listeners are added on each call, so calling initialize twice delivers each adapter
			// event twice.
			account_adapter.OnRenewSessionTokenStartedEvent += on_social_account_renew_session_token_started_listener;
			account_adapter.OnSessionTokenChangedEvent      += on_social_account_session_token_changed_listener;
			account_adapter.OnLogoutCompleteEvent           += on_social_account_logout_finished_listener;
			account_adapter.init();
		}

		// call renew session token if we are not logged into the GC social account
		AccountAdapterBase gc_account_adapter = get_account_adapter(GC_SOCIAL_ADAPTER_NAME);
		// With no GC adapter or a logged-out one, the token is renewed through the server;
		// renew_token logs out when no token is stored.
		if (gc_account_adapter == null ||  gc_account_adapter.IsLoggedIn == false)
		{
			renew_token();
		}
	}

	public AccountAdapterBase get_account_adapter (string service_type)
	{
		// Returns null when no adapter has that name.
		return s_account_adapters.ToList().Find(x => x.AdapterName == service_type);
	}

	#region Client to server calls
	public void create_account(string service_type, string username = "", string password_hash = "")
	{
		if (IsLoggedIn)
		{
			// A second create while logged in is reported as NotAllowed rather than ignored.
			early_fail_create_or_login(true);
			return;
		}

		AccountAdapterBase account_adapter = get_account_adapter(service_type);
		if (account_adapter == null)
		{
			// Unlike login, an unknown service type here raises no result event.
			return;
		}

		// The handler removes itself when called, so each request is listened to once.
		account_adapter.OnCreateCompleteEvent += on_social_account_create_finished;
		account_adapter.account_create(username, password_hash);
	}

	public void login(string service_type, string username = "", string password_hash = "")
	{
		if (IsLoggedIn)
		{
			early_fail_create_or_login(false);
			return;
		}

		AccountAdapterBase account_adapter = get_account_adapter(service_type);
		if (account_adapter == null)
		{
			early_fail_create_or_login(false);
			return;
		}

		account_adapter.OnLoginCompleteEvent += on_social_account_login_finished;
		account_adapter.account_login(username, password_hash);
	}

	private void on_social_account_create_finished(AccountAdapterBase service, AccountResponseInfo response)
	{
		service.OnCreateCompleteEvent -= on_social_account_create_finished;
		process_social_account_create_or_login_finished(service, response, true);
	}

	private void on_social_account_login_finished(AccountAdapterBase service, AccountResponseInfo response)
	{
		service.OnLoginCompleteEvent -= on_social_account_login_finished;
		process_social_account_create_or_login_finished(service, response, false);
	}

	private void process_social_account_create_or_login_finished(AccountAdapterBase service, AccountResponseInfo response, bool from_create)
	{
		// empty service means some error in native code
		if (service == null)
		{
			on_create_or_login_result(response, from_create);
			return;
		}

		// Adapter failures are passed on with their own error code unchanged.
		if (response.ErrorCode != 0)
		{
			on_create_or_login_result(response, from_create);
            return;
		}

		// The GC adapter already speaks to the backend, so its response is applied directly; other
		// services need a backend create or login with their token.
		if (service.AdapterName == GC_SOCIAL_ADAPTER_NAME)
		{
			var data = new Dictionary<string, object>();
			data[KEY_SESSION_TOKEN] = response.SessionToken;
			data[KEY_GC_ID] = response.UserID;
			data[KEY_USERNAME] = response.Username;
			data[KEY_DISPLAY_NAME] = response.DisplayName;
			process_account_create_or_login_response_data(data, from_create);
		}
		else
		{
			account_create_or_login_server_call(service, from_create);
		}
	}

	// create a new account using any available session token from any social account service
	private void account_create_or_login_server_call(AccountAdapterBase service, bool create)
	{
		// Checked again because the state can change while the adapter request runs.
		if (IsLoggedIn)
		{
			early_fail_create_or_login(create);
			return;
		}

		if (service == null)
		{
			// No result event is raised for a null service.
			return;
		}
		var data = get_service_account_info_dict(service);
		data[KEY_ACTION] = create ? ACTION_ACCOUNT_CREATE : ACTION_ACCOUNT_LOGIN;
		add_required_data_fields(data);

		var call = new AccountsApiRelay(data);
		call.on_call_finished_event += (obj) => { on_account_create_or_login_call_finished(obj, create); };
		call.send();
	}

	private void early_fail_create_or_login(bool from_create)
	{
		on_create_or_login_result(new AccountResponseInfo((int) AccountsApiRelay.ErrorCode.NotAllowed, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty), from_create);
	}

	private void on_account_create_or_login_call_finished(object obj, bool from_create)
	{
		var response = obj as AccountsApiRelay;
		if (response == null)
		{
			on_create_or_login_result(new AccountResponseInfo((int) AccountsApiRelay.ErrorCode.UnknownError, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty), from_create);
			return;
		}

		if (response.ResponseErrorCode != AccountsApiRelay.ErrorCode.None)
		{
			on_create_or_login_result(new AccountResponseInfo((int) response.ResponseErrorCode, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty), from_create);
			return;
		}

		process_account_create_or_login_response_data(response.ResponseData, from_create);
	}

	/// <summary>
	/// A suggested username in the response means the name was rejected, even if other fields are
	/// present.
	/// </summary>
	private void process_account_create_or_login_response_data(Dictionary<string, object> data, bool from_create)
	{
		// check for suggested username
		object value = null;
		if (data.TryGetValue(KEY_SUGGESTED_USERNAME, out value))
		{
			int error_code = (int) AccountsApiRelay.ErrorCode.InvalidUsername;
			var suggested_username = value as string;
			on_create_or_login_result(new AccountResponseInfo(error_code, suggested_username), from_create);
			return;
		}

		data.TryGetValue(KEY_GC_ID, out value);
		string user_id = value as string;
		data.TryGetValue(KEY_USERNAME, out value);
		string username = value as string;
		data.TryGetValue(KEY_SESSION_TOKEN, out value);
		string session_token = value as string;
		data.TryGetValue(KEY_DISPLAY_NAME, out value);
		string display_name = value as string;

		// A user ID and session token are both required; the display name may be missing.
		if (string.IsNullOrEmpty(user_id) || string.IsNullOrEmpty(session_token))
		{
			on_create_or_login_result(new AccountResponseInfo((int) AccountsApiRelay.ErrorCode.MissingData), from_create);
			return;
		}

		GCID = user_id;
		SessionToken = session_token;
		DisplayName = display_name;

		// Stored state changes only after both required values are checked.
		save_data();

		on_create_or_login_result(new AccountResponseInfo((int) AccountsApiRelay.ErrorCode.None, string.Empty, GCID, username, SessionToken, DisplayName), from_create);
	}

	/// <summary>
	/// Login listeners receive results for create as well as login; the metric is tagged "Create"
	/// or "Login".
	/// </summary>
	private void on_create_or_login_result(AccountResponseInfo response, bool from_create)
	{
		if (on_account_login_event != null)
		{
			on_account_login_event(response);
		}

		var additional_data = new Dictionary<string, string> {
			{ "Code", response.ErrorCode.ToString () }
		};

		// add suggested username if any
		if (!string.IsNullOrEmpty (response.SuggestedUsername))
		{
			additional_data.Add ("Suggested", response.SuggestedUsername);
		}

		Metrics.track_event_normal (new MetricEventData (
			from_create ? "Create" : "Login",
			"CoreTech",
			"AccountsManager",
			additional_data));
	}

	// logout from a social account
	public void logout(string service_type)
	{
		AccountAdapterBase account_adapter = get_account_adapter(service_type);
		if (account_adapter == null)
		{
			on_account_logout_result(service_type, false);
			return;
		}

		// if its not logged in assume things failed and just cleanup, we expect the logout to complete below
		if (!account_adapter.IsLoggedIn)
		{
			// A logged-out adapter is treated as a completed logout so the chain below still
			// continues.
			on_social_account_logout_finished_listener(account_adapter, true);
		}
		else
		{
			account_adapter.account_logout();
		}
	}

	// listener called by any social account service upon finishing a logout request
	private void on_social_account_logout_finished_listener(AccountAdapterBase service, bool success)
	{
		if (service == null)
		{
			on_account_logout_result("Unknown", false);
			return;
		}

		if (!success)
		{
			on_account_logout_result(service.AdapterName, false);
			return;
		}

		on_account_logout_result(service.AdapterName, true);

		// find all social services which are not yet logged out
		List<AccountAdapterBase> non_logged_out_social_services = s_account_adapters.ToList().FindAll(x => x.IsLoggedIn == true);

		// now determine what to do based on what kind of social service this call came from

		// if the service that logged out is not the GC serivice, we need to log out of all social accounts, but not the GC account yet, which will be logged out at the end of the social account logout chain
		if (service.AdapterName != GC_SOCIAL_ADAPTER_NAME)
		{
			// if there are no non logged out social services left to logout, then logout of the GC account
			if (non_logged_out_social_services.Count == 0)
			{
				gc_accounts_logout();
			}
		}
		// if the social service that logged out is the GC service then determine if we need to perform the logout at the server or if we need to logout of the other social services first
		else
		{
			// if we are logged into other social services then logout of those as well
			if (non_logged_out_social_services.Count > 0)
			{
				// Each of these logouts calls back here, and the last one to finish triggers
				// gc_accounts_logout.
				foreach (AccountAdapterBase non_logged_out_social_service in non_logged_out_social_services)
				{
					non_logged_out_social_service.account_logout();
				}
			} // otherwise if we have no social services to logout of then perform the account logout
			else
			{
				perform_accounts_logout();
			}
		}
	}


	private void gc_accounts_logout ()
	{
		if (!IsLoggedIn)
			return;

		var data = new Dictionary<string, object>();
		data[KEY_ACTION] = ACTION_ACCOUNT_LOGOUT;
		data[KEY_SESSION_TOKEN] = SessionToken;
		add_required_data_fields(data);

		var call = new AccountsApiRelay(data);
		call.on_call_finished_event += on_accounts_logout_call_finished;
		call.send();
	}

	/// <summary>
	/// Local state is cleared whatever the server answered.
	/// </summary>
	private void on_accounts_logout_call_finished(object obj)
	{
		perform_accounts_logout();
	}

	private void on_account_logout_result(string service_type, bool succeeded)
	{
		if (on_account_logout_event != null)
		{
			on_account_logout_event(service_type, succeeded);
		}
	}

	private void on_accounts_logout_result(bool succeeded)
	{
		if (on_accounts_logout_event != null)
		{
			on_accounts_logout_event(succeeded);
		}

		Metrics.track_event_normal (new MetricEventData("Logout", "CoreTech", "AccountsManager", (Dictionary<string, string>) null));
	}

	/// <summary>
	/// Clears stored credentials and any pending renew, and always reports success.
	/// </summary>
	private void perform_accounts_logout()
	{
		GCID = string.Empty;
		SessionToken = string.Empty;
		DisplayName = string.Empty;

		RenewTokenPending = false;

		save_data();

		on_accounts_logout_result(true);
	}

	// manually renew token of the GC account service
	public void renew_token()
	{
		if (IsLoggedIn == false)
		{
			on_renew_token_result(AccountsApiRelay.ErrorCode.NotAllowed);
			return;
		}

		// Only one renew runs at a time; further calls raise no event.
		if (RenewTokenPending)
		{
			return;
		}

		RenewTokenPending = true;
		if (on_account_renew_token_started_event != null)
		{
			on_account_renew_token_started_event();
		}

		string old_session_token = SessionToken;
		// Cleared first so the token is not used while renewing; IsLoggedIn stays true through
		// RenewTokenPending.
		SessionToken = string.Empty;

		// we can request the renew to come from the social account native code if we are logged into a social account already
		var account_adapter = get_account_adapter(GC_SOCIAL_ADAPTER_NAME);
		if (account_adapter != null && account_adapter.IsLoggedIn)
		{
			account_adapter.renew_session_token();
		}
		else // otherwise we fall back to requesting for the server directly
		{
			var data = new Dictionary<string, object>();
			data[KEY_ACTION] = ACTION_ACCOUNT_RENEW_TOKEN;
			data[KEY_SESSION_TOKEN] = old_session_token;
			data[KEY_GC_ID] = GCID;
			add_required_data_fields(data);

			var call = new AccountsApiRelay(data);
			call.on_call_finished_event += on_accounts_renew_token_call_finished;
			call.send();
		}
	}

	private void on_accounts_renew_token_call_finished(object obj)
	{
		var response = obj as AccountsApiRelay;
		if (response == null)
		{
			// A missing response is reported as a failed logout, then the failure path below logs
			// out again and reports logout success.
			on_accounts_logout_result(false);
			on_renew_token_result(AccountsApiRelay.ErrorCode.UnknownError);
			return;
		}

		if (response.ResponseErrorCode != AccountsApiRelay.ErrorCode.None)
		{
			on_renew_token_result(response.ResponseErrorCode);
			return;
		}

		object value;
		response.ResponseData.TryGetValue(KEY_SESSION_TOKEN, out value);
		string session_token = value as string;
		if (string.IsNullOrEmpty(session_token))
		{
			on_renew_token_result(AccountsApiRelay.ErrorCode.MissingData);
			return;
		}

		SessionToken = session_token;
		save_data();

		on_renew_token_result(AccountsApiRelay.ErrorCode.None);
	}

	private void on_renew_token_result(AccountsApiRelay.ErrorCode error_code)
	{
		RenewTokenPending = false;
		bool success = AccountsApiRelay.ErrorCode.None == error_code;
		if (on_account_renew_token_finished_event != null)
		{
			on_account_renew_token_finished_event(success);
		}
		// A failed renew logs the player out fully, so callers must expect a logout after any
		// renew error.
		if (!success)
		{
			perform_accounts_logout();
		}

		var event_data = new MetricEventData (
			"RenewToken",
			"CoreTech",
			"AccountsManager",
			new Dictionary<string, string> {
				{ "Code", error_code.ToString () }
			});
		Metrics.track_event_normal (event_data);
	}

	// update GC account service session token when GC or other social account service is logged in successfully, and we need an updated session token
	private void on_social_account_renew_session_token_started_listener(AccountAdapterBase service)
	{
		// Only the GC adapter's renew affects the backend session token.
		if (service.AdapterName == GC_SOCIAL_ADAPTER_NAME)
		{
			RenewTokenPending = true;
			SessionToken = string.Empty;
			if (on_account_renew_token_started_event != null)
			{
				on_account_renew_token_started_event();
			}
		}
	}

	// update GC account service session token when GC or other social account service is logged in successfully, and we need an updated session token
	private void on_social_account_session_token_changed_listener(AccountAdapterBase service, string new_session_token)
	{
		// An empty token is ignored, leaving RenewTokenPending set until a later token or logout.
		if (!string.IsNullOrEmpty(new_session_token) && service.AdapterName == GC_SOCIAL_ADAPTER_NAME)
		{
			RenewTokenPending = false;

			// need to update session token in GC account service if the parameter service is for GC
			// we'll hit this if it was trigger because of a renew_session_token call, which we onlly do upon a new login
			SessionToken = service.SessionToken;

			save_data();
			if (on_account_renew_token_finished_event != null)
			{
				on_account_renew_token_finished_event(true);
			}
		}
	}

	public void set_display_name(string display_name)
	{
		// A rejected concurrent request raises the change event but leaves the flag set by the
		// request already running.
		if (m_account_change_in_progress)
		{
			if (on_account_change_event != null)
			{
				on_account_change_event(false, string.Empty);
			}
			return;
		}
		// Set before the checks below; each failure clears it through on_account_change_result.
		m_account_change_in_progress = true;

		if (IsLoggedIn == false)
		{
			on_account_change_result(false);
			return;
		}

		if (RenewTokenPending)
		{
			on_account_change_result(false);
			return;
		}

		if (string.IsNullOrEmpty(display_name))
		{
			on_account_change_result(false);
			return;
		}

		var data = new Dictionary<string, object>();
		data[KEY_ACTION] = ACTION_ACCOUNT_CHANGE;
		data[KEY_SESSION_TOKEN] = SessionToken;
		data[KEY_DISPLAY_NAME] = display_name;
		add_required_data_fields(data);

		var call = new AccountsApiRelay(data);
		call.on_call_finished_event += on_account_change_call_finished;
		call.send();
	}

	public void attach_new_social_account(string service_type, string username = "", string password_hash = "")
	{
		if (m_account_change_in_progress)
		{
			if (on_account_change_event != null)
			{
				on_account_change_event(false, string.Empty);
			}
			return;
		}
		m_account_change_in_progress = true;

		if (IsLoggedIn == false)
		{
			on_account_change_result(false);
			return;
		}

		if (RenewTokenPending)
		{
			on_account_change_result(false);
			return;
		}

		// adding GC social account - no need to add it automatically because it is done automatically once the player log into the other social accounts
		if (service_type == GC_SOCIAL_ADAPTER_NAME)
		{
			add_gc_social_account(username, password_hash);
			return;
		}

		// adding other social account services - first log it in locally and then send it to the backend to be added as a new session token for that social account service
		AccountAdapterBase account_adapter = get_account_adapter(service_type);
		if (account_adapter == null)
		{
			on_account_change_result(false);
			return;
		}

		// A logged-out service is logged in first, and the link is sent once that login completes.
		if (account_adapter.IsLoggedIn == false)
		{
			account_adapter.OnLoginCompleteEvent += on_login_process_pending_add_service_listener;
			account_adapter.account_login(username, password_hash);
		}
		else
		{
			var data = get_service_account_info_dict(service_type);
			data[KEY_ACTION] = ACTION_ACCOUNT_CHANGE;
			data[KEY_SESSION_TOKEN] = SessionToken;
			add_required_data_fields(data);

			var call = new AccountsApiRelay(data);
			call.on_call_finished_event += on_account_change_call_finished;
			call.send();
		}
	}

	private void add_gc_social_account(string username, string password_hash)
	{
		if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password_hash))
		{
			on_account_change_result(false);
			return;
		}

		var data = new Dictionary<string, object>();
		data[KEY_ACTION] = ACTION_ACCOUNT_CHANGE;
		data[KEY_USERNAME] = username;
		data[KEY_PASSWORD_HASH] = password_hash;
		data[KEY_SESSION_TOKEN] = SessionToken;
		add_required_data_fields(data);

		var call = new AccountsApiRelay(data);
		call.on_call_finished_event += on_gc_social_add_call_finished;
		call.send();
	}

	private void on_login_process_pending_add_service_listener(AccountAdapterBase service, AccountResponseInfo response)
	{
		// Unsubscribing is skipped for a null service, which is reported as a failed change below.
		if (service != null)
			service.OnLoginCompleteEvent -= on_login_process_pending_add_service_listener;

		if (service == null)
		{
			on_account_change_result(false);
			return;
		}

		if (response.ErrorCode != 0)
		{
			on_account_change_result(false);
			return;
		}

		var data = get_service_account_info_dict(service);
		data[KEY_ACTION] = ACTION_ACCOUNT_CHANGE;
		data[KEY_SESSION_TOKEN] = SessionToken;
		add_required_data_fields(data);

		var call = new AccountsApiRelay(data);
		call.on_call_finished_event += on_account_change_call_finished;
		call.send();
	}

	private void on_account_change_call_finished(object obj)
	{
		var call = obj as AccountsApiRelay;
		if (call == null)
		{
			on_account_change_result(false);
			return;
		}

		if (call.ResponseErrorCode != AccountsApiRelay.ErrorCode.None)
		{
			on_account_change_result(false);
			return;
		}

		on_account_change_result(true, call.ResponseData);
	}

	private void on_gc_social_add_call_finished(object obj)
	{
		var call = obj as AccountsApiRelay;
		if (call == null)
		{
			on_account_change_result(false);
			return;
		}

		// UserExists keeps the response data so a suggested username can reach listeners.
		if (call.ResponseErrorCode == AccountsApiRelay.ErrorCode.UserExists)
		{
			on_account_change_result(false, call.ResponseData);
			return;
		}
		else if (call.ResponseErrorCode != AccountsApiRelay.ErrorCode.None)
		{
			on_account_change_result(false);
			return;
		}

		on_account_change_result(true, call.ResponseData);
	}

	private void on_account_change_result(bool succeeded, Dictionary<string, object> response_data = null)
	{
		string suggested_username = string.Empty;
		object value;
		if (response_data != null && response_data.TryGetValue(KEY_SUGGESTED_USERNAME, out value))
		{
			suggested_username = value as string ?? string.Empty;
		}

		// The display name is updated only on success and only if the backend returned a non-empty
		// one.
		if (succeeded && response_data != null && response_data.TryGetValue(KEY_DISPLAY_NAME, out value))
		{
			var display_name = value as string;
			if (!string.IsNullOrEmpty(display_name))
			{
				DisplayName = display_name;
				save_data();
			}
		}

		// Cleared before listeners run, so they can start a new change straight away.
		m_account_change_in_progress = false;

		if (on_account_change_event != null)
		{
			on_account_change_event(succeeded, suggested_username);
		}
	}

	// form account settings dictionary to add/remove service in backend based on social account service type
	private Dictionary<string, object> get_service_account_info_dict(string service_type)
	{
		AccountAdapterBase account_adapter = get_account_adapter(service_type);
		if (account_adapter == null)
		{
			return new Dictionary<string, object>();
		}
		return get_service_account_info_dict(account_adapter);
	}

	// form account settings dictionary to add/remove service in backend based on social account service
	private Dictionary<string, object> get_service_account_info_dict(AccountAdapterBase service)
	{
		var dict = new Dictionary<string, object>();
		if (service == null)
		{
			return dict;
		}

		// get the ID key
		string id_key;
		// A service missing from either key table gives an empty dictionary, so the request
		// carries only the action and device fields.
		if (!KEYS_ID.TryGetValue(service.AdapterName, out id_key))
		{
			return dict;
		}

		// get the session token key
		string session_token_key;
		if (!KEYS_SESSION_TOKEN.TryGetValue(service.AdapterName, out session_token_key))
		{
			return dict;
		}

		string user_id = service.UserID;
		string session_token = service.SessionToken;
		// An empty user ID gives an empty dictionary; an empty token is still sent.
		if (string.IsNullOrEmpty(user_id))
		{
			return dict;
		}

		// add user ID and session token
		dict[id_key] = user_id;
		dict[session_token_key] = session_token;

		return dict;
	}

	private void save_data()
	{
		PlayerPrefs.SetString(SAVE_KEY_GC_ID, GCID);
		PlayerPrefs.SetString(SAVE_KEY_SESSION_TOKEN, SessionToken);
		PlayerPrefs.SetString(SAVE_KEY_DISPLAY_NAME, DisplayName);
		// Saved at once so a crash or kill keeps the latest login state.
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Every backend request carries the advertiser and vendor IDs.
	/// </summary>
	private void add_required_data_fields(Dictionary<string, object> data)
	{
		data[KEY_ADVERTISER_ID] = DeviceUtilities.AdvertiserID;
		data[KEY_VENDOR_ID] = DeviceUtilities.get_vendor_id();
	}
	#endregion
}
