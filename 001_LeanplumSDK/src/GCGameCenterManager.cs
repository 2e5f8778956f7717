/*
 * Handles Game Center sign-in on iOS through Unity's Social.localUser and reports progress through
 * static events. initialize can start login, turns on achievement banners and marks itself
 * initialized. login raises the attempt event and calls Authenticate. Its callback either raises
 * the failed event or asks native code for authentication data. The native callback stores that
 * string as the session token, sets the authenticated flag, raises the complete event and records
 * a "Connect" metric. The getters return false or empty unless the app is on iOS, connected and
 * authenticated.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GCGameCenterManager : ScriptableObject
{
        #region API
        public  static event Action on_initialize_complete_event = null;
        public  static event Action on_login_attempt_event = null;
        public  static event Action on_login_complete_event = null;
        public  static event Action on_login_failed_event = null;
        public  static event Action on_logout_complete_event = null;

        public const string GAMES_MANAGER_NAME = "GCGameCenterManager";

        private const string   METRIC_SUBTYPE_1_SOCIAL = "Social";
        private const string   METRIC_SUBTYPE_2_GPG = "GameCenter";
        private const string   METRIC_ADDITIONAL_DATA_KEY = "AdditionalData";


        /// <summary>
        /// Native function linked into the app binary; it takes a managed callback that it calls
        /// later with the authentication data as a string.
        /// </summary>
        [DllImport("__Internal")]
        public  static extern void _get_game_center_authentication_data(System.Action<string> callback);
        #endregion API


        #region data
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Set true only when native authentication data arrives, and set false only by logout; a
        /// failed login leaves it as it was.
        /// </summary>
        private static bool m_is_authenticated = false;

        /// <summary>
        /// logout does not clear this field, but SessionToken still returns empty once IsLoggedIn
        /// is false.
        /// </summary>
        private static string m_session_token = string.Empty;
        #endregion data



        #region interface
        /// <summary>
        /// All three checks must pass. Losing the network makes this false without changing
        /// m_is_authenticated, so UserID, UserName and SessionToken return empty until the
        /// connection is back.
        /// </summary>
        public static bool IsLoggedIn
        {
            get
            {
                if (!Platforms.IsiOS)
                {
                    return false;
                }

                if (!NetworkStateManager.isConnected)
                {
                    return false;
                }

                return m_is_authenticated;
            }
        }

        public static string UserID
        {
            get
            {
                if (!IsLoggedIn)
                {
                    return string.Empty;
                }

                return Social.localUser.id;
            }
        }

        public static string UserName
        {
            get
            {
                if (!IsLoggedIn)
                {
                    return string.Empty;
                }

                return Social.localUser.userName;
            }
        }

        public static string SessionToken
        {
            get
            {
                if (!IsLoggedIn)
                {
                    return string.Empty;
                }

                return m_session_token;
            }

            private set
            {
                m_session_token = value;
            }
        }

        /// <summary>
        /// Authentication is asynchronous, so IsInitialized and on_initialize_complete_event are
        /// set before sign-in has finished, whether or not automatic_signin started it.
        /// </summary>
        public static void initialize(bool automatic_signin = true)
        {
			if (!Platforms.IsiOS)
			{
				return;
			}

			// early out - already initialized
			if (IsInitialized)
            {
                return;
            }

            // automatically start signin process
            if (automatic_signin)
            {
                login();
            }
			
			// enable banners to be shown when Game Center achievements are unlocked.
			UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);

            IsInitialized = true;

            if (on_initialize_complete_event != null)
            {
                on_initialize_complete_event();
            }
        }

        public static void login()
        {
			if (!Platforms.IsiOS)
			{
				return;
			}

            if (on_login_attempt_event != null)
            {
                on_login_attempt_event();
            }

            // Authenticate returns at once; its result arrives later in on_login_complete.
            Social.localUser.Authenticate(on_login_complete);
        }

        public static void logout()
        {
			if (!Platforms.IsiOS)
			{
				return;
			}

            // Only the local flag changes; nothing is sent to Game Center, so Social.localUser
            // stays authenticated.
            m_is_authenticated = false;

            if (on_logout_complete_event != null)
            {
                on_logout_complete_event();
            }
        }

        /// <summary>
        /// A true result from Authenticate is not enough to count as logged in; login completes
        /// only after the native data is fetched.
        /// </summary>
        private static void on_login_complete(bool result)
        {
            if (!result)
            {
                if (on_login_failed_event != null)
                {
                    on_login_failed_event();
                }

                return;
            }

            _get_game_center_authentication_data(authentication_info_retrieval_finished);
        }

        /// <summary>
        /// The attribute lets native code call this static method under ahead-of-time compilation
        /// on iOS.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(Action<string>))]
        public static void authentication_info_retrieval_finished(string json_data)
        {
			// Null or empty data counts as a failed login, and the authenticated flag stays as it
			// was.
			if (string.IsNullOrEmpty(json_data))
			{
				if (on_login_failed_event != null)
				{
					on_login_failed_event();
				}

				return;
			}

            m_is_authenticated = true;
            SessionToken = json_data;

            if (on_login_complete_event != null)
            {
                on_login_complete_event();
            }

            // The user id goes into a small dictionary, which is serialized to JSON and sent under
            // the AdditionalData key with subtypes "Social" and "GameCenter".
            Dictionary<string, string> details = new Dictionary<string, string>();
            details.Add("UserId", Social.localUser.id);

            MetricEventData data = new MetricEventData("Connect",
                                                       METRIC_SUBTYPE_1_SOCIAL, METRIC_SUBTYPE_2_GPG,
                                                       new Dictionary<string, string> { { METRIC_ADDITIONAL_DATA_KEY, details.to_json() } });
            Metrics.track_event(data, MetricsLevel.High);
        }
        #endregion interface
}
