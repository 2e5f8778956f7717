/*
 * Decides when interstitial ads may be requested and shown, and stores their timestamps and cap
 * counters through SaveSystem so cooldowns and frequency caps carry across sessions. setup
 * subscribes to the AdSystem events, fills the per-placement alias table, registers the internal
 * waterfalls, can pre-cache every non-Debug placement, and starts a coroutine that requests an
 * Idle interstitial after enough seconds without touch input. request_interstitial resolves a
 * placement to an alias and marks it pending. The loaded event shows only pending aliases, and the
 * displayed, failed and dismissed events move aliases out of pending or active state and update
 * timestamps and caps. check_permissions can separately prompt for coarse location, pausing the
 * world until the grant or deny callback arrives.
 */
using CoreTech.NativeUtilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdManager : MonoBehaviourSingleton<AdManager>
{
    private const float INTERSTITIAL_UPDATE_INTERVAL = 1.0f;

    private const int MAX_PERMISSION_REQUESTS = 2;

    private const string PLACEMENT_ALIAS_DEFAULT = "default";

    private const string PLACEMENT_PREFIX_EXTERNAL_INTERNAL = "_External_Internal";

    private const string PLACEMENT_PREFIX_INTERNAL_ONLY = "_Internal";

    private const string SAVE_KEY_EXTERNAL_FREQUENCY_CAP_TIME = "AdManager::ExternalFrequencyCapTime";

    private const string SAVE_KEY_EXTERNAL_FREQUENCY_CAP_TIMES_SHOWN = "AdManager::ExternalFrequencyCapTimesShown";

    private const string SAVE_KEY_GLOBAL_FREQUENCY_CAP_TIME = "AdManager::GlobalFrequencyCapTime";

    private const string SAVE_KEY_GLOBAL_FREQUENCY_CAP_TIMES_SHOWN = "AdManager::GlobalFrequencyCapTimesShown";

    private const string SAVE_KEY_LAST_COURSE_LOCATION_REQUEST_TIME = "AdManager::LastCourseLocationRequestTime";

    private const string SAVE_KEY_LAST_CURRENCY_PREMIUM_SPENT_TIME = "AdManager::LastCurrencyPremiumSpentTime";

    private const string SAVE_KEY_LAST_EXTERNAL_INTERSTITIAL_TIME = "AdManager::LastExternalInterstitialTime";

    private const string SAVE_KEY_LAST_INTERSTITIAL_TIME = "AdManager::LastInterstitialTime";

    private const string SAVE_KEY_NUM_COARSE_LOCATION_REQUESTS = "AdManager::NumCorseLocationRequests";

    /// <summary>
    /// True from the permission prompt until its result callback. While it is set,
    /// IsInterstitialPossible is false and check_permissions does not start another prompt.
    /// </summary>
    private bool m_is_requesting_permission;

    /// <summary>
    /// Seconds counted by the coroutine while no ad is pending, active or on screen. It is reset by
    /// touch input, by a successful request_interstitial, and when an Idle request fires.
    /// </summary>
    private float m_idle_counter;

    /// <summary>
    /// Alias of the interstitial on screen. It is set on display and cleared on dismiss, and while
    /// it is non-null the coroutine stops counting idle time.
    /// </summary>
    private string m_active_placement_alias;

    /// <summary>
    /// Stored by show_interstitial_and_quit, then run once and cleared if the quit interstitial is
    /// cancelled.
    /// </summary>
    private Action m_on_quit_cancelled;

    /// <summary>
    /// Aliases requested through request_interstitial that have not yet displayed or failed.
    /// on_interstitial_loaded_listener shows only ads whose alias is in this set, so loads from
    /// setup's pre-caching alone never display anything.
    /// </summary>
    private HashSet<string> m_pending_placement_aliases = new HashSet<string>();

    /// <summary>
    /// Per-placement switches that let a placement use the external-plus-internal alias. A
    /// placement with no entry always resolves to its internal alias.
    /// </summary>
    private Dictionary<InterstitialPlacement, Func<bool>> m_external_interstitial_active_table;

    /// <summary>
    /// Each entry is a lambda that resolves the alias when the request is made, so the choice
    /// reflects the external cooldown and caps at that moment. It is empty until
    /// setup_interstitial_placement_alias_table runs.
    /// </summary>
    private Dictionary<InterstitialPlacement, Func<string>> m_interstitial_placement_alias_table;

    public string LastPlacementName
    {
        get;
        private set;
    }

    public string LastStatus
    {
        get;
        private set;
    }

    /// <summary>
    /// Count of external interstitials dismissed within the current external cap window.
    /// </summary>
    public int ExternalFrequencyCapInterstitialsShownCount
    {
        get
        {
            return SaveSystem.get_int("AdManager::ExternalFrequencyCapTimesShown", 0);
        }

        private set
        {
            SaveSystem.set_int("AdManager::ExternalFrequencyCapTimesShown", value);
        }
    }

    /// <summary>
    /// Absolute time, on the Main.CurrentTime scale, at which the current external cap window ends.
    /// It reads 0 when it has never been set.
    /// </summary>
    public double ExternalFrequencyCapTime
    {
        get
        {
            return SaveSystem.get_double("AdManager::ExternalFrequencyCapTime", 0.0);
        }

        private set
        {
            SaveSystem.set_double("AdManager::ExternalFrequencyCapTime", value);
        }
    }

    /// <summary>
    /// Example: the window ends at 1000 and now is 940, giving 60. After the window ends the value
    /// clamps to 0 instead of going negative.
    /// </summary>
    public double ExternalFrequencyCapSecondsRemaining
    {
        get
        {
            return Math.Max(0.0, this.ExternalFrequencyCapTime - Main.CurrentTime);
        }
    }

    public int GlobalFrequencyCapInterstitialsShownCount
    {
        get
        {
            return SaveSystem.get_int("AdManager::GlobalFrequencyCapTimesShown", 0);
        }

        private set
        {
            SaveSystem.set_int("AdManager::GlobalFrequencyCapTimesShown", value);
        }
    }

    public double GlobalFrequencyCapTime
    {
        get
        {
            return SaveSystem.get_double("AdManager::GlobalFrequencyCapTime", 0.0);
        }

        private set
        {
            SaveSystem.set_double("AdManager::GlobalFrequencyCapTime", value);
        }
    }

    public double GlobalFrequencyCapSecondsRemaining
    {
        get
        {
            return Math.Max(0.0, this.GlobalFrequencyCapTime - Main.CurrentTime);
        }
    }

    /// <summary>
    /// Example: idle cooldown 90 and counter 30 give 60. When the value reaches 0 the coroutine
    /// fires an Idle request.
    /// </summary>
    public float IdleInterstitialSecondsRemaining
    {
        get
        {
            return Mathf.Max(ABVariables.INTERSTITIALS_COOLDOWN_IDLE.Value - this.m_idle_counter, 0f);
        }
    }

    /// <summary>
    /// True if the last external interstitial or the last premium-currency spend is newer than its
    /// A/B cooldown. Example: cooldown 120, last external at 1000, now 1050 gives 50 &lt; 120, so
    /// true.
    /// </summary>
    public bool IsExternalInterstitialOnCooldown
    {
        get
        {
            if (this.SecondsSinceLastExternalInterstitial < ABVariables.INTERSTITIALS_COOLDOWN_EXTERNAL.Value)
            {
                return true;
            }
            if (this.SecondsSinceLastCurrencyPremiumSpent < ABVariables.INTERSTITIALS_COOLDOWN_CURRENCY_PREMIUM.Value)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A negative limit turns the cap off. Otherwise the cap holds only while the window is open
    /// and the count has reached the limit, e.g. limit 3, count 3, 10 s left gives true. Once the
    /// window closes it is false whatever the count.
    /// </summary>
    public bool IsExternalInterstitialCappedOut
    {
        get
        {
            return ABVariables.INTERSTITIALS_EXTERNAL_FREQUENCY_CAP_LIMIT.Value >= 0 && this.ExternalFrequencyCapSecondsRemaining > 0.0 && this.ExternalFrequencyCapInterstitialsShownCount >= ABVariables.INTERSTITIALS_EXTERNAL_FREQUENCY_CAP_LIMIT.Value;
        }
    }

    /// <summary>
    /// External ads require no IAP purchase, no active cooldown and no cap. This is checked both
    /// when choosing an alias and before the quit interstitial.
    /// </summary>
    public bool IsExternalInterstitialPossible
    {
        get
        {
            return !MonoBehaviourSingleton<ProductManager>.Instance.HasPurchasedProductIAP && !this.IsExternalInterstitialOnCooldown && !this.IsExternalInterstitialCappedOut;
        }
    }

    /// <summary>
    /// Same rule as the external cap, but the count includes every dismissed interstitial, internal
    /// or external.
    /// </summary>
    public bool IsGlobalInterstitialCappedOut
    {
        get
        {
            return ABVariables.INTERSTITIALS_GLOBAL_FREQUENCY_CAP_LIMIT.Value >= 0 && this.GlobalFrequencyCapSecondsRemaining > 0.0 && this.GlobalFrequencyCapInterstitialsShownCount >= ABVariables.INTERSTITIALS_GLOBAL_FREQUENCY_CAP_LIMIT.Value;
        }
    }

    /// <summary>
    /// Checks run in this order: feature flag, gameplay automation off, required player level, no
    /// active tutorial, no reward popup, global cap, no pending permission prompt. The first check
    /// that fails returns false.
    /// </summary>
    public bool IsInterstitialPossible
    {
        get
        {
            if (ABVariables.INTERSTITIALS_ENABLED.Value)
            {
                if (MonoBehaviourSingleton<GameplayAutomation>.Instance.Active)
                {
                    return false;
                }
                if (Main.MetaGamePlayer.Level >= ABVariables.INTERSTITIALS_REQUIRED_LEVEL.Value)
                {
                    if (!MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
                    {
                        if (!MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupReward>())
                        {
                            if (!this.IsGlobalInterstitialCappedOut)
                            {
                                if (!this.m_is_requesting_permission)
                                {
                                    return true;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
    }

    /// <summary>
    /// Updated on display, failure and dismiss, each time to at least one second past now via
    /// Math.Max, so it never moves backwards.
    /// </summary>
    public double LastExternalInterstitialTime
    {
        get
        {
            return SaveSystem.get_double("AdManager::LastExternalInterstitialTime", 0.0);
        }

        private set
        {
            SaveSystem.set_double("AdManager::LastExternalInterstitialTime", value);
        }
    }

    /// <summary>
    /// Written only on dismiss, for internal and external providers alike.
    /// </summary>
    public double LastInterstitialTime
    {
        get
        {
            return SaveSystem.get_double("AdManager::LastInterstitialTime", 0.0);
        }

        private set
        {
            SaveSystem.set_double("AdManager::LastInterstitialTime", value);
        }
    }

    /// <summary>
    /// Set by the premium-currency listener whenever the balance drops, which starts the
    /// premium-spend cooldown in IsExternalInterstitialOnCooldown.
    /// </summary>
    public double LastCurrencyPremiumSpentTime
    {
        get
        {
            return SaveSystem.get_double("AdManager::LastCurrencyPremiumSpentTime", 0.0);
        }

        private set
        {
            SaveSystem.set_double("AdManager::LastCurrencyPremiumSpentTime", value);
        }
    }

    /// <summary>
    /// The clamp matters because LastExternalInterstitialTime is set one second ahead of now.
    /// </summary>
    public double SecondsSinceLastExternalInterstitial
    {
        get
        {
            return Math.Max(0.0, Main.CurrentTime - this.LastExternalInterstitialTime);
        }
    }

    public double SecondsSinceLastInterstitial
    {
        get
        {
            return Math.Max(0.0, Main.CurrentTime - this.LastInterstitialTime);
        }
    }

    public double SecondsSinceLastCurrencyPremiumSpent
    {
        get
        {
            return Math.Max(0.0, Main.CurrentTime - this.LastCurrencyPremiumSpentTime);
        }
    }

    /// <summary>
    /// Time of the latest coarse-location prompt. Together with NumCourseLocationRequests it
    /// enforces the 24-hour spacing in check_permissions.
    /// </summary>
    private double LastCourseLocationRequestTime
    {
        get
        {
            return SaveSystem.get_double("AdManager::LastCourseLocationRequestTime", 0.0);
        }

        set
        {
            SaveSystem.set_double("AdManager::LastCourseLocationRequestTime", value);
        }
    }

    /// <summary>
    /// Count of prompts ever issued. It is incremented before the system request.
    /// </summary>
    private int NumCourseLocationRequests
    {
        get
        {
            return SaveSystem.get_int("AdManager::NumCorseLocationRequests", 0);
        }

        set
        {
            SaveSystem.set_int("AdManager::NumCorseLocationRequests", value);
        }
    }

    public double SecondsSinceLastCourseLocationRequest
    {
        get
        {
            return Math.Max(0.0, Main.CurrentTime - this.LastCourseLocationRequestTime);
        }
    }

    /// <summary>
    /// Only Debug, GameStart, GameQuit and Idle get external switches; each lambda reads its flag
    /// when called, so A/B changes take effect without rebuilding. The alias table starts empty and
    /// is filled in setup.
    /// </summary>
    public AdManager()
    {
        Dictionary<InterstitialPlacement, Func<bool>> dictionary = new Dictionary<InterstitialPlacement, Func<bool>>();
        dictionary.Add(InterstitialPlacement.Debug, () => Debug.isDebugBuild);
        dictionary.Add(InterstitialPlacement.GameStart, () => ABVariables.INTERSTITIALS_EXTERNAL_AVAILABLE_GAME_START.Value);
        dictionary.Add(InterstitialPlacement.GameQuit, () => ABVariables.INTERSTITIALS_EXTERNAL_AVAILABLE_GAME_QUIT.Value);
        dictionary.Add(InterstitialPlacement.Idle, () => ABVariables.INTERSTITIALS_EXTERNAL_AVAILABLE_IDLE.Value);
        this.m_external_interstitial_active_table = dictionary;
        this.m_interstitial_placement_alias_table = new Dictionary<InterstitialPlacement, Func<string>>(30);
    }

    /// <summary>
    /// Calls compile only when DEBUG or UNITY_EDITOR is defined. Backdating by exactly the cooldown
    /// makes the elapsed seconds equal the cooldown, so the &lt; test fails; the premium-spend
    /// cooldown is untouched.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_skip_external_interstitial_cooldown()
    {
        this.LastExternalInterstitialTime = Main.CurrentTime - (double)ABVariables.INTERSTITIALS_COOLDOWN_EXTERNAL.Value;
    }

    /// <summary>
    /// Moving the window end to now makes seconds remaining 0, so the global cap stops applying.
    /// The shown count is kept, and the next dismiss opens a fresh window with count 1.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
    public void debug_skip_global_frequency_cap_cooldown()
    {
        this.GlobalFrequencyCapTime = Main.CurrentTime;
    }

    [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_skip_external_frequency_cap_cooldown()
    {
        this.ExternalFrequencyCapTime = Main.CurrentTime;
    }

    /// <summary>
    /// Shows the "default" alias directly, skipping every gate in this class.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
    public void debug_force_show_interstitial()
    {
        AdSystem.show_interstitial("default", null);
    }

    /// <summary>
    /// The resume listener and the permission check are set up even when interstitials are
    /// disabled, so the location prompt does not depend on that flag.
    /// </summary>
    public void setup()
    {
        SessionManager.OnApplicationResumeEvent += new Action<bool>(this.on_application_resume_listener);
        this.check_permissions();
        if (!ABVariables.INTERSTITIALS_ENABLED.Value)
        {
            return;
        }
        AdSystem.OnInterstitialLoadedEvent += new Action<string, string>(this.on_interstitial_loaded_listener);
        AdSystem.OnInterstitialDisplayedEvent += new Action<string, string>(this.on_interstitial_displayed_listener);
        AdSystem.OnInterstitialFailedEvent += new Action<string, string>(this.on_interstitial_failed_event_listener);
        AdSystem.OnInterstitialDismissedEvent += new Action<string, string>(this.on_interstitial_dismissed_listener);
        AdSystem.OnInterstitialQuitCancelledEvent += new Action(this.on_interstitial_quit_cancelled_listener);
        AdSystem.initialize();
        AdSystem.quit_interstitial_placement = "GameQuit";
        // The alias table must be filled before the caching loop below, because
        // get_placement_alias resolves against the external switches at this moment.
        this.setup_interstitial_placement_alias_table();
        this.setup_internal_interstitials();
        if (ABVariables.INTERSTITIALS_CACHING_ENABLED.Value)
        {
            using (IEnumerator<InterstitialPlacement> enumerator = ((IEnumerable<InterstitialPlacement>)Enum.GetValues(typeof(InterstitialPlacement))).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    InterstitialPlacement current = enumerator.Current;
                    // Debug is skipped because it always resolves to the "default" alias.
                    if (current != InterstitialPlacement.Debug)
                    {
                        AdSystem.cache_interstitial(this.get_placement_alias(current));
                    }
                }
            }
        }
        InputManager.OnTouchResultEvent += new Action<List<TouchResult>>(this.on_input_listener);
        PlayerResource.on_currency_premium_changed_event += new Action<int, int, PlayerResourceSource>(this.on_currency_premium_changed_listener);
        // Started last so the coroutine's Idle requests find a filled alias table.
        base.StartCoroutine(this.interstitial_coroutine());
    }

    public void show_interstitial_and_quit(Action on_quit_cancelled = null)
    {
        // Set before any gate check, so it stays true even when the code quits directly.
        Main.IsQuitting = true;
        this.m_on_quit_cancelled = on_quit_cancelled;
        // Both the global gate and the external gate must pass; otherwise the app quits with no
        // ad.
        if (!this.IsInterstitialPossible || !this.IsExternalInterstitialPossible)
        {
            this.quit();
            return;
        }
        Func<bool> func;
        // A missing entry lets the quit ad proceed; a present switch that returns false quits
        // directly.
        if (this.m_external_interstitial_active_table.TryGetValue(InterstitialPlacement.GameQuit, out func) && !func())
        {
            this.quit();
            return;
        }
        this.LastPlacementName = EnumCache.INTERSTITIAL_PLACEMENT[InterstitialPlacement.GameQuit];
        this.LastStatus = "Requested";
        AdSystem.quit_game();
    }

    public void request_interstitial(InterstitialPlacement placement)
    {
        // Returns without effect when the gates fail or, before setup, when the alias table has no
        // entry for the placement.
        if (!this.IsInterstitialPossible)
        {
            return;
        }
        Func<string> func;
        if (!this.m_interstitial_placement_alias_table.TryGetValue(placement, out func))
        {
            return;
        }
        // Resolved now, so the alias depends on the current state: with an external cooldown
        // running, even an externally enabled placement gets the internal alias.
        string text = func();
        // Resetting here stops an Idle request from following right after an explicit request.
        this.m_idle_counter = 0f;
        this.LastPlacementName = EnumCache.INTERSTITIAL_PLACEMENT[placement];
        this.LastStatus = "Requested";
        // Marked pending before caching, so a load event raised for this alias can find it and
        // show the ad.
        this.m_pending_placement_aliases.Add(text);
        AdSystem.cache_interstitial(text);
    }

    private void cancel_last_interstitial_request()
    {
        // Clears every pending alias, so any later load event for those aliases is ignored.
        this.m_pending_placement_aliases.Clear();
    }

    private void check_permissions()
    {
        if (Platforms.IsAmazon)
        {
            return;
        }
        if (this.m_is_requesting_permission)
        {
            return;
        }
        if (!ABVariables.INTERSTITIALS_REQUEST_COARSE_LOCATION.Value)
        {
            return;
        }
        // Caps the prompt count at 2. Example: after a first denial the count is 1 and a resume 10
        // hours later gives 36000 < 86400, so it skips. The second prompt comes after 24 hours,
        // and after that the count of 2 stops all further prompts.
        if (this.NumCourseLocationRequests >= 2)
        {
            return;
        }
        if (this.NumCourseLocationRequests > 0 && this.SecondsSinceLastCourseLocationRequest < 86400.0)
        {
            return;
        }
        AndroidDangerousPermissions permission = AndroidDangerousPermissions.AccessCoarseLocation;
        if (DeviceUtilities.is_permission_granted(permission))
        {
            return;
        }
        // While a tutorial is active nothing is counted, so the next application resume tries
        // again.
        if (!MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
        {
            // Both result listeners are attached before the request so either outcome can end the
            // pause.
            NativeUtilitiesCallbackManager.OnRequestPermissionsResultGranted += new Action<AndroidDangerousPermissions>(this.on_request_permissions_result_granted_listener);
            NativeUtilitiesCallbackManager.OnRequestPermissionsResultDenied += new Action<AndroidDangerousPermissions>(this.on_request_permissions_result_denied_listener);
            // The world is paused with this object as owner; on_request_permission_result unpauses
            // it with the same owner.
            Main.pause_world(this);
            this.NumCourseLocationRequests++;
            this.m_is_requesting_permission = true;
            DeviceUtilities.check_and_request_permission(permission);
        }
    }

    private IEnumerator interstitial_coroutine()
    {
        while (true)
        {
            // One tick per second, so m_idle_counter counts roughly in seconds.
            yield return new WaitForSeconds(1f);
            // Idle time does not build up while any ad view is on screen.
            if (AdSystem.is_interstitial_active() || TapjoyAdapter.IsViewShowing)
            {
                continue;
            }
            // Nor while a request is pending or an ad is active, so Idle requests never pile up
            // behind an earlier one.
            if (this.m_pending_placement_aliases.Count > 0 || this.m_active_placement_alias != null)
            {
                continue;
            }
            this.m_idle_counter += 1f;
            if (this.IdleInterstitialSecondsRemaining <= 0f)
            {
                // Reset here as well, because request_interstitial returns before its own reset
                // when the gates fail.
                this.m_idle_counter = 0f;
                this.request_interstitial(InterstitialPlacement.Idle);
            }
        }
    }

    private void setup_interstitial_placement_alias_table()
    {
        using (IEnumerator<InterstitialPlacement> enumerator = ((IEnumerable<InterstitialPlacement>)Enum.GetValues(typeof(InterstitialPlacement))).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                // Declared inside the loop body, so each lambda captures its own placement and not
                // the last one.
                InterstitialPlacement placement = enumerator.Current;
                this.m_interstitial_placement_alias_table[placement] = (() => this.get_placement_alias(placement));
            }
        }
    }

    /// <summary>
    /// Registers internal waterfalls only for the GameStart and Idle base names, each read from its
    /// A/B variable.
    /// </summary>
    private void setup_internal_interstitials()
    {
        InternalInterstitialAdapter.add_placement(EnumCache.INTERSTITIAL_PLACEMENT[InterstitialPlacement.GameStart], ABVariables.INTERSTITIALS_WATERFALL_GAME_START.Value);
        InternalInterstitialAdapter.add_placement(EnumCache.INTERSTITIAL_PLACEMENT[InterstitialPlacement.Idle], ABVariables.INTERSTITIALS_WATERFALL_IDLE.Value);
    }

    /// <summary>
    /// Debug always maps to "default". Otherwise the base name from EnumCache gets the
    /// "_External_Internal" suffix when external ads are possible and the placement's switch is on,
    /// and the "_Internal" suffix in every other case.
    /// </summary>
    private string get_placement_alias(InterstitialPlacement placement)
    {
        if (placement == InterstitialPlacement.Debug)
        {
            return "default";
        }
        if (this.IsExternalInterstitialPossible)
        {
            Func<bool> func;
            if (this.m_external_interstitial_active_table.TryGetValue(placement, out func) && func())
            {
                return this.get_external_internal_placement(EnumCache.INTERSTITIAL_PLACEMENT[placement]);
            }
        }
        return this.get_internal_placement(EnumCache.INTERSTITIAL_PLACEMENT[placement]);
    }

    private string get_internal_placement(string base_placement)
    {
        return base_placement + "_Internal";
    }

    private string get_external_internal_placement(string base_placement)
    {
        return base_placement + "_External_Internal";
    }

    private void quit()
    {
        Application.Quit();
    }

    private void on_application_resume_listener(bool is_new_session_on_return)
    {
        this.check_permissions();
    }

    private void on_currency_premium_changed_listener(int amount, int delta, PlayerResourceSource source)
    {
        // Only spending (a negative delta) restarts the premium-spend cooldown; gains leave it
        // alone.
        if (delta < 0)
        {
            this.LastCurrencyPremiumSpentTime = Main.CurrentTime;
        }
    }

    private void on_input_listener(List<TouchResult> touch_result)
    {
        // Any touch batch restarts the idle wait, putting off the Idle request.
        this.m_idle_counter = 0f;
    }

    private void on_interstitial_dismissed_listener(string provider, string placement_alias)
    {
        this.LastStatus = "Dismissed";
        this.m_active_placement_alias = null;
        // Providers whose name contains "InternalInterstitial" update neither the external
        // timestamp nor the external cap; every provider counts toward the global cap below.
        if (!provider.Contains("InternalInterstitial"))
        {
            this.LastExternalInterstitialTime = Math.Max(this.LastExternalInterstitialTime, Main.CurrentTime + 1.0);
            // A cap time of 0 or less stops external cap counting entirely.
            if (ABVariables.INTERSTITIALS_EXTERNAL_FREQUENCY_CAP_TIME.Value > 0f)
            {
                // Example: cap time 3600, limit 3. A dismiss at t=0 opens a window until 3600 with
                // count 1; dismisses at 100 and 200 raise the count to 3, so external ads stay
                // capped until 3600.
                if (this.ExternalFrequencyCapSecondsRemaining > 0.0)
                {
                    this.ExternalFrequencyCapInterstitialsShownCount++;
                }
                else
                {
                    this.ExternalFrequencyCapTime = Main.CurrentTime + (double)ABVariables.INTERSTITIALS_EXTERNAL_FREQUENCY_CAP_TIME.Value;
                    this.ExternalFrequencyCapInterstitialsShownCount = 1;
                }
            }
        }
        this.LastInterstitialTime = Main.CurrentTime;
        // Same windowing as the external cap, applied to every dismissed interstitial.
        if (ABVariables.INTERSTITIALS_GLOBAL_FREQUENCY_CAP_TIME.Value > 0f)
        {
            if (this.GlobalFrequencyCapSecondsRemaining > 0.0)
            {
                this.GlobalFrequencyCapInterstitialsShownCount++;
            }
            else
            {
                this.GlobalFrequencyCapTime = Main.CurrentTime + (double)ABVariables.INTERSTITIALS_GLOBAL_FREQUENCY_CAP_TIME.Value;
                this.GlobalFrequencyCapInterstitialsShownCount = 1;
            }
        }
        if (ABVariables.INTERSTITIALS_CACHING_ENABLED.Value)
        {
            // Re-caches the same alias so the placement is loaded again for next time.
            AdSystem.cache_interstitial(placement_alias);
        }
    }

    private void on_interstitial_displayed_listener(string provider, string placement_alias)
    {
        this.LastStatus = "Displayed";
        this.m_pending_placement_aliases.Remove(placement_alias);
        // The alias moves from pending to active, which keeps the coroutine from counting idle
        // time until it is dismissed.
        this.m_active_placement_alias = placement_alias;
        // Stamped for every provider, so an internal ad also starts the external cooldown.
        this.LastExternalInterstitialTime = Math.Max(this.LastExternalInterstitialTime, Main.CurrentTime + 1.0);
    }

    private void on_interstitial_failed_event_listener(string provider, string placement_alias)
    {
        this.LastStatus = "Failed";
        // Removing the alias lets idle counting resume after a failure.
        this.m_pending_placement_aliases.Remove(placement_alias);
        this.LastExternalInterstitialTime = Math.Max(this.LastExternalInterstitialTime, Main.CurrentTime + 1.0);
    }

    private void on_interstitial_loaded_listener(string provider, string placement_alias)
    {
        // While the cooldown runs, the load is ignored and the alias stays in the pending set.
        if (this.IsExternalInterstitialOnCooldown)
        {
            return;
        }
        if (this.m_pending_placement_aliases.Contains(placement_alias))
        {
            AdSystem.show_interstitial(placement_alias, null);
        }
    }

    private void on_interstitial_quit_cancelled_listener()
    {
        // Cleared so the game continues normally after the quit ad is cancelled.
        Main.IsQuitting = false;
        if (this.m_on_quit_cancelled != null)
        {
            this.m_on_quit_cancelled();
            this.m_on_quit_cancelled = null;
        }
    }

    private void on_request_permission_result()
    {
        // Removal works because delegates built from the same target and method compare equal to
        // the ones added in check_permissions.
        NativeUtilitiesCallbackManager.OnRequestPermissionsResultGranted -= new Action<AndroidDangerousPermissions>(this.on_request_permissions_result_granted_listener);
        NativeUtilitiesCallbackManager.OnRequestPermissionsResultDenied -= new Action<AndroidDangerousPermissions>(this.on_request_permissions_result_denied_listener);
        this.m_is_requesting_permission = false;
        // Releases the pause taken in check_permissions, with the same owner.
        Main.unpause_world(this);
    }

    private void on_request_permissions_result_denied_listener(AndroidDangerousPermissions permission)
    {
        // Results for other permissions are ignored and leave the prompt pending.
        if (permission != AndroidDangerousPermissions.AccessCoarseLocation)
        {
            return;
        }
        this.on_request_permission_result();
    }

    private void on_request_permissions_result_granted_listener(AndroidDangerousPermissions permission)
    {
        // Same filter as the denied listener; both outcomes end the request the same way.
        if (permission != AndroidDangerousPermissions.AccessCoarseLocation)
        {
            return;
        }
        this.on_request_permission_result();
    }

    /// <summary>
    /// Registers the instance at Awake, so Instance is available before setup is called.
    /// </summary>
    private void Awake()
    {
        MonoBehaviourSingleton<AdManager>.Instance = this;
    }
}
