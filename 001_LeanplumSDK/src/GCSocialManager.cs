/*
 * Keeps an account session for a backend service: user id, username, session token and display
 * name, saved to PlayerPrefs and restored by initialize. Each request is a dictionary with an
 * "action" value and fields, plus the advertiser and vendor ids. It is sent through an
 * AccountsApiRelay, and the relay's on_call_finished_event calls a handler here with the relay.
 * Handlers turn the relay's error code and response data into an AccountResponseInfo or a bool and
 * report it through the static events; create, login, logout and renewal also record metrics.
 * Account creation first checks the username with the server, then goes through the shared
 * create-or-login path. A failed token renewal clears the session locally.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GCSocialManager : Singleton<GCSocialManager>
{
		#region API
		/// <summary>
		/// Raised with username-check results; account_create also listens to it once, to continue
		/// creation.
		/// </summary>
		public static event Action<AccountResponseInfo> on_account_exists_event = null;
		public static event Action<AccountResponseInfo> on_account_create_event = null;
		public static event Action<AccountResponseInfo> on_account_login_event = null;
		public static event Action<bool> on_account_add_event = null;
		public static event Action<bool> on_account_logout_event = null;
		public static event Action<bool> on_account_change_event = null;
		public static event Action on_account_renew_token_started_event = null;
		public static event Action<bool> on_account_renew_token_finished_event = null;
		#endregion API



        #region member-data

        public string GCID
        {
            get; private set;
        }
        
        public string Username
        {
            get; private set;
        }
        
        public string SessionToken
        {
            get; private set;
        }

		public string DisplayName
		{
			get; private set;
		}

		/// <summary>
		/// True from the start of renew_token until its result is handled; it keeps IsLoggedIn true
		/// while SessionToken is empty during the request.
		/// </summary>
		public bool RenewTokenPending
		{
			get; private set;
		}

        #endregion member-data



        #region internal-data

        /// <summary>
        /// Only one account creation can run its username check at a time; a second account_create
        /// while this is set fails at once with UnknownError.
        /// </summary>
        private bool m_username_check_in_progress;
		private bool m_account_change_in_progress;
		/// <summary>
		/// These two fields hold account_create's inputs until the asynchronous username check
		/// answers.
		/// </summary>
		private string m_pending_check_username = string.Empty;
		private string m_pending_check_password = string.Empty;
		/// <summary>
		/// Non-empty only while a username change is in flight; on_account_change_result uses it to
		/// tell a username change from a password or display name change.
		/// </summary>
		private string m_pending_change_username = string.Empty;

		private const string ACTION_ACCOUNT_CREATE = "account/create";
		private const string ACTION_ACCOUNT_LOGIN = "account/login";
		private const string ACTION_ACCOUNT_LOGOUT = "account/logout";
		/// <summary>
		/// One action serves username, password and display name changes; the request differs only
		/// in which fields it carries.
		/// </summary>
		private const string ACTION_ACCOUNT_CHANGE = "account/id_change_link";
		private const string ACTION_ACCOUNT_CHECK_EXISTS = "account/username_check";
		private const string ACTION_ACCOUNT_RENEW_TOKEN = "account/token_renew";

		private const string KEY_ACTION = "action";
		private const string KEY_GC_ID = "gc_id";
		private const string KEY_SESSION_TOKEN = "session_token";
		private const string KEY_SUGGESTED_USERNAME = "suggested";
		private const string KEY_VALID_USERNAME = "valid_user";
		private const string KEY_USERNAME = "username";
		private const string KEY_PASSWORD_HASH = "password_hash";
		private const string KEY_NEW_PASSWORD_HASH = "new_password_hash";
		private const string KEY_DISPLAY_NAME = "player_name";
		private const string KEY_VENDOR_ID = "vendor_id";
		private const string KEY_ADVERTISER_ID = "advertiser_id";

		/// <summary>
		/// PlayerPrefs keys used by save_data and initialize to keep the session between runs.
		/// </summary>
		private const string SAVE_KEY_GC_ID = "GCSocialManager::gc_id";
		private const string SAVE_KEY_USERNAME = "GCSocialManager::username";
		private const string SAVE_KEY_SESSION_TOKEN = "GCSocialManager::session_token";
		private const string SAVE_KEY_DISPLAY_NAME = "GCSocialManager::display_name";

        #endregion internal-data



        #region external-interface

		/// <summary>
		/// Example: during a renewal SessionToken is empty but RenewTokenPending is true, so this
		/// returns true.
		/// </summary>
		public bool IsLoggedIn { get { return (!string.IsNullOrEmpty(SessionToken) || (RenewTokenPending == true)); } }

		/// <summary>
		/// Restores all four saved values even if some are empty; a renewal starts only when a
		/// saved token exists.
		/// </summary>
		public void initialize()
		{
			// restore session
			GCID = PlayerPrefs.GetString(SAVE_KEY_GC_ID, string.Empty);
			SessionToken = PlayerPrefs.GetString(SAVE_KEY_SESSION_TOKEN, string.Empty);
			Username = PlayerPrefs.GetString(SAVE_KEY_USERNAME, string.Empty);
			DisplayName = PlayerPrefs.GetString(SAVE_KEY_DISPLAY_NAME, string.Empty);

			if (!string.IsNullOrEmpty(SessionToken))
			{
				// A renewal that fails clears the session and the saved values through
				// perform_logout.
				renew_token();
			}
		}

        public void check_username(string user_id)
        {
			// An empty name is answered synchronously with MissingUsername, before any request.
			if (string.IsNullOrEmpty(user_id))
			{
				// Blank template: a zero code and empty strings, with ErrorCode set just after.
				AccountResponseInfo response = new AccountResponseInfo(0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
				response.ErrorCode = (int)AccountsApiRelay.ErrorCode.MissingUsername;
				invoke_on_account_exists_event(response);
				return;
			}

            Dictionary<string, object> data = new Dictionary<string, object>();
            data[KEY_ACTION] = ACTION_ACCOUNT_CHECK_EXISTS;
            data[KEY_USERNAME] = user_id;
			add_required_data_fields(data);
            AccountsApiRelay relay = new AccountsApiRelay(data);
            relay.on_call_finished_event += on_username_check_call_finished;
            relay.send();
        }

        /// <summary>
        /// Checks run in order: no relay gives UnknownError; a relay error passes its code through;
        /// valid_user true gives None, which account_create takes as leave to create; a non-empty
        /// suggestion gives UsernameUnavailable with that suggestion; anything else gives
        /// InvalidData.
        /// </summary>
        private void on_username_check_call_finished(object obj)
        {
            AccountResponseInfo response = new AccountResponseInfo(0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
            AccountsApiRelay relay = obj as AccountsApiRelay;

            if (relay == null)
            {
                response.ErrorCode = (int)AccountsApiRelay.ErrorCode.UnknownError;
				invoke_on_account_exists_event(response);
                return;
            }

            if (relay.ResponseErrorCode != AccountsApiRelay.ErrorCode.None)
            {
                response.ErrorCode = (int)relay.ResponseErrorCode;
				invoke_on_account_exists_event(response);
                return;
            }

            object obj_value;
            if (relay.ResponseData.TryGetValue(KEY_VALID_USERNAME, out obj_value) && (bool)obj_value)
            {
                response.ErrorCode = (int)AccountsApiRelay.ErrorCode.None;
				invoke_on_account_exists_event(response);
                return;
            }

            if (relay.ResponseData.TryGetValue(KEY_SUGGESTED_USERNAME, out obj_value))
            {
                string suggested_username = obj_value as string;

                if (!string.IsNullOrEmpty(suggested_username))
                {
                    response.ErrorCode = (int)AccountsApiRelay.ErrorCode.UsernameUnavailable;
					response.SuggestedUsername = suggested_username;
					invoke_on_account_exists_event(response);
                    return;
                }
            }

            response.ErrorCode = (int)AccountsApiRelay.ErrorCode.InvalidData;
			invoke_on_account_exists_event(response);
        }

		private void invoke_on_account_exists_event(AccountResponseInfo response)
		{
			if (on_account_exists_event != null)
			{
				on_account_exists_event(response);
			}
		}

		/// <summary>
		/// A username check runs first, and only a None result goes on to the create request.
		/// </summary>
		public void account_create(string username = "", string password_hash = "")
		{
			if (m_username_check_in_progress)
			{
				AccountResponseInfo response = new AccountResponseInfo(0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
				response.ErrorCode = (int)AccountsApiRelay.ErrorCode.UnknownError;
				on_create_or_login_result(response, true);
				return;
			}

			m_username_check_in_progress = true;

			// if no username supplied, assign a user_id
			if (string.IsNullOrEmpty(username))
			{
				// With no username, the device's user GUID from UserIDs is checked and used.
				m_pending_check_username = UserIDs.get_user_id(UserIDType.UserGUID);
			}
			else
			{
				m_pending_check_username = username;
			}

			m_pending_check_password = password_hash;

			// check_username can raise its event before it returns, so the listener must be
			// attached before the call.
			on_account_exists_event += on_account_exists_listener;
			check_username(m_pending_check_username);
		}

		/// <summary>
		/// Detaches first, then either sends the create request or reports the check failure as a
		/// create result.
		/// </summary>
		private void on_account_exists_listener(AccountResponseInfo response)
		{
			on_account_exists_event -= on_account_exists_listener;

			if (response.ErrorCode == (int)AccountsApiRelay.ErrorCode.None)
			{
				account_create_or_login(ACTION_ACCOUNT_CREATE, m_pending_check_username, m_pending_check_password);
			}
			else
			{
				on_create_or_login_result(response, true);
			}

			// The pending values are cleared after account_create_or_login has copied them into
			// its request, so clearing them here does not affect the call in flight.
			m_username_check_in_progress = false;
			m_pending_check_username = string.Empty;
			m_pending_check_password = string.Empty;
		}

        /// <summary>
        /// Unlike create, login skips the username check and sends the request directly.
        /// </summary>
        public void login(string username = "", string password_hash = "")
		{
			if (string.IsNullOrEmpty(username))
			{
				username = UserIDs.get_user_id(UserIDType.UserGUID);
			}
			account_create_or_login(ACTION_ACCOUNT_LOGIN, username, password_hash);
        }

		/// <summary>
		/// Create a new account or login to an existing account.
		/// The new/existing account is determined by the username/password pair.
		/// </summary>
		private void account_create_or_login(string action, string username, string password_hash)
        {
			// update username now as caller might want to store before hash
			Username = username;

			// Chooses which event, handler and metric name the result uses.
			bool from_create = (action == ACTION_ACCOUNT_CREATE);

			// early out - invalid inputs
			if (string.IsNullOrEmpty(action))
			{
				early_fail_create_or_login(from_create);
				return;
			}

			// early out - already logged in
			if (IsLoggedIn)
			{
				early_fail_create_or_login(from_create);
                return;
            }

			// early out - username required
            if (string.IsNullOrEmpty(username))
            {
				early_fail_create_or_login(from_create);
				return;
            }

            Dictionary<string, object> data = new Dictionary<string, object>();
            data[KEY_ACTION] = action;
            data[KEY_USERNAME] = username;
			// The supplied hash is hashed again with gc_md5 before sending; an empty string is
			// hashed too.
			data[KEY_PASSWORD_HASH] = CryptoUtilities.gc_md5(password_hash);
			add_required_data_fields(data);

            AccountsApiRelay relay = new AccountsApiRelay(data);

            if (from_create)
            {
				relay.on_call_finished_event += on_create_call_finished;
			}
            else
            {
                relay.on_call_finished_event += on_login_call_finished;
            }

			relay.send();
        }

		/// <summary>
		/// All three early-outs report InvalidData through the normal result path, so listeners and
		/// metrics see them like a server reply.
		/// </summary>
		private void early_fail_create_or_login(bool from_create)
		{
			AccountResponseInfo response = new AccountResponseInfo(0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
			response.ErrorCode = (int)AccountsApiRelay.ErrorCode.InvalidData;
			on_create_or_login_result(response, from_create);
		}

        private void on_create_call_finished(object obj)
        {
            process_create_or_login_call(obj, true);
        }

        private void on_login_call_finished(object obj)
        {
            process_create_or_login_call(obj, false);
        }

        /// <summary>
        /// Order of checks: no relay, relay error, no response data, then a suggested username. A
        /// suggestion means failure even if the other fields came back.
        /// </summary>
        private void process_create_or_login_call(object obj, bool from_create)
        {
			AccountResponseInfo response = new AccountResponseInfo(0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
			AccountsApiRelay relay = obj as AccountsApiRelay;

            if (relay == null)
            {
				response.ErrorCode = (int)AccountsApiRelay.ErrorCode.UnknownError;
				on_create_or_login_result(response, from_create);
                return;
            }

            if (relay.ResponseErrorCode != AccountsApiRelay.ErrorCode.None)
            {
                response.ErrorCode = (int)relay.ResponseErrorCode;
				on_create_or_login_result(response, from_create);
                return;
            }

			if (relay.ResponseData == null)
			{
				response.ErrorCode = (int)AccountsApiRelay.ErrorCode.InvalidData;
				on_create_or_login_result(response, from_create);
				return;
			}

            object obj_value;
            if (relay.ResponseData.TryGetValue(KEY_SUGGESTED_USERNAME, out obj_value))
            {
                string suggested = obj_value as string;

                response.ErrorCode = (int)AccountsApiRelay.ErrorCode.UsernameUnavailable;
				response.SuggestedUsername = suggested;
				on_create_or_login_result(response, from_create);
                return;
            }

            relay.ResponseData.TryGetValue(KEY_GC_ID, out obj_value);
            string gc_id = obj_value as string;

            relay.ResponseData.TryGetValue(KEY_SESSION_TOKEN, out obj_value);
            string session_token = obj_value as string;

            relay.ResponseData.TryGetValue(KEY_DISPLAY_NAME, out obj_value);
            string display_name = obj_value as string;

			// Success needs both a gc_id and a session token; the display name can be missing.
			if (string.IsNullOrEmpty(gc_id)
				|| string.IsNullOrEmpty(session_token))
			{
				response.ErrorCode = (int)AccountsApiRelay.ErrorCode.MissingData;
				on_create_or_login_result(response, from_create);
				return;
			}

            // State is saved before the response is filled from the properties, so listeners see
            // the saved values.
            GCID = gc_id;
            SessionToken = session_token;
			DisplayName = display_name;
			save_data();

			response.UserID = GCID;
			response.SessionToken = SessionToken;
			response.Username = Username;
			response.DisplayName = DisplayName;

			on_create_or_login_result(response, from_create);
        }

		/// <summary>
		/// Raises the create or login event first, then records a metric with the numeric error
		/// code and any suggested username.
		/// </summary>
		private void on_create_or_login_result(AccountResponseInfo response, bool from_create)
		{
			Dictionary<string, string> details = new Dictionary<string, string>()
			{
				{ "Code", response.ErrorCode.ToString() }
			};

			if (!string.IsNullOrEmpty(response.SuggestedUsername))
			{
				details.Add("Suggested", response.SuggestedUsername);
			}

			string action;

			if (from_create == true)
			{
				if (on_account_create_event != null)
				{
					on_account_create_event(response);
				}

				action = "Create";
			}
			else
			{
				if (on_account_login_event != null)
				{
					on_account_login_event(response);
				}

				action = "Login";
			}

			MetricEventData metric_data = new MetricEventData(action, "CoreTech", "GCSocial", details);
			Metrics.track_event_normal(metric_data);
		}

        /// <summary>
        /// With no session it reports success at once and changes no state. Otherwise it sends the
        /// current token, and the local session is cleared when the call returns.
        /// </summary>
        public void logout()
        {
			// early out - already logged out
			if (!IsLoggedIn)
			{
				on_logout_result(true);
				return;
            }

            Dictionary<string, object> data = new Dictionary<string, object>();
            data[KEY_ACTION] = ACTION_ACCOUNT_LOGOUT;
            data[KEY_SESSION_TOKEN] = SessionToken;
			add_required_data_fields(data);
            AccountsApiRelay relay = new AccountsApiRelay(data);
            relay.on_call_finished_event += on_logout_call_finished;
            relay.send();
        }

        private void on_logout_call_finished(object obj)
        {
			// The local session is cleared and success is reported whatever the server answers,
			// even when the relay is missing or has an error.
			perform_logout();

            AccountsApiRelay relay = obj as AccountsApiRelay;

            if (relay == null)
            {
				return;
            }
            else if (relay.ResponseErrorCode != AccountsApiRelay.ErrorCode.None)
            {
				return;
            }
        }

		private void on_logout_result(bool succeeded)
		{
			if (on_account_logout_event != null)
			{
				on_account_logout_event(succeeded);
			}

			MetricEventData metric_data = new MetricEventData("Logout", "CoreTech", "GCSocial", (Dictionary<string, string>)null);
			Metrics.track_event_normal(metric_data);
		}

		/// <summary>
		/// Empties are saved so that the next initialize restores no session and does not start a
		/// renewal.
		/// </summary>
		private void perform_logout()
		{
			GCID = string.Empty;
			Username = string.Empty;
			SessionToken = string.Empty;
			DisplayName = string.Empty;
			RenewTokenPending = false;
			save_data();
			on_logout_result(true);
		}

		/// <summary>
		/// The three change methods share one in-progress flag, so only one change request can run
		/// at a time.
		/// </summary>
		public void change_username(string username)
		{
			if (m_account_change_in_progress)
			{
				// While busy, the event is raised directly instead of through
				// on_account_change_result, so the running change keeps its flag and pending
				// username.
				if (on_account_change_event != null)
				{
					on_account_change_event(false);
				}

				return;
			}

			// early out - already logged out
			if (!IsLoggedIn)
			{
				// on_account_change_result also resets the flag and pending username, which are
				// not yet set here.
				on_account_change_result(false);
				return;
			}

			// early out - username required
			if (string.IsNullOrEmpty(username))
			{
				on_account_change_result(false);
				return;
			}

			m_account_change_in_progress = true;

			Dictionary<string, object> data = new Dictionary<string, object>();
			data[KEY_ACTION] = ACTION_ACCOUNT_CHANGE;
			data[KEY_USERNAME] = username;
			add_required_data_fields(data);

			// Remembered so that on success on_account_change_result applies this name locally and
			// saves it.
			m_pending_change_username = username;

			AccountsApiRelay relay = new AccountsApiRelay(data);
			relay.on_call_finished_event += on_account_change_call_finished;
			relay.send();
		}

		public void change_password(string old_password_hash, string new_password_hash)
		{
			if (m_account_change_in_progress)
			{
				if (on_account_change_event != null)
				{
					on_account_change_event(false);
				}

				return;
			}

			// early out - already logged out
			if (!IsLoggedIn)
			{
				on_account_change_result(false);
				return;
			}

			// early out - passwords required
			if (string.IsNullOrEmpty(old_password_hash) || string.IsNullOrEmpty(new_password_hash))
			{
				on_account_change_result(false);
				return;
			}

			m_account_change_in_progress = true;

			Dictionary<string, object> data = new Dictionary<string, object>();
			data[KEY_ACTION] = ACTION_ACCOUNT_CHANGE;
			// Both hashes are hashed again with gc_md5, as in login; no local field changes on
			// success.
			data[KEY_PASSWORD_HASH] = CryptoUtilities.gc_md5(old_password_hash);
			data[KEY_NEW_PASSWORD_HASH] = CryptoUtilities.gc_md5(new_password_hash);
			add_required_data_fields(data);

			AccountsApiRelay relay = new AccountsApiRelay(data);
			relay.on_call_finished_event += on_account_change_call_finished;
			relay.send();
		}

		public void change_display_name(string display_name)
		{
			if (m_account_change_in_progress)
			{
				if (on_account_change_event != null)
				{
					on_account_change_event(false);
				}

				return;
			}

			// early out - already logged out
			if (!IsLoggedIn)
			{
				on_account_change_result(false);
				return;
			}

			// early out - display name required
			if (string.IsNullOrEmpty(display_name))
			{
				on_account_change_result(false);
				return;
			}

			m_account_change_in_progress = true;

			Dictionary<string, object> data = new Dictionary<string, object>();
			data[KEY_ACTION] = ACTION_ACCOUNT_CHANGE;
			// The local DisplayName changes only if the server's reply echoes a non-empty
			// player_name.
			data[KEY_DISPLAY_NAME] = display_name;
			add_required_data_fields(data);

			AccountsApiRelay relay = new AccountsApiRelay(data);
			relay.on_call_finished_event += on_account_change_call_finished;
			relay.send();
		}

		/// <summary>
		/// Any relay failure becomes false; on success the response data is passed on so a display
		/// name change can be applied.
		/// </summary>
		private void on_account_change_call_finished(object obj)
		{
			AccountsApiRelay relay = obj as AccountsApiRelay;

			if (relay == null)
			{
				on_account_change_result(false);
				return;
			}

			if (relay.ResponseErrorCode != AccountsApiRelay.ErrorCode.None)
			{
				on_account_change_result(false);
				return;
			}

			on_account_change_result(true, relay.ResponseData);
		}

		/// <summary>
		/// A pending username marks a username change; otherwise the reply is searched for a
		/// display name, which leaves a password change with nothing to apply. The flag and pending
		/// name reset in every case before the event is raised.
		/// </summary>
		private void on_account_change_result(bool succeeded, Dictionary<string, object> response_data = null)
		{
			if (succeeded)
			{
				if (!string.IsNullOrEmpty(m_pending_change_username))
				{
					// username change 
					Username = m_pending_change_username;
					m_pending_change_username = string.Empty;
					save_data();
				}
				else
				{
					// display name change
					object obj_value;

					if ((response_data != null) && (response_data.TryGetValue(KEY_DISPLAY_NAME, out obj_value)))
					{
						string tmp_display_name = obj_value as string;

						if (!string.IsNullOrEmpty(tmp_display_name))
						{
							// display name change
							DisplayName = tmp_display_name;
							save_data();
						}
					}
				}
			}	

			m_pending_change_username = string.Empty;
			m_account_change_in_progress = false;

			if (on_account_change_event != null)
			{
				on_account_change_event(succeeded);
			}
		}

		/// <summary>
		/// Without a session, it reports NotAllowed, which clears the session and raises a failed
		/// renewal event.
		/// </summary>
		public void renew_token()
		{
			// early out - already logged out, perform full logout
			if (!IsLoggedIn)
			{
				on_renew_token_result(AccountsApiRelay.ErrorCode.NotAllowed);
				return;
			}

			// Set before the token is cleared, so IsLoggedIn stays true for the whole request.
			RenewTokenPending = true;

			// notify interested parties - renew token pending
			if (on_account_renew_token_started_event != null)
			{
				on_account_renew_token_started_event();
			}

			string session_token = SessionToken;
			// The old token is taken out of SessionToken and sent in the request; on failure it is
			// not restored.
			SessionToken = string.Empty;

			Dictionary<string, object> data = new Dictionary<string, object>();
			data[KEY_ACTION] = ACTION_ACCOUNT_RENEW_TOKEN;
			data[KEY_SESSION_TOKEN] = session_token;
			data[KEY_GC_ID] = GCID;
			add_required_data_fields(data);
			AccountsApiRelay relay = new AccountsApiRelay(data);
			relay.on_call_finished_event += on_renew_token_call_finished;
			relay.send();
		}

        private void on_renew_token_call_finished(object obj)
        {
			AccountsApiRelay relay = obj as AccountsApiRelay;

            if (relay == null)
            {
				// For a missing relay, logout listeners first get false, then true when
				// on_renew_token_result calls perform_logout.
				on_logout_result(false);
				on_renew_token_result(AccountsApiRelay.ErrorCode.UnknownError);
                return;
            }

            if (relay.ResponseErrorCode != AccountsApiRelay.ErrorCode.None)
            {
				on_renew_token_result(relay.ResponseErrorCode);
                return;
            }

            object obj_value;
            relay.ResponseData.TryGetValue(KEY_SESSION_TOKEN, out obj_value);
            string session_token = obj_value as string;

            if (string.IsNullOrEmpty(session_token))
            {
				on_renew_token_result(AccountsApiRelay.ErrorCode.MissingData);
                return;
            }

            // Only the token is replaced and saved; GCID, Username and DisplayName stay as
            // restored.
            SessionToken = session_token;
			save_data();
			on_renew_token_result(AccountsApiRelay.ErrorCode.None);
        }

		private void on_renew_token_result(AccountsApiRelay.ErrorCode error_code)
		{
			// Cleared before the event is raised, so listeners see IsLoggedIn based on the token
			// alone.
			RenewTokenPending = false;

			bool succeeded = (AccountsApiRelay.ErrorCode.None == error_code);

			if (on_account_renew_token_finished_event != null)
			{
				// Raised before perform_logout, so on failure listeners run while GCID, Username
				// and DisplayName still hold the old session.
				on_account_renew_token_finished_event(succeeded);
			}

			if (!succeeded)
			{
				perform_logout();
			}

			// Unlike the create and login metrics, the code is logged as the enum member's name,
			// for example "MissingData".
			Dictionary<string, string> details = new Dictionary<string, string>()
			{
				{ "Code", error_code.ToString() }
			};

			MetricEventData metric_data = new MetricEventData("RenewToken", "CoreTech", "GCSocial", details);
			Metrics.track_event_normal(metric_data);
		}

		/// <summary>
		/// Called after each change to session fields, so PlayerPrefs matches the in-memory state.
		/// </summary>
		private void save_data()
		{
			PlayerPrefs.SetString(SAVE_KEY_GC_ID, GCID);
			PlayerPrefs.SetString(SAVE_KEY_SESSION_TOKEN, SessionToken);
			PlayerPrefs.SetString(SAVE_KEY_USERNAME, Username);
			PlayerPrefs.SetString(SAVE_KEY_DISPLAY_NAME, DisplayName);
		}

		/// <summary>
		/// Adds the advertiser and vendor ids to every request, overwriting any values already
		/// under those keys.
		/// </summary>
		private void add_required_data_fields(Dictionary<string, object> data)
		{
			data[KEY_ADVERTISER_ID] = DeviceUtilities.AdvertiserID;
			data[KEY_VENDOR_ID] = DeviceUtilities.get_vendor_id();
		}

        #endregion external-interface
}
