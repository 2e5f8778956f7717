/*
 * Fits the GCSocialManager singleton to the AccountAdapterBase contract. The data properties read
 * straight from the singleton. Each account operation either answers at once from the current
 * state, or attaches a one-shot listener to the manager's static events and then starts the
 * manager call. The create, login and logout listeners detach themselves and re-raise the result
 * with this adapter as the sender. init must run first: it initializes the manager and attaches
 * the renewal listeners, which stay attached, and a logout listener, which detaches after its
 * first call. A token renewal is reported as a session-token change if it succeeds and as a logout
 * if it fails.
 */
using System;
using UnityEngine;

public class GCSocialAccountAdapter : AccountAdapterBase
{
        #region API
        public const string ADAPTER_NAME = "GCSocialAccount";
        #endregion API



        #region interface
        public override string AdapterName
        {
            get
            {
                return ADAPTER_NAME;
            }
        }
        #endregion interface


        #region events
        /// <summary>
        /// Private backing events; the public overrides below only add and remove handlers here, so
        /// only this class can raise them.
        /// </summary>
        private event Action<AccountAdapterBase, AccountResponseInfo> on_create_complete_event = null;
        private event Action<AccountAdapterBase, AccountResponseInfo> on_login_complete_event = null;
        private event Action<AccountAdapterBase, bool> on_logout_complete_event = null;
        private event Action<AccountAdapterBase> on_renew_token_started_event = null;
        private event Action<AccountAdapterBase, string> on_session_token_changed_event = null;

        public override event Action<AccountAdapterBase, AccountResponseInfo> OnCreateCompleteEvent
        {
                add
                {
                    on_create_complete_event += value;
                }

                remove
                {
                    on_create_complete_event -= value;
                }
        }

        public override event Action<AccountAdapterBase, AccountResponseInfo> OnLoginCompleteEvent
        {
                add
                {
                    on_login_complete_event += value;
                }

                remove
                {
                    on_login_complete_event -= value;
                }
        }

        public override event Action<AccountAdapterBase, bool> OnLogoutCompleteEvent
        {
                add
                {
                    on_logout_complete_event += value;
                }

                remove
                {
                    on_logout_complete_event -= value;
                }
        }

        public override event Action<AccountAdapterBase> OnRenewSessionTokenStartedEvent
        {
                add
                {
                    on_renew_token_started_event += value;
                }

                remove
                {
                    on_renew_token_started_event -= value;
                }
        }

        public override event Action<AccountAdapterBase, string> OnSessionTokenChangedEvent
        {
                add
                {
                    on_session_token_changed_event += value;
                }

                remove
                {
                    on_session_token_changed_event -= value;
                }
        }
        #endregion events



        #region interface-data
        public override bool IsLoggedIn
        {
            get
            {
                // True also while a token renewal is pending, even though the manager's token is
                // empty during that time.
                return Singleton<GCSocialManager>.Instance.IsLoggedIn;
            }
        }

        public override string Username
        {
            get
            {
                return Singleton<GCSocialManager>.Instance.Username;
            }
        }

        public override string UserID
        {
            get
            {
                // The adapter's user id is the manager's GCID, not the username.
                return Singleton<GCSocialManager>.Instance.GCID;
            }
        }

        public override string SessionToken
        {
            get
            {
                return Singleton<GCSocialManager>.Instance.SessionToken;
            }
        }

		public override string DisplayName
		{
			get
			{
				return Singleton<GCSocialManager>.Instance.DisplayName;
			}
		}
        #endregion interface-data



        #region interface-implementation
        /// <summary>
        /// The manager is initialized before the listeners are attached. If it restores a saved
        /// token, it starts a renewal during this call.
        /// </summary>
        public override void init()
        {
            Singleton<GCSocialManager>.Instance.initialize();

            // These two listeners stay attached for the adapter's lifetime, so every renewal start
            // and finish is forwarded.
            GCSocialManager.on_account_renew_token_started_event += on_account_renew_token_started_listener;
            GCSocialManager.on_account_renew_token_finished_event += on_session_token_changed_listener;
            // This logout listener detaches itself on its first call, so it catches only the first
            // manager logout after init.
            GCSocialManager.on_account_logout_event += on_account_logout_listener;
        }

        public override void account_create(string username, string password_hash)
        {
            // early out - already logged in
            if (IsLoggedIn)
            {
                // Already logged in: the adapter reports success at once with the current session
                // data and makes no server call.
                AccountResponseInfo response = new AccountResponseInfo((int)AccountsApiRelay.ErrorCode.None, string.Empty, UserID, Username, SessionToken, DisplayName);

                if (on_create_complete_event != null)
                {
                    on_create_complete_event(this, response);
                }

                return;
            }

            // Attached before the call starts because the manager can report the result
            // synchronously, for example when a username check is already running. The listener
            // detaches itself when it runs.
            GCSocialManager.on_account_create_event += on_account_create_listener;
            Singleton<GCSocialManager>.Instance.account_create(username, password_hash);
        }

        public override void account_login(string username, string password_hash)
        {
            // early out - already logged in
            if (IsLoggedIn)
            {
                AccountResponseInfo response = new AccountResponseInfo((int)AccountsApiRelay.ErrorCode.None, string.Empty, UserID, Username, SessionToken, DisplayName);

                if (on_login_complete_event != null)
                {
                    on_login_complete_event(this, response);
                }

                return;
            }

            // Same one-shot pattern as create: the listener is attached first and removes itself
            // when the manager reports the login result.
            GCSocialManager.on_account_login_event += on_account_login_listener;
            Singleton<GCSocialManager>.Instance.login(username, password_hash);
        }

        public override void account_logout()
        {
            // early out - already logged out
            if (!IsLoggedIn)
            {
                // Already logged out: success is reported directly through the listener. This also
                // detaches the listener that init attached.
                on_account_logout_listener(true);
                return;
            }

            // Removing a handler that is not attached does nothing, so remove-then-add leaves
            // exactly one logout listener whether or not init's listener is still attached.
            GCSocialManager.on_account_logout_event -= on_account_logout_listener;
            GCSocialManager.on_account_logout_event += on_account_logout_listener;
            Singleton<GCSocialManager>.Instance.logout();
        }
        #endregion interface-implementation

        #region events

        /// <summary>
        /// Detaches before raising the adapter event, so a later account_create attaches a fresh
        /// one-shot listener.
        /// </summary>
        private void on_account_create_listener(AccountResponseInfo response)
        {
            GCSocialManager.on_account_create_event -= on_account_create_listener;

            if (on_create_complete_event != null)
            {
                on_create_complete_event(this, response);
            }
        }

        private void on_account_login_listener(AccountResponseInfo response)
        {
            GCSocialManager.on_account_login_event -= on_account_login_listener;

            if (on_login_complete_event != null)
            {
                on_login_complete_event(this, response);
            }
        }

        /// <summary>
        /// Fired both by the manager's logout event and directly by account_logout when there is no
        /// session; success is passed through unchanged.
        /// </summary>
        private void on_account_logout_listener(bool success)
        {
            GCSocialManager.on_account_logout_event -= on_account_logout_listener;

            if (on_logout_complete_event != null)
            {
                on_logout_complete_event(this, success);
            }
        }

        private void on_account_renew_token_started_listener()
        {
            // notify interested parties token renew in progress
            if (on_renew_token_started_event != null)
            {
                on_renew_token_started_event(this);
            }
        }

        /// <summary>
        /// Wired to the manager's renewal-finished event. On success the new token is forwarded. On
        /// failure the adapter reports a successful logout, because the manager clears the session
        /// when a renewal fails.
        /// </summary>
        private void on_session_token_changed_listener(bool success)
        {
            if (success)
            {
                // notify listeners session token changed
                if (on_session_token_changed_event != null)
                {
                    on_session_token_changed_event(this, SessionToken);
                }
            }
            else
            {
                // notify listeners logout has occurred
                if (on_logout_complete_event != null)
                {
                    on_logout_complete_event(this, true);
                }
            }
        }

        #endregion events
}
