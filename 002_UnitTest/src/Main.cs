using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DalraTec;


public class Main : MonoBehaviourSingleton<Main> {

    //--------------------------
    // CONSTANTS
    //--------------------------
    public const string GAME_NAME = "Velrerio";
    public readonly static DateTime DEFAULT_DATE = new DateTime(1970, 1, 1, 0, 0, 0);
    public readonly static WaitForSeconds LOAD_DELAY = new WaitForSeconds(0.1f);
    public const double MAX_VALUE = 1.0e+308;
    public const double CHEAT_DAYS = 1.1;
    public const string FEEDBACK_EMAIL = "mailto:support@studio.example?subject=ClashTactics&body=Support";
    public const float VIDEO_TIME_OUT = 15.0f;
    public const int MINUTES_IN_DAY = 1440;
    public const int SECONDS_IN_HOUR = 3600;
    public const int SECONDS_IN_DAY = 86400;
    public const int SECONDS_IN_WEEK = 604800;

    //--------------------------
    // DATA
    //--------------------------
    public const string SAVE_KEY_PLAY_TIME_SECONDS = "Main::PlayTimeSeconds";
    public const string SAVE_KEY_PLAY_TIME_SECONDS_THIS_LEVEL = "Main::PlayTimeSecondsThisLevel";

    //--------------------------
    // PRIVATE
    //--------------------------
    private const string APP_URL_IOS = "";
    private const string APP_URL_AMAZON = "";
    private const string APP_URL_GOOGLE = "https://play.google.com/store/apps/details?id=com.example.velrerio";
    private const string MARKET_URL_GOOGLE = "https://play.google.com/store/apps/details?id=com.example.velrerio";
    private const string SAVE_KEY_APP_REVISION = "Main::Revision";
    private const string SAVE_KEY_APP_VERSION = "Main::Version";
    private const string SAVE_KEY_INSTALL_TIME = "Main::InstallTime";
    private const string SAVE_KEY_LOG_OUT = "Main::LogOut";
    private const string SAVE_KEY_SESSION = "Main::Session";
    private const string SAVE_KEY_NOTIFICATIONS = "Main::Notifications";
    private const string SAVE_KEY_VIBRATION = "Main::Vibration";
    private const float SAVE_INTERVAL = 30.0f;

    [SerializeField]
    private CameraDolly m_dolly;
    [SerializeField]
    private Transform m_recycling_bin;
    private static List<IServerDataManager> s_server_data_managers = new List<IServerDataManager>();
    private static List<IServerDataManager> s_server_data_managers_loading = new List<IServerDataManager>();
    private static bool s_initial_login_cancelled = false;
    private static bool s_is_update_required = false;
    private static bool s_network_required_plugins_setup = false;
    private static bool s_game_state_load_finished = false;
    private static List<MonoBehaviour> s_pause_requests = new List<MonoBehaviour>();
    private static DateTime s_login_date = new DateTime();
    private static DateTime s_login_date_device = new DateTime();
    private static double s_login_seconds = 0.0;
    private static double s_login_seconds_device = 0.0;
    private static double s_time_debug_seconds = 0.0;
    private static double s_time_session_set = 0.0;
    private static double s_time_set = 0.0;

    //--------------------------
    // PROPERTIES
    //--------------------------
    public static event Action on_server_data_load_begin_event = null;
    public static event Action<bool> on_server_data_loaded_event = null;
    public static event Action on_server_data_shutdown_event = null;
    public static event Action<int> on_new_session_event = null;
    public static event Action<bool> on_notifications_toggled_event = null;
    public static event Action on_world_pause_event = null;
    public static event Action on_world_unpause_event = null;

    public static AchievementManager AchievementManager { get; private set; }
    public static string AdvertiserID { get; private set; }
    public static BattleManager BattleManager { get; private set; }
    public static Camera Camera { get; set; }
    public static CardManager CardManager { get; private set; }
    public static DeckManager DeckManager { get; private set; }
    public static bool IsGameInitialized { get; set; }
    public static bool IsSavingEnabled { get; set; }
    public static bool IsQuitting { get; set; }
    public static MetaGamePlayer MetaGamePlayer { get; private set; }
    public static PendingItemsManager PendingItemsManager { get; private set; }
    public static PlayerProfileManager PlayerProfileManager { get; private set; }
    public static PlayerRankingManager PlayerRankingManager { get; private set; }
    public static int ServerDataLoadProgress { get; private set; }

    public static double CurrentTime { get; private set; }
    public static double CurrentTimeDevice { get; private set; }
    public static DateTime Date { get; private set; }
    public static DateTime DateDevice { get; private set; }
    public static bool IsRunningUnitTests { get; private set; }
    public static double Midnight { get; private set; }
    public static double PlayTimeSeconds { get; private set; }
    public static double PlayTimeSecondsLevel { get; private set; }
    
    public static double SecondsUntilMidnight { get; private set; }
    public static double SessionTimeSeconds { get; private set; }
    public static double TimeSinceInstall { get; private set; }
    public static CameraDolly Dolly { get { return MonoBehaviourSingleton<Main>.Instance.m_dolly; } }
    public static bool IsServerDataLoaded { get { return ServerDataLoadProgress == ServerDataLoadTotal; } }
    public static int ServerDataLoadTotal { get { return s_server_data_managers.Count + 1; } }

    public static int SaveSystemDataAppRevision {
        get { return SaveSystem.get_int(SAVE_KEY_APP_REVISION, 0); }
        private set { SaveSystem.set_int(SAVE_KEY_APP_REVISION, value); }
    }

    public static float SaveSystemDataAppVersion {
        get { return SaveSystem.get_float(SAVE_KEY_APP_VERSION, 0.0f); }
        private set { SaveSystem.set_float(SAVE_KEY_APP_VERSION, value); }
    }

    public static int Session {
        get {
            return SaveSystem.get_int(SAVE_KEY_SESSION, 0);
        }
        private set {
            SaveSystem.set_int(SAVE_KEY_SESSION, value);
            s_time_session_set = Time.realtimeSinceStartup;

            if (on_new_session_event != null) {
                on_new_session_event(value);
            }
        }
    }

    public static bool IsFirstSession { get { return Session == 1; } }

    public static string MarketURL {
        get {
            if (Platforms.IsiOS) {
                return string.Empty;
            }
            if (Platforms.IsAmazon) {
                return string.Empty;
            }
            return MARKET_URL_GOOGLE;
        }
    }

    public static string AppPageURL {
        get {
            if (Platforms.IsiOS) {
                return string.Empty;
            }
            if (Platforms.IsAmazon) {
                return string.Empty;
            }
            return APP_URL_GOOGLE;
        }
    }

    public static bool NotificationsOn {
        get {
            return SaveSystem.get_bool(SAVE_KEY_NOTIFICATIONS, false);
        }
        set {
            if (NotificationsOn == value) {
                return;
            }

            SaveSystem.set_bool(SAVE_KEY_NOTIFICATIONS, value);

            try {
                NotificationsManager.Instance.NotificationsEnabled = value;
            } catch (Exception up) {
            }

            if (on_notifications_toggled_event != null) {
                on_notifications_toggled_event(value);
            }
        }
    }

    public static bool VibrationOn {
        get { return SaveSystem.get_bool(SAVE_KEY_VIBRATION, true); }
        set { SaveSystem.set_bool(SAVE_KEY_VIBRATION, value); }
    }

    public static string WebAddressApp {
        get {
            if (Platforms.IsiOS) {
                return string.Empty;
            }
            if (Platforms.IsAmazon) {
                return string.Empty;
            }
            return APP_URL_GOOGLE;
        }
    }

    public static string WebAddressMarket {
        get {
            if (Platforms.IsiOS) {
                return string.Empty;
            }
            if (Platforms.IsAmazon) {
                return string.Empty;
            }
            return MARKET_URL_GOOGLE;
        }
    }

    public static double InstallTime {
        get { return SaveSystem.get_double(SAVE_KEY_INSTALL_TIME, 0.0); }
        private set { SaveSystem.set_double(SAVE_KEY_INSTALL_TIME, value); }
    }

    public static bool IsWorldPaused {
        get {
            validate_disable_input_requests();
            return s_pause_requests.Count > 0;
        }
    }

    public Transform RecyclingBin {
        get { return m_recycling_bin; }
    }

    public static List<IServerDataManager> ServerDataManagers {
        get { return s_server_data_managers; }
    }

    public static WebRedirectDestination LastWebRedirectDestination = WebRedirectDestination.Invalid;
    public static WebRedirectSource LastWebRedirectSource = WebRedirectSource.Invalid;

    //----------------------
    // PUBLIC STATIC
    //----------------------
    public static void collect_garbage() {
        if (BattleManager != null && BattleManager.IsInBattle) {
            return;
        }

        if (MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning) {
            return;
        }

        System.GC.Collect();
    }

    public static void pause_world(MonoBehaviour requester) {
        if (requester == null || s_pause_requests.Contains(requester)) {
            return;
        }

        s_pause_requests.Add(requester);

        if (s_pause_requests.Count == 1 && on_world_pause_event != null) {
            on_world_pause_event();
        }
    }

    public static void cancel_initial_login() {
        s_initial_login_cancelled = true;
    }

    public static void reload_server_data() {
        if (s_server_data_managers_loading.Count > 0) {
            return;
        }
        MonoBehaviourSingleton<Main>.Instance.shutdown_server_data_managers();
        RESTfulServerCallManager.cancel_queued_calls();
        MetaGamePlayer.login_or_create_gc();
    }

    public static void set_time(DateTime new_date) {
        s_login_date_device = DateTime.UtcNow;
        s_time_set = Time.unscaledTime;
        s_login_date = new_date;
        SaveSystem.set_date(SAVE_KEY_LOG_OUT, s_login_date);
        s_login_seconds = s_login_date.Subtract(DEFAULT_DATE).TotalSeconds;
        s_login_seconds_device = s_login_date_device.Subtract(DEFAULT_DATE).TotalSeconds;
        if (!SaveSystem.has_key(SAVE_KEY_INSTALL_TIME, SaveKeyType.Other)) {
            InstallTime = s_login_seconds;
        }
    }

    public static void unpause_world(MonoBehaviour requester) {
        if (requester == null || !s_pause_requests.Contains(requester)) {
            return;
        }

        s_pause_requests.Remove(requester);

        if (s_pause_requests.Count == 0 && on_world_unpause_event != null) {
            on_world_unpause_event();
        }
    }

    public static void validate_disable_input_requests() {
        if (s_pause_requests.Count == 0) {
            return;
        }

        s_pause_requests.RemoveAll(x => x == null);
        s_pause_requests.RemoveAll(x => x.gameObject.activeInHierarchy == false);

        if (s_pause_requests.Count == 0 && on_world_unpause_event != null) {
            on_world_unpause_event();
        }
    }

    public static void save() {
        if (!IsSavingEnabled) {
            return;
        }

        if (BattleManager != null && BattleManager.IsInBattle) {
            return;
        }

        SaveSystemDataAppVersion = AppInfo.Instance.Version;
        SaveSystemDataAppRevision = AppInfo.Instance.Revision;

        if (!SaveSystem.IsDataModified) {
            return;
        }

        if (Debug.isDebugBuild && s_time_debug_seconds > 0.0) {
            s_login_date = s_login_date.AddSeconds(s_time_debug_seconds);
            SaveSystem.set_date(SAVE_KEY_LOG_OUT, Date);
        } else if ((Date - DateTime.UtcNow).TotalHours < 1.0) {
            SaveSystem.set_date(SAVE_KEY_LOG_OUT, Date);
        }

        SaveSystem.set_double(SAVE_KEY_PLAY_TIME_SECONDS, PlayTimeSeconds);
        SaveSystem.set_double(SAVE_KEY_PLAY_TIME_SECONDS_THIS_LEVEL, PlayTimeSecondsLevel);
        SaveSystem.save_game_state("VelrerioSave");
        Main.collect_garbage();
    }

    //----------------------
    // PUBLIC
    //----------------------
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void debug_save_seed() {
        if (!IsSavingEnabled || IsQuitting) {
            return;
        }

        SaveSystemDataAppVersion = AppInfo.Instance.Version;
        SaveSystemDataAppRevision = AppInfo.Instance.Revision;

        if (!SaveSystem.IsDataModified) {
            return;
        }

        if (Debug.isDebugBuild && s_time_debug_seconds > 0.0) {
            s_login_date = s_login_date.AddSeconds(s_time_debug_seconds);
        }

        SaveSystem.set_date(SAVE_KEY_LOG_OUT, Date);
        SaveSystem.set_double(SAVE_KEY_PLAY_TIME_SECONDS, PlayTimeSeconds);
        SaveSystem.set_double(SAVE_KEY_PLAY_TIME_SECONDS_THIS_LEVEL, PlayTimeSecondsLevel);
        SaveSystem.save_game_state("VelrerioSeed");
        Main.collect_garbage();
    }

    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_change_session(int delta) {
        Session = Mathf.Max(0, Session + delta);
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("DEBUG")]
    public void debug_add_time(float seconds, bool quit_on_add) {
        if (quit_on_add) {
            s_time_debug_seconds = seconds;
            Application.Quit();
        } else {
            SessionTimeSeconds += seconds;
            s_login_date = s_login_date.AddSeconds(seconds);
            s_login_seconds = s_login_date.Subtract(DEFAULT_DATE).TotalSeconds;
            s_login_seconds_device = s_login_seconds;
        }
    }

    //----------------------
    // PRIVATE
    //----------------------
    private void setup_global_managers() {
        Camera = Camera.main;
        m_dolly.gameObject.SetActive(false);
        EnvironmentManager.setup();
        RESTfulServerCallManager.setup(false);
        AchievementManager = new AchievementManager();
        CardManager = new CardManager();
        DeckManager = new DeckManager();
        BattleManager = new BattleManager();
        MetaGamePlayer = new MetaGamePlayer();
        PendingItemsManager = new PendingItemsManager();
        PlayerProfileManager = new PlayerProfileManager();
        PlayerRankingManager = new PlayerRankingManager();
        s_server_data_managers.Add(MonoBehaviourSingleton<PlayerResourceManager>.Instance);
        s_server_data_managers.Add(PlayerRankingManager);
        s_server_data_managers.Add(CardManager);
        s_server_data_managers.Add(DeckManager);
        s_server_data_managers.Add(MonoBehaviourSingleton<ProductManager>.Instance);
        s_server_data_managers.Add(PendingItemsManager);
        s_server_data_managers.Add(MonoBehaviourSingleton<ChestManager>.Instance);
        s_server_data_managers.Add(MonoBehaviourSingleton<ClanManager>.Instance);
        s_server_data_managers.Add(AchievementManager);
        s_server_data_managers.Add(PlayerProfileManager);
        s_server_data_managers.Add(MonoBehaviourSingleton<TutorialManager>.Instance);
        s_server_data_managers.Add(MonoBehaviourSingleton<ArenaManager>.Instance);
        s_server_data_managers.Add(BattleManager);
        UIManager.load_language();
        Statistics.setup();
        MonoBehaviourSingleton<SoundManager>.Instance.setup();
        MonoBehaviourSingleton<VisualEffectsManager>.Instance.setup();
        MonoBehaviourSingleton<WorldObjectManager>.Instance.setup();
        MonoBehaviourSingleton<BoardManager>.Instance.setup();
        MonoBehaviourSingleton<VIPManager>.Instance.setup();

        // Current User Is Already Logged In
        ServerDataLoadProgress = Singleton<AccountsManager>.Instance.IsLoggedIn ? 1 : 0;
    }

    private void setup_network_required_plugins() {
        if (s_network_required_plugins_setup) {
            return;
        }

        if (!NetworkStateManager.isConnected) {
            NetworkStateManager.OnConnectedEvent += on_connected_listener;
            return;
        }

        DeviceUtilities.OnAdvertiserIDObtained -= on_advertiser_id_obtained_listener;

        try {
            DeviceUtilities.OnAdvertiserIDObtained += on_advertiser_id_obtained_listener;
            MonoBehaviourSingleton<AdManager>.Instance.setup();
            MonoBehaviourSingleton<SocialManager>.Instance.setup();
            GameSocialManager.setup();
        } catch (System.Exception up) {
            return;
        }

        NetworkStateManager.OnConnectedEvent -= on_connected_listener;
        s_network_required_plugins_setup = true;
    }

    private void setup_server_data_managers() {
        if (on_server_data_load_begin_event != null) {
            on_server_data_load_begin_event();
        }

        Debug.Log(string.Format("--- Server Data Loading --- Time: {0} ---", Time.realtimeSinceStartup.ToString("N4")));
        ServerDataLoadProgress = 1;

        for (int i = 0; i < s_server_data_managers.Count; i++) {
            s_server_data_managers[i].setup();
        }
        load_server_data();
    }

    private void shutdown_server_data_managers() {
        if (on_server_data_shutdown_event != null) {
            on_server_data_shutdown_event();
        }

        ServerDataLoadProgress = Singleton<AccountsManager>.Instance.IsLoggedIn ? 1 : 0;

        for (int i = 0; i < s_server_data_managers.Count; i++) {
            s_server_data_managers[i].shutdown();
        }
    }

    private void add_core_listeners() {
        MetaGamePlayer.on_player_login_event += on_player_login_listener;
        PlayerResourceManager.on_player_level_up_event += on_player_level_up_listener;
        RESTfulServerCallBase.on_restful_server_call_update_required_event += on_restful_server_call_update_required_listener;
        SessionManager.OnApplicationPauseEvent += on_application_pause_listener;
        SessionManager.OnApplicationQuitEvent += on_application_quit_listener;
        SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
    }

    private void add_save_listeners() {
        PopupBase.on_popup_show_event += on_popup_show_listener;
    }

    private void open_market_url() {
        MonoBehaviourSingleton<UIManager>.Instance.open_url(WebAddressMarket);
    }

    //----------------------
    // EVENT HANDLING
    //----------------------
    private void on_advertiser_id_obtained_listener(string id) {
        AdvertiserID = id;
    }

    private void on_application_resume_listener(bool is_new_session_on_return) {
        if (s_is_update_required && !Main.BattleManager.IsInBattle) {
            show_update_required_dialog();
            return;
        }

        if ((Time.realtimeSinceStartup - s_time_session_set) > 1800.0) {
            Session++;
            SessionTimeSeconds = 0.0;
            RESTfulServerCall.start_session(null);
        }

        if (!Main.BattleManager.IsInBattle) {
            MonoBehaviourSingleton<ChestManager>.Instance.refresh_chests();
        }

        unpause_world(this);
    }

    private void on_application_pause_listener(bool is_new_session_on_return) {
        Main.save();
        NetworkStateManager.stop();
        pause_world(this);
    }

    private void on_application_quit_listener() {
        IsQuitting = true;
        StopAllCoroutines();
        NetworkStateManager.stop();
    }

    private void on_application_quit_listener_final() {
        save();
    }

    private void on_application_pause_listener_final(bool is_new_session_on_return) {
        save();
    }

    private void on_load_game_state_finished_listener(bool success) {
        IsSavingEnabled = success;
        s_game_state_load_finished = true;
    }

    private void on_player_level_up_listener(PlayerUpgradingData data) {
    }

    private void on_player_login_listener(bool success) {
        if (!success) {
            return;
        }

        setup_server_data_managers();
    }

    private void on_player_logout_listener(string service_type, bool successful) {
        if (service_type != "GCSocialAccount") {
            return;
        }

        shutdown_server_data_managers();
    }

    private void on_popup_show_listener(PopupBase popup) {
        if (popup is PopupQuitGame) {
            save();
        }
    }

    private void on_screen_show_listener(ScreenBase screen) {
        m_dolly.gameObject.SetActive(screen.EnableWorldCamera);
        if (s_is_update_required && !Main.BattleManager.IsInBattle) {
            show_update_required_dialog();
        }
    }

    //----------------------
    // COROUTINES
    //----------------------
    private IEnumerator finalize_start_coroutine() {
        // Let's give other things a frame to setup
        yield return null;

        MonoBehaviourSingleton<UIManager>.Instance.setup();
        MonoBehaviourSingleton<NoticeManager>.Instance.setup();

        Debug.Log(string.Format("--- UI Initialized --- Time: {0} ---", Time.realtimeSinceStartup.ToString("N4")));

        Debug.Log("--- Game Initialized ---", this);

        yield return null;

        MonoBehaviourSingleton<UIManager>.Instance.show();

        yield return LOAD_DELAY;

        MonoBehaviourSingleton<GameMetrics>.Instance.setup();

        SessionManager.OnApplicationPauseEvent += on_application_pause_listener_final;
        SessionManager.OnApplicationQuitEvent += on_application_quit_listener_final;

        IAPManager.Instance.initialize(false);
        setup_network_required_plugins();

        Debug.Log(string.Format("--- Network Plugins Ready --- Time: {0} ---", Time.realtimeSinceStartup.ToString("N4")));

        IsSavingEnabled = SaveSystem.IsDataLoaded || SaveStateExporter.Errors.Count == 0;

        if (!IsSavingEnabled) {
            // Load Game State
            SaveSystem.on_load_game_state_finished_event += on_load_game_state_finished_listener;
            SaveSystem.load_game_state();
            yield return new WaitUntil(() => s_game_state_load_finished);
            SaveSystem.on_load_game_state_finished_event -= on_load_game_state_finished_listener;
            UIManager.load_language();
        }

        StartCoroutine(save_coroutine());

        IsGameInitialized = true;
        unpause_world(this);

        yield return new WaitUntil(() => DeviceUtilities.IsAdvertiserIDObtained);

        MetaGamePlayer.setup();

        yield return new WaitWhile(() => MetaGamePlayer.IsBusy);

        Debug.Log(string.Format("--- Ready To Login --- Time: {0} ---", Time.realtimeSinceStartup.ToString("N4")));

        yield return new WaitUntil(() => NetworkStateManager.isConnected);

        if (!s_initial_login_cancelled) {
            MetaGamePlayer.login_or_create_gc();
        }
    }

    private void load_server_data() {
        for (int i = 0; i < s_server_data_managers.Count; i++) {
            IServerDataManager manager = s_server_data_managers[i];
            if (manager.IsSetup || !manager.IsReadyToLoad || s_server_data_managers_loading.Contains(manager)) {
                continue;
            }
            s_server_data_managers_loading.Add(manager);
            manager.on_loaded_event += on_server_data_loaded_listener;
            manager.load();
        }
    }

    private void show_update_required_dialog() {
        pause_world(this);
        string title = Localization.Get("TITLE_UPDATE_REQUIRED");
        string yes = Localization.Get("LABEL_UPDATE");
        string message = Localization.Get("DESCRIPTION_UPDATE");
        message = string.Format("{0}\n\n{1}", message, StringDefinitions.build_version_number());
        DeviceUtilities.show_native_dialog(title, message, yes, string.Empty, this.open_market_url, null);
    }

    private IEnumerator save_coroutine() {
        while (true) {
            yield return new WaitForSeconds(SAVE_INTERVAL);
            save();
        }
    }

    private void on_connected_listener(bool connected) {
        if (connected) {
            setup_network_required_plugins();
        }
    }

    private void on_restful_server_call_update_required_listener() {
        s_is_update_required = true;
        if (!Main.BattleManager.IsInBattle) {
            show_update_required_dialog();
        }
    }

    private void on_server_data_loaded_listener(IServerDataManager manager, bool success) {
        manager.on_loaded_event -= on_server_data_loaded_listener;

        if (s_server_data_managers_loading.Count == 0) {
            return;
        }

        if (!success) {
            Debug.Log(string.Format("--- Server Data Load Failed --- Time: {0} ---", Time.realtimeSinceStartup.ToString("N4")));
            s_server_data_managers_loading.Clear();
            if (on_server_data_loaded_event != null) {
                on_server_data_loaded_event(false);
            }
            return;
        }

        ServerDataLoadProgress++;
        s_server_data_managers_loading.Remove(manager);
        load_server_data();

        if (ServerDataLoadProgress >= ServerDataLoadTotal && on_server_data_loaded_event != null) {
            on_server_data_loaded_event(true);
        }
    }

    //----------------------
    // UNITY
    //----------------------
    void Update() {
        float unscaled_time = Time.unscaledTime;
        CurrentTime = s_login_seconds + unscaled_time - s_time_set;
        CurrentTimeDevice = s_login_seconds_device + unscaled_time - s_time_set;
        Date = s_login_date.AddSeconds(unscaled_time - s_time_set);
        DateDevice = s_login_date_device.AddSeconds(unscaled_time - s_time_set);

        float delta = Time.unscaledDeltaTime;
        SessionTimeSeconds += delta;
        PlayTimeSeconds += delta;
        PlayTimeSecondsLevel += delta;

        TimeSinceInstall = CurrentTime - InstallTime;

        if (Midnight - CurrentTime < 0.0) {
            DateTime date = new DateTime(Date.Year, Date.Month, Date.Day, 4, 0, 0, DateTimeKind.Utc);
            if (date < Date) {
                date = date.AddDays(1.0);
            }
            Midnight = CurrentTime + (date - Date).TotalSeconds;
        }

        SecondsUntilMidnight = Midnight - CurrentTime;
    }

    void Awake() {
        Main.Instance = this;
        Main.pause_world(this);
    }

    void Start() {
        if (Debug.isDebugBuild) {
            Debug.Log(string.Format("--- Running Unit Tests --- Time: {0} ---", Time.realtimeSinceStartup.ToString("N4")));
            IsRunningUnitTests = true;
            LogLevel previous_log_level = DebugManager.LogLevel;
            UnitTest.UnitTestManager.execute_unit_tests(null);
            DebugManager.LogLevel = previous_log_level;
            IsRunningUnitTests = false;
        }

        Debug.Log(string.Format("--- Spinning Up Main --- Time: {0} ---", Time.realtimeSinceStartup.ToString("N4")));

        if (!Application.isEditor) {
            Application.targetFrameRate = 60;
        }

        #if UNITY_ANDROID
            Input.multiTouchEnabled = false;
        #else
            Input.multiTouchEnabled = true;
        #endif

        Main.PlayTimeSeconds = SaveSystem.get_double(SAVE_KEY_PLAY_TIME_SECONDS, SaveSystem.get_float(SAVE_KEY_PLAY_TIME_SECONDS, 0.0f));
        Main.PlayTimeSecondsLevel = SaveSystem.get_double(SAVE_KEY_PLAY_TIME_SECONDS_THIS_LEVEL, 0.0);
        
        Main.set_time(DateTime.UtcNow);

        Update();

        SessionTimeSeconds = 0.0;
        Session++;

        add_core_listeners();
        setup_global_managers();
        add_save_listeners();

        StartCoroutine(finalize_start_coroutine());
    }
}
