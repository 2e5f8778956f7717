/*
 * Holds the selected server environment and builds the battle, core and RESTful URLs from its host
 * names, caching each URL until the environment or the version override changes. setup loads the
 * saved version override, clears it when the save data comes from an older app revision, then
 * selects PRODUCTION. set_environment clears the URL caches and pushes fresh URLs to the accounts,
 * receipt and achievements relays. The RESTful path combines the revision string (or environment
 * name) with any version override, and changing the override rebuilds that URL and raises
 * on_version_override_set_event.
 */
using System;
using System.Collections.Generic;

public static class EnvironmentManager
{
    /// <summary>
    /// Arguments are the previous override (the revision string when none was set) and the new
    /// value.
    /// </summary>
    public static event Action<string, string> on_version_override_set_event;

    private const string DEFAULT_ENVIRONMENT_NAME = "PRODUCTION";

    private const string SAVE_KEY_ENVIRONMENT_NAME = "EnvironmentManager::EnvironmentName";

    private const string SAVE_KEY_VERSION_OVERRIDE = "EnvironmentManager::VersionOverride";

    /// <summary>
    /// Only PRODUCTION is listed, so set_environment ignores every other name.
    /// </summary>
    private static readonly List<EnvironmentManager.EnvironmentInfo> ENVIRONMENTS = new List<EnvironmentManager.EnvironmentInfo>
    {
        new EnvironmentManager.EnvironmentInfo("PRODUCTION")
        {
            RESTfulURL = "pvp-api.example",
            BattleServerURL = "pvp-server.example",
            CoreURL = "core.example"
        }
    };

    /// <summary>
    /// Null until set_environment finds a match; the URL getters call check_environment to fall
    /// back to PRODUCTION.
    /// </summary>
    private static EnvironmentManager.EnvironmentInfo s_environment = null;

    /// <summary>
    /// The cached URL fields are rebuilt on the next read whenever they are null or empty.
    /// </summary>
    private static string s_url_battle = null;

    private static string s_url_core = null;

    private static string s_url_restful = null;

    private static string s_version_override = null;


    public static string EnvironmentName
    {
        get
        {
            // Null while no environment has been chosen.
            return EnvironmentManager.s_environment == null ? null : EnvironmentManager.s_environment.Name;
        }
    }

    public static List<string> EnvironmentNames
    {
        get
        {
            List<string> list = new List<string>(EnvironmentManager.ENVIRONMENTS.Count);
            for (int i = 0; i < EnvironmentManager.ENVIRONMENTS.Count; i++)
            {
                EnvironmentManager.EnvironmentInfo environmentInfo = EnvironmentManager.ENVIRONMENTS[i];
                list.Add(environmentInfo.Name);
            }
            return list;
        }
    }

    public static string BattleURL
    {
        get
        {
            // Built once as a secure WebSocket URL with a socket.io path on the environment's
            // battle host, then reused until set_environment clears it.
            if (string.IsNullOrEmpty(EnvironmentManager.s_url_battle))
            {
                EnvironmentManager.check_environment();
                string battleServerURL = EnvironmentManager.s_environment.BattleServerURL;
                EnvironmentManager.s_url_battle = string.Format("wss://{0}/socket.io/", battleServerURL);
            }
            return EnvironmentManager.s_url_battle;
        }
    }

    public static string CoreURL
    {
        get
        {
            // Uses the gcs scheme and a core.php path on the environment's core host.
            if (string.IsNullOrEmpty(EnvironmentManager.s_url_core))
            {
                EnvironmentManager.check_environment();
                string coreURL = EnvironmentManager.s_environment.CoreURL;
                EnvironmentManager.s_url_core = string.Format("gcs://{0}/core.php", coreURL);
            }
            return EnvironmentManager.s_url_core;
        }
    }

    public static string RESTfulURL
    {
        get
        {
            if (string.IsNullOrEmpty(EnvironmentManager.s_url_restful))
            {
                EnvironmentManager.check_environment();
                string rESTfulURL = EnvironmentManager.s_environment.RESTfulURL;
                string text = AppInfo.Instance.RevisionString;
                // Example: revision string "R" with override "V" gives the path segment "R/V"
                // before pvp.php; an empty revision string is replaced by the environment name.
                if (string.IsNullOrEmpty(text))
                {
                    text = EnvironmentManager.EnvironmentName;
                }
                if (!string.IsNullOrEmpty(EnvironmentManager.VersionOverride))
                {
                    text = text + "/" + EnvironmentManager.VersionOverride;
                }
                EnvironmentManager.s_url_restful = string.Format("gcs://{0}/{1}/pvp.php", rESTfulURL, text);
            }
            return EnvironmentManager.s_url_restful;
        }
    }

    public static string VersionOverride
    {
        get
        {
            // With no stored override and an environment name outside the four standard names, the
            // environment name itself serves as the override.
            if (string.IsNullOrEmpty(EnvironmentManager.s_version_override) && EnvironmentManager.EnvironmentName != "UNSTABLE" && EnvironmentManager.EnvironmentName != "STAGING" && EnvironmentManager.EnvironmentName != "DEVELOPMENT" && EnvironmentManager.EnvironmentName != "PRODUCTION")
            {
                return EnvironmentManager.EnvironmentName;
            }
            return EnvironmentManager.s_version_override;
        }
        set
        {
            // Assigning the current value does nothing, so the event does not fire for unchanged
            // values.
            if (EnvironmentManager.s_version_override == value)
            {
                return;
            }
            // Captured before the assignment so the event reports the old value.
            string arg = string.IsNullOrEmpty(EnvironmentManager.s_version_override) ? AppInfo.Instance.RevisionString : EnvironmentManager.s_version_override;
            EnvironmentManager.s_version_override = value;
            SaveSystem.set_string("EnvironmentManager::VersionOverride", value);
            // Cleared before AchievementsApiRelay.Url reads RESTfulURL, so the relay gets a URL
            // rebuilt with the new override.
            EnvironmentManager.s_url_restful = null;
            AchievementsApiRelay.Url = EnvironmentManager.RESTfulURL;
            if (EnvironmentManager.on_version_override_set_event != null)
            {
                EnvironmentManager.on_version_override_set_event(arg, value);
            }
        }
    }

    /// <summary>
    /// Calls compile only when VELRERIO_STAGING or VELRERIO_DEVELOPMENT is defined. The name is
    /// saved and Main.save runs right after switching.
    /// </summary>
    [System.Diagnostics.Conditional("VELRERIO_STAGING"), System.Diagnostics.Conditional("VELRERIO_DEVELOPMENT")]
    public static void debug_set_environment(string environment_name)
    {
        EnvironmentManager.set_environment(environment_name);
        SaveSystem.set_string("EnvironmentManager::EnvironmentName", environment_name);
        Main.save();
    }

    private static void check_environment()
    {
        // With no environment selected, the saved name is deleted and the code falls back to
        // PRODUCTION, so the getters above always find s_environment set.
        if (EnvironmentManager.s_environment == null)
        {
            SaveSystem.delete_key("EnvironmentManager::EnvironmentName", SaveKeyType.Other);
            Main.save();
            EnvironmentManager.set_environment("PRODUCTION");
        }
    }

    private static void set_environment(string environment_name)
    {
        if (string.IsNullOrEmpty(environment_name))
        {
            return;
        }
        // Trimmed and upper-cased, so " production " matches PRODUCTION. A null, empty or unknown
        // name leaves the current environment and caches as they are.
        environment_name = environment_name.Trim().ToUpper();
        EnvironmentManager.EnvironmentInfo environmentInfo = EnvironmentManager.ENVIRONMENTS.Find((EnvironmentManager.EnvironmentInfo x) => x.Name == environment_name);
        if (environmentInfo == null)
        {
            return;
        }
        EnvironmentManager.s_environment = environmentInfo;
        // The caches are cleared before the relays read the getters, so each relay gets a URL
        // built from the new hosts.
        EnvironmentManager.s_url_battle = null;
        EnvironmentManager.s_url_core = null;
        EnvironmentManager.s_url_restful = null;
        AccountsApiRelay.Url = EnvironmentManager.CoreURL;
        IAPReceiptValidator.Url = EnvironmentManager.CoreURL;
        AchievementsApiRelay.Url = EnvironmentManager.RESTfulURL;
    }

    public static void setup()
    {
        EnvironmentManager.s_version_override = SaveSystem.get_string("EnvironmentManager::VersionOverride", string.Empty);
        // Assigning through the property also saves the empty value, rebuilds the RESTful URL and
        // raises the event. If no environment is set yet, that rebuild falls back to PRODUCTION
        // through check_environment.
        if (Main.SaveSystemDataAppRevision < AppInfo.Instance.Revision)
        {
            EnvironmentManager.VersionOverride = string.Empty;
        }
        EnvironmentManager.set_environment("PRODUCTION");
        EnvironmentManager.check_environment();
    }

    /// <summary>
    /// Host names for one environment. Lookups compare Name against upper-cased input, so an entry
    /// matches only if its Name is upper case.
    /// </summary>
    private class EnvironmentInfo
    {
        public string Name
        {
            get;
            set;
        }

        public string BattleServerURL
        {
            get;
            set;
        }

        public string CoreURL
        {
            get;
            set;
        }

        public string RESTfulURL
        {
            get;
            set;
        }

        public EnvironmentInfo(string name)
        {
            this.Name = name;
        }
    }
}
