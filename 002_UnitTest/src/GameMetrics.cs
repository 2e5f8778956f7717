/*
 * Turns game, battle, UI, economy and save-system events into analytics events and hands them to
 * Metrics, with a few milestones also sent through track_ppe_event. setup attaches one listener
 * per game event, starts the heartbeat coroutine and seeds global event data. Each listener builds
 * a string-to-string dictionary from the shared DATA_KEY constants and passes a MetricEventData to
 * the static track_event. track_event holds events in a static queue until the advertiser ID
 * arrives and Metrics is initialized, then stamps summary fields on each event before sending it.
 * Instance fields carry timing state between paired callbacks, such as show and dismiss times per
 * UI key, attempt and mulligan start times, and the tutorial forced-move step counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using UnityEngine;

/*==============================================================================
    CLASS IMPLEMENTATION
==============================================================================*/

/// <summary>
/// Helper class responsible for tracking game events through <c>Metrics</c>.
/// </summary>
public class GameMetrics : MonoBehaviourSingleton<GameMetrics>
{
    /*==========================================================================
        CONSTANTS
    ==========================================================================*/

    private const float HEARTBEAT_RATE = 600f;
    /// <summary>
    /// The heartbeat coroutine wakes every HEARTBEAT_POLL_RATE seconds and subtracts that amount
    /// from a persisted countdown that starts at HEARTBEAT_RATE. With 600 and 30, a Heartbeat event
    /// goes out on every 20th poll. Because the countdown is saved, play time before a restart
    /// still counts toward the next beat.
    /// </summary>
    private const float HEARTBEAT_POLL_RATE = 30f;

	/// <summary>
	/// Keys under which values are kept in SaveSystem, so the byte counter and the heartbeat
	/// countdown survive restarts of the app.
	/// </summary>
	private const string SAVE_KEY_DATA_SENT                 = "GameMetrics::DataSent";
    private const string SAVE_KEY_HEARTBEAT_SECONDS_REMAINING = "GameMetrics::HeartbeatSecondsRemaining";
	private const string SAVE_KEY_AMOUNT_PENDING_IAP        = "GameMetrics::AmountPendingIAP";

    /// <summary>
    /// Minimum PingInfo.Latency that on_socket_ping_listener reports as a Lag event. Pings below it
    /// are dropped, and a ping of exactly 0.5 is reported because the test is strictly less-than.
    /// </summary>
    private const double SOCKET_LATENCY_THRESHOLD = 0.5;
    /// <summary>
    /// Category strings passed to MetricEventData as primary, secondary or tertiary type. The digit
    /// in each name marks the slot it is mostly used in, but some cross over; the heartbeat, for
    /// example, puts SUBTYPE_1_PROGRESSION in the secondary slot.
    /// </summary>
    private const string SUBTYPE_1_CARD          = "Card";
    private const string SUBTYPE_1_CHEST          = "Chest";
    private const string SUBTYPE_1_FACEBOOK          = "Facebook";
    private const string SUBTYPE_1_FEEDBACK       = "Feedback";
    private const string SUBTYPE_1_FREE_OFFERS    = "FreeOffers";
    private const string SUBTYPE_1_FTUE           = "FTUE";
    private const string SUBTYPE_1_GAMEPLAY       = "Gameplay";
    private const string SUBTYPE_1_MONETIZATION   = "Monetization";
    private const string SUBTYPE_1_NOTIFICATION   = "Notifications";
    private const string SUBTYPE_1_PROGRESSION    = "Progression";
    private const string SUBTYPE_1_PERFORMANCE    = "Performance";
    private const string SUBTYPE_1_UI             = "UI";
    private const string SUBTYPE_2_BATTLE         = "Battle";
    private const string SUBTYPE_2_BATTLE_BUTTON  = "BattleButton";
    private const string SUBTYPE_2_DIALOGS        = "Dialogs";
	private const string SUBTYPE_2_GAME_CENTER    = "GameCenter";
	private const string SUBTYPE_2_GOOGLE_PLAY_GAMES = "GooglePlayGames";
	private const string SUBTYPE_2_META           = "Meta";
	private const string SUBTYPE_2_PROGRESSION    = "Progression";
    private const string SUBTYPE_2_RATE_US        = "RateUs";
    private const string SUBTYPE_2_TOASTS         = "Toasts";
    private const string SUBTYPE_3_ACHIEVEMENTS   = "Achievements";
    private const string SUBTYPE_3_CONFIRMATION   = "Confirmation";
    private const string SUBTYPE_3_CURRENCY_PREMIUM_REWARDS = "GemRewards";
    private const string SUBTYPE_3_FEATURE_INFO   = "FeatureInfo";
    private const string SUBTYPE_3_GAMEPLAY       = "Gameplay";
    private const string SUBTYPE_3_OFFER_WALL     = "OfferWall";
    private const string SUBTYPE_3_PROMO          = "Promo";
    private const string SUBTYPE_3_SHOP           = "Shop";
    
    /// <summary>
    /// Keys of the per-event data dictionaries. Each listener sets only the keys that apply to its
    /// event, and one key can hold different kinds of values across events; DATA_KEY_TYPE carries a
    /// card kind, an emote ID, a popup variant or an achievement group name depending on the
    /// caller.
    /// </summary>
    private const string DATA_KEY_ACTIVE_CARDS    = "ActiveCards";
    private const string DATA_KEY_AMOUNT          = "Amount";
    private const string DATA_KEY_AVG_LATENCY     = "AvgLatency";
    private const string DATA_KEY_CARD_LEVEL      = "CardLevel";
    private const string DATA_KEY_CARD_NAME       = "CardName";
    private const string DATA_KEY_CARD_RARITY     = "CardRarity";
    private const string DATA_KEY_CARD_SWAPPED_IN = "CardSwappedIn";
    private const string DATA_KEY_CARD_SWAPPED_OUT = "CardSwappedOut";
    private const string DATA_KEY_CHEST_ARENA     = "ChestArena";
    private const string DATA_KEY_CHEST_TYPE      = "ChestType";
    private const string DATA_KEY_CHEST_SLOTS_FULL = "ChestSlotsFull";
    private const string DATA_KEY_CONTENTS        = "Contents";
    private const string DATA_KEY_CURRENT_COPIES  = "CurrentCopies";
    private const string DATA_KEY_CURRENT_LEVEL   = "CurrentLevel";
    private const string DATA_KEY_CURRENT_TIME    = "CurrentTime";
    private const string DATA_KEY_DATE            = "Date";
    private const string DATA_KEY_DAY_NUMBER      = "DayNumber";
    private const string DATA_KEY_DECK_AVERAGE_MANA_COST = "DeckAverageManaCost";
    private const string DATA_KEY_DECK_NUMBER     = "DeckNumber";
    private const string DATA_KEY_DECLINED        = "Declined";
    private const string DATA_KEY_ENABLED         = "Enabled";
    private const string DATA_KEY_ENEMY_TOWER_HEALTH = "EnemyTowerHealth";
    private const string DATA_KEY_ERRORS          = "Errors";
    private const string DATA_KEY_EXPIRED         = "Expired";
    private const string DATA_KEY_FIRST_MULLIGAN  = "FirstMulligan";
    private const string DATA_KEY_FIRST_TIME_EARNED = "FirstTimeEarned";
    private const string DATA_KEY_FLYOFF_TEXT     = "FlyoffText";
    private const string DATA_KEY_FTUE            = "FTUE";
    private const string DATA_KEY_FTUE_GAME_NUMBER= "FTUEGameNumber";
    private const string DATA_KEY_FTUE_GAMES_COMPLETED = "FTUEGamesCompleted";
    private const string DATA_KEY_HIGHEST_IAP_USD = "HighestIAPUSD";
    private const string DATA_KEY_IN_CURRENT_DECK = "InCurrentDeck";
    private const string DATA_KEY_INSTALL_TIME    = "InstallTime";
    private const string DATA_KEY_IS_ACCOUNT_CREATED = "IsAccountCreated";
    private const string DATA_KEY_IS_SAVE_FILE_LOADED = "IsSaveFileLoaded";
    private const string DATA_KEY_LANGUAGE        = "Language";
    private const string DATA_KEY_LATENCY         = "Latency";
    private const string DATA_KEY_LETHAL_DAMAGE_DEALT = "LethalDamageDealt";
    private const string DATA_KEY_LEVEL           = "Level";
    private const string DATA_KEY_LOAD_TIME       = "LoadTime";
    private const string DATA_KEY_MANA_REMAINING  = "ManaRemaining";
    private const string DATA_KEY_MAX_LATENCY     = "MaxLatency";
    private const string DATA_KEY_METHOD          = "Method";
    private const string DATA_KEY_NAME            = "Name";
    private const string DATA_KEY_NEW_VERSION     = "NewVersion";
    private const string DATA_KEY_NUMBER_MULLIGANED = "NumberMulliganed";
    private const string DATA_KEY_OLD_VERSION     = "OldVersion";
    private const string DATA_KEY_PACKAGE         = "Package";
    private const string DATA_KEY_PLACEMENT       = "Placement";
    private const string DATA_KEY_PLAYER_TOWER_HEALTH = "PlayerTowerHealth";
    private const string DATA_KEY_PREMIUM_EARNED  = "PremiumEarned";
    private const string DATA_KEY_PRICE_STATUS    = "PriceStatus";
    private const string DATA_KEY_PRIORITY        = "Priority";
    private const string DATA_KEY_REMAINING       = "Remaining";
    private const string DATA_KEY_REWARD_TYPE     = "RewardType";
    private const string DATA_KEY_SALE            = "GemSaleActive";
    private const string DATA_KEY_SECOND_MULLIGAN = "SecondMulligan";
    private const string DATA_KEY_SOFT_EARNED     = "SoftEarned";
    private const string DATA_KEY_SOURCE          = "Source";
    private const string DATA_KEY_TARGET_ID       = "TargetID";
    private const string DATA_KEY_TARGET_TILE     = "TargetTile";
    private const string DATA_KEY_TIME            = "Time";
    private const string DATA_KEY_TIME_LEFT       = "TimeLeft";
    private const string DATA_KEY_TIME_SINCE_INSTALL = "TimeSinceInstall";
    private const string DATA_KEY_TIME_SINCE_LAST = "TimeSinceLast";
    private const string DATA_KEY_TIMED_OUT       = "TimedOut";
    private const string DATA_KEY_TOTAL_DAMAGE_DEALT = "TotalDamageDealt";
    private const string DATA_KEY_TOTAL_GAME_TIME = "TotalGameTime";
    private const string DATA_KEY_TOWER_DAMAGE_DEALT = "TowerDamageDealt";
    private const string DATA_KEY_TURN_NUMBER     = "TurnNumber";
    private const string DATA_KEY_TYPE            = "Type";
    private const string DATA_KEY_UNIT_DAMAGE_DEALT = "UnitDamageDealt";
    private const string DATA_KEY_WENT_FIRST      = "WentFirst";

    /// <summary>
    /// Keys for summary and global fields. Some are stamped on every event by track_event, some are
    /// set once through Metrics.add_global_event_data and updated by listeners, and the rest are
    /// filled by build_progression_data.
    /// </summary>
    private const string DATA_KEY_CURRENT_ARENA   = "CurrentArena";
    private const string DATA_KEY_CURRENT_PLAYER_LEVEL = "CurrentPlayerLevel";
    private const string DATA_KEY_CURRENT_SESSION_LENGTH = "CurrentSessionLength";
    private const string DATA_KEY_CURRENT_STREAK_SCORE = "CurrentStreakScore";
    private const string DATA_KEY_CURRENT_TRUE_SKILL = "CurrentTrueSkill";
    private const string DATA_KEY_DEPLOYED_ENVIRONMENT = "DeployedEnvironment";
    private const string DATA_KEY_NETWORK_TYPE    = "NetworkType";
    private const string DATA_KEY_LEVEL_BATTLES_PLAYED = "LevelBattlesPlayed";
    private const string DATA_KEY_LEVEL_BATTLES_WON = "LevelBattlesWon";
    private const string DATA_KEY_LEVEL_CARDS_LEVELED = "LevelCardsLeveled";
    private const string DATA_KEY_LEVEL_CARDS_UNLOCKED = "LevelCardsUnlocked";
    private const string DATA_KEY_LEVEL_CURRENCY_PREMIUM_GAINED = "LevelPremiumCurrencyGained";
    private const string DATA_KEY_LEVEL_CURRENCY_PREMIUM_SPENT = "LevelPremiumCurrencySpent";
    private const string DATA_KEY_LEVEL_CURRENCY_SOFT_GAINED = "LevelPrimaryCurrencyGained";
    private const string DATA_KEY_LEVEL_CURRENCY_SOFT_SPENT = "LevelPrimaryCurrencySpent";
    private const string DATA_KEY_LEVEL_TIME_IN_APP = "LevelTimeInApp";
    private const string DATA_KEY_LEVEL_TROPHIES_GAINED = "LevelTrophiesGained";
    private const string DATA_KEY_LEVEL_XP_EARNED = "LevelXPEarned";
    private const string DATA_KEY_LIFETIME_BATTLES_PLAYED = "LifetimeBattlesPlayed";
    private const string DATA_KEY_LIFETIME_BATTLES_WON = "LifetimeBattlesWon";
    private const string DATA_KEY_LIFETIME_CARDS_LEVELED = "LifetimeCardsLeveled";
    private const string DATA_KEY_LIFETIME_CARDS_UNLOCKED = "LifetimeCardsUnlocked";
    private const string DATA_KEY_LIFETIME_IN_APP = "LifetimeTimeInApp";
    private const string DATA_KEY_LIFETIME_OFFERWALLS_COMPLETED = "LifetimeOfferwallsCompleted";
    private const string DATA_KEY_LIFETIME_OFFERWALL_PRIMARY_CURRENCY_GAINED = "LifetimeOfferwallPrimaryCurrencyGained";
    private const string DATA_KEY_LIFETIME_PREMIUM_CURRENCY_GAINED = "LifetimePremiumCurrencyGained";
    private const string DATA_KEY_LIFETIME_PREMIUM_CURRENCY_SPENT = "LifetimePremiumCurrencySpent";
    private const string DATA_KEY_LIFETIME_PURCHASES_COMPLETED = "LifetimePurchasesCompleted";
    private const string DATA_KEY_LIFETIME_CURRENCY_SOFT_GAINED = "LifetimePrimaryCurrencyGained";
    private const string DATA_KEY_LIFETIME_CURRENCY_SOFT_SPENT = "LifetimePrimaryCurrencySpent";
    private const string DATA_KEY_LIFETIME_SESSION_NUMBER = "LifetimeSessionNumber";
    private const string DATA_KEY_LIFETIME_VIDEOS_COMPLETED = "LifetimeVideosCompleted";
    private const string DATA_KEY_OFFERWALL_PREMIUM_CURRENCY_GAINED_THIS_LEVEL = "OfferwallPrimaryCurrencyGainedThisLevel";
    private const string DATA_KEY_STARTING_EPIC   = "StartingEpic";
    private const string DATA_KEY_VIDEOS_COMPLETED_THIS_LEVEL = "VideosCompletedThisLevel";

    /// <summary>
    /// Rarity names written into the CardRarity field. The indexer throws KeyNotFoundException for
    /// a rarity missing from this table, so any new CardRarity value needs an entry here before it
    /// can be reported.
    /// </summary>
    private static readonly Dictionary<CardRarity, string> DATA_VALUE_CARD_RARITY = new Dictionary<CardRarity, string>
    {
        {CardRarity.Invalid,        "CardRarityInvalid"},
        {CardRarity.Common,         "Common"},
        {CardRarity.Rare,           "Rare"},
        {CardRarity.Epic,           "Epic"},
        {CardRarity.Legendary,      "Legendary"}
    };
    
    /// <summary>
    /// Chest type names with a {0} prefix slot filled by string.Format. Callers pass an empty
    /// string for the plain name or SUBTYPE_3_SHOP for shop chests, so Gold is reported as Gold or
    /// ShopGold.
    /// </summary>
    private static readonly Dictionary<ChestType, string> DATA_VALUE_CHEST_TYPE = new Dictionary<ChestType, string>
    {
        {ChestType.Invalid, "{0}CardRarityInvalid"},
        {ChestType.Free,    "{0}Free"},
        {ChestType.Quest,   "{0}Quest"},
        {ChestType.Silver,  "{0}Silver"},
        {ChestType.SilverPlus,      "{0}SilverPlus"},
        {ChestType.Gold,    "{0}Gold"},
        {ChestType.GoldPlus, "{0}GoldPlus"},
        {ChestType.Giant,   "{0}Giant"},
        {ChestType.GiantPlus,   "{0}GiantPlus"},
        {ChestType.Mythic,  "{0}Mythic"},
        {ChestType.MythicPlus,  "{0}MythicPlus"},
        {ChestType.Diamond, "{0}Diamond"},
        {ChestType.DiamondPlus, "{0}DiamondPlus"},
        {ChestType.Tutorial01, "{0}Tutorial01"},
        {ChestType.Tutorial02, "{0}Tutorial02"},
        {ChestType.Tutorial03, "{0}Tutorial03"},
        {ChestType.Tutorial04, "{0}Tutorial04"},
        {ChestType.Tutorial05, "{0}Tutorial05"},
        {ChestType.Tutorial06, "{0}Tutorial06"}
    };
    
    /// <summary>
    /// Maps the network type to the value stored in the NetworkType global field. setup_global_data
    /// and on_network_type_change_listener both index it directly, so every network type that can
    /// be reported must have an entry or the lookup throws.
    /// </summary>
    private static readonly Dictionary<DeviceUtilities.NetworkType, string> DATA_VALUE_NETWORK_TYPE = new Dictionary<DeviceUtilities.NetworkType, string>
    {
        {DeviceUtilities.NetworkType.Invalid,   "NetworkTypeInvalid"},
        {DeviceUtilities.NetworkType.Mobile,    "Mobile"},
        {DeviceUtilities.NetworkType.WiFi,      "WIFI"},
    };
    
    /// <summary>
    /// Field names for resource totals. track_event uses the soft, premium, trophy and XP entries
    /// to stamp current amounts on each sent event under these names.
    /// </summary>
    private static readonly Dictionary<PlayerResourceType, string> DATA_KEY_PLAYER_RESOURCE_TOTAL = new Dictionary<PlayerResourceType, string>
    {
        {PlayerResourceType.Invalid,        "PlayerResourceTotalInvalid"},
        {PlayerResourceType.CurrencyPremium,"CurrentPremiumTotal"},
        {PlayerResourceType.CurrencySoft,   "CurrentPrimaryTotal"},
        {PlayerResourceType.Trophy,         "CurrentTrophyTotal"},
        {PlayerResourceType.VIP,            "VIPTotal"},
        {PlayerResourceType.VIPTime,        "VIPTimeTotal"},
        {PlayerResourceType.XP,             "CurrentXPTotal"}
    };

    /// <summary>
    /// Single-letter codes for the active player in tutorial step IDs. Invalid maps to an empty
    /// string, so step IDs built before the first round or with no active player have nothing
    /// between the turn number and _step.
    /// </summary>
    private static readonly Dictionary<BattlePlayerType, string> ACTIVE_PLAYER_CODE = new Dictionary<BattlePlayerType, string>
    {
        {BattlePlayerType.Invalid,  string.Empty},
        {BattlePlayerType.Enemy,    "E"},
        {BattlePlayerType.Local,    "L"},
    };

    /// <summary>
    /// Source names written when a popup or screen reports its ShowSource. The show and dismiss
    /// listeners index this directly for any source other than Invalid, so a source missing here
    /// makes them throw.
    /// </summary>
    private static readonly Dictionary<UIShowSource, string> UI_SHOW_SOURCE = new Dictionary<UIShowSource, string>
    {
        {UIShowSource.GameNotification,                 "GameNotificaion"},
        {UIShowSource.HUDTopButtonCurrencyPremium,      "HUDGemsButton"},
        {UIShowSource.HUDTopButtonCurrencySoft,         "HUDCurrencySoftButton"},
        {UIShowSource.InternalInterstitial,             "InternalInterstitial"},
        {UIShowSource.PopupCurrencyPremiumSaleButton,   "PopupGemSaleButtonGetGems"},
        {UIShowSource.PopupFacebookInviteButtonCollect, "PopupFacebookInviteButtonCollect"},
        {UIShowSource.PopupProductCouponButton,         "PopupProductCouponButton"},
        {UIShowSource.PopupNotEnoughCurrencyButtonExchange, "NotEnoughCurrencyButtonExchange"},
        {UIShowSource.PopupNotEnoughCurrencyButtonPremium, "NotEnoughCurrencyButtonPremium"},
        {UIShowSource.PopupRewardButtonClaim,           "RewardClaimButton"},
        {UIShowSource.PopupVideoIncentButtonClaim,      "VideoIncentButtonClaim"},
        {UIShowSource.ScreenQuestsButtonCollect,        "ScreenQuestsButtonCollect"},
        {UIShowSource.ScreenQuestsButtonCompleteNow,    "QuestCompleteNowButton"},
        {UIShowSource.ScreenQuestsButtonRefresh,        "QuestRefreshButton"},
        {UIShowSource.ScreenRewardCratesButtonBronze,   "BronzeCrate"},
        {UIShowSource.ScreenRewardCratesButtonSilver,   "SilverCrate"},
        {UIShowSource.ScreenRewardCratesButtonGold,     "GoldCrate"},
        {UIShowSource.ToastProductCoupon,               "CouponToast"},
        {UIShowSource.ToastShopOffer,                   "ShopOfferToast"},
        {UIShowSource.ToastShopPackStatus,              "ShopPackStatusToast"},
        {UIShowSource.ToastStarterPack,                 "StarterPackToast"}
    };

    /// <summary>
    /// Maps booleans to the True and False strings used for flag fields in event data.
    /// </summary>
    private static readonly Dictionary<bool, string> BOOL_NAME = new Dictionary<bool, string>
    {
        {true,  "True"},
        {false, "False"}
    };
    
    /*==========================================================================
        STATICS
    ==========================================================================*/

    public static double NumBytesSent
    {
		// Running total of approximate serialized event sizes, read from and written to SaveSystem
		// on every access and defaulting to 0. track_event adds to it only in debug builds.
		get
		{
			return SaveSystem.get_double(GameMetrics.SAVE_KEY_DATA_SENT, 0);
		}
        set
		{
			SaveSystem.set_double(GameMetrics.SAVE_KEY_DATA_SENT, value);
		}
    }

    /// <summary>
    /// Events received by track_event before Metrics is initialized. They are held in arrival
    /// order, without summary fields, and replayed by send_queued_events once the advertiser ID
    /// arrives.
    /// </summary>
    private static Queue<MetricEventData> s_event_queue = new Queue<MetricEventData>();

    /// <summary>
    /// Set once the advertiser ID listener has initialized Metrics. track_event and
    /// send_queued_events both check it to decide between queueing and sending.
    /// </summary>
    private static bool s_metrics_initialized = false;

    /*==========================================================================
        RUNTIME MEMBERS
    ==========================================================================*/

    private float HeartbeatSecondsRemaining
    {
        // Seconds left until the next heartbeat, persisted through SaveSystem and defaulting to
        // HEARTBEAT_RATE when nothing has been saved, so a fresh install waits a full interval
        // before its first beat.
        get
        {
            return SaveSystem.get_float(GameMetrics.SAVE_KEY_HEARTBEAT_SECONDS_REMAINING, GameMetrics.HEARTBEAT_RATE);
        }
        set
        {
            SaveSystem.set_float(GameMetrics.SAVE_KEY_HEARTBEAT_SECONDS_REMAINING, value);
        }
    }

    /// <summary>
    /// Game notifications collected within one frame. notifications_coroutine drains this list into
    /// a single event and clears it.
    /// </summary>
    private List<GameNotificationBase> m_notifications = new List<GameNotificationBase>(10);
    /// <summary>
    /// Time.time at which a UI element was first shown, keyed by class name or interstitial
    /// identifier. A key already present suppresses repeat show events, and the dismiss listeners
    /// read and remove the entry to compute how long the element was visible.
    /// </summary>
    private Dictionary<string, float> m_ui_show_time = new Dictionary<string, float>();

    /// <summary>
    /// Start times shared between callbacks. Battle begin and last forced move times use
    /// Time.realtimeSinceStartup, while the attempt, mulligan and server data load times use
    /// Main.CurrentTime, so each must be subtracted from the same clock it was taken from.
    /// </summary>
    private double m_battle_attempt_begin_time;
    private double m_battle_begin_time;
    private double m_last_forced_move_time;
    private string m_last_tutorial_step_id;
    private double m_mulligan_begin_time;
    private Coroutine m_notifications_coroutine;
    private double m_server_data_load_begin_time;
    /// <summary>
    /// Forced moves counted in the current turn of a tutorial battle. It is reset at battle init
    /// and at every turn begin, and incremented before each step ID is built, so the first step of
    /// a turn is step 1.
    /// </summary>
    private int m_tutorial_battle_step;

    /*==========================================================================
        NATIVE MONOBEHAVIOUR
    ==========================================================================*/  

    //---------------------------------------------------
    public void setup()
    {
        // The environment name is lowercased and set as global data before anything else, so it is
        // present even when setup returns early below.
        Metrics.add_global_event_data(DATA_KEY_DEPLOYED_ENVIRONMENT, EnvironmentManager.EnvironmentName.ToLower());

        // The advertiser ID handler is attached first because Metrics is only initialized from
        // that listener. If attaching it throws, setup returns here: no other listener is
        // attached, the heartbeat does not start and global data is not seeded.
        try 
        {
            DeviceUtilities.OnAdvertiserIDObtained += on_advertiser_id_obtained_listener;
        }
        catch (Exception) 
        {
            return;
        }

        // Each line below attaches one listener of this class to a static event on its source
        // type; every game event that should produce a metric has to be wired in this block.
        AchievementGroup.on_achievement_tier_claimed_event += on_achievement_tier_claimed_listener;
        AchievementGroup.on_achievement_tier_complete_event += on_achievement_tier_complete_listener;

        AdSystem.OnIncentivizedDismissedEvent += on_incentivized_dismissed_listener;
        AdSystem.OnRewardGrantedEvent += on_incentivized_award_points_listener;

        Battle.on_battle_card_play_event += on_battle_card_play_listener;
        Battle.on_battle_card_play_error_event += on_battle_card_play_error_listener;
        Battle.on_battle_init_complete_event += on_battle_init_complete_listener;
        Battle.on_battle_emote_event += on_battle_emote_listener;
        Battle.on_battle_mulligan_phase_begin_event += on_battle_mulligan_phase_begin_listener;
        Battle.on_battle_mulligan_phase_complete_event += on_battle_mulligan_phase_complete_listener;
        Battle.on_battle_mulligan_phase_time_out_event += on_battle_mulligan_phase_time_out_listener;
        Battle.on_battle_quit_event += on_battle_quit_listener;
        Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
        Battle.on_battle_turn_end_event += on_battle_turn_end_listener;
        Battle.on_battle_unit_attack_event += on_battle_unit_attack_listener;
        Battle.on_battle_unit_attack_error_event += on_battle_unit_attack_error_listener;
        Battle.on_battle_unit_move_event += on_battle_unit_move_listener;
        Battle.on_battle_unit_move_error_event += on_battle_unit_move_error_listener;

        BattleManager.on_battle_reconnect_event += on_battle_reconnect_listener;
        BattleManager.on_match_making_begin_event += on_match_making_begin_listener;
        BattleManager.on_match_making_end_event += on_match_making_end_listener;
        BattleManager.on_tutorial_server_connect_event += on_tutorial_server_connect_listener;

        BattlePlayer.on_battle_player_mana_coin_used_event += on_battle_player_mana_coin_used_listener;

        BattleTutorial.on_battle_tutorial_force_move_complete_event += on_battle_tutorial_force_move_complete_listener;

        CardInventory.on_card_upgrading_event += on_card_upgrading_listener;

        CardManager.on_chest_card_inventory_update_event += on_chest_card_inventory_update_listener;

        ChestBase.on_chest_open_event += on_chest_open_listener;

        ChestRanked.on_chest_ranked_timer_started_event += on_chest_ranked_timer_started_listener;

        ChestManager.on_pending_ranked_chest_added_event += on_pending_ranked_chest_added_listener;

        EnvironmentManager.on_version_override_set_event += on_version_override_set_listener;

        GameNotificationManager.on_game_notification_processed_event += on_game_notification_processed_listener;
        GameNotificationManager.on_push_notification_processed_event += on_push_notification_processed_listener;

        GCGooglePlayGamesManager.on_login_complete_event += on_game_social_login_complete_listener;
        GCGooglePlayGamesManager.on_logout_complete_event += on_game_social_logout_complete_listener;

        InternalInterstitial.on_show_event += on_internal_interstitial_show_listener;

        Main.on_new_session_event += on_new_session_listener;
        Main.on_notifications_toggled_event += on_notifications_toggled_listener;

        SaveSystem.on_load_game_state_finished_event += on_load_game_state_finished_listener;
        SaveSystem.on_save_game_state_event += on_save_game_state_listener;
        Main.on_server_data_load_begin_event += on_server_data_load_begin_listener;

        Main.on_server_data_loaded_event += on_server_data_loaded_listener;

        MetaGamePlayer.on_leanplum_user_id_set_event += on_leanplum_user_id_set_listener;
        MetaGamePlayer.on_player_account_created_event += on_player_account_created_listener;

        NetworkStateManager.OnNetworkTypeChangedEvent += on_network_type_change_listener;

        PlayerResourceManager.on_player_level_up_finished_event += on_player_level_up_finished_listener;

        PopupBase.on_popup_show_event += on_popup_show_listener;
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
        PopupGameSocial.on_achievements_click_event += on_game_social_achievements_click_listener;
        PopupNotEnoughCurrency.on_button_click_event += on_not_enough_currency_button_click_listner;
        PopupRateUs.on_decline_click_event += on_rate_us_decline_click_listener;
        PopupRateUs.on_rate_click_event += on_rate_us_rate_click_listener;
        PopupReward.on_watch_click_event += on_reward_watch_click_listener;
        PopupVideoIncent.on_watch_click_event += on_video_incent_watch_click_listener;

        // Purchases
        ProductCard.on_shop_card_purchased_event += on_shop_card_purchased_listener;
        ProductChest.on_product_chest_open_event += on_product_chest_open_listener;
        ProductCoupon.on_product_coupon_claimed_event += on_product_coupon_claimed_listener;

        ScreenBase.on_screen_show_event += on_screen_show_listener;
        ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
        ScreenCardCollection.on_card_swap_event += on_card_swap_listener;

        ScreenFacebookInbox.on_facebook_requests_accepted_event += on_facebook_requests_accepted_listener;

        SocketIOAdapterBase.on_socket_ping_event += on_socket_ping_listener;

        ToastBase.on_show_tweens_finished_event += on_toast_show_tweens_finished_listener;
        ToastBase.on_toast_click_event += on_toast_click_listener;

        TutorialBase.on_tutorial_complete_event += on_tutorial_complete_listener;
        TutorialBase.on_tutorial_show_event += on_tutorial_show_listener;

        TutorialStepBase.on_tutorial_step_dismiss_event += on_tutorial_step_dismiss_listener;

        UIBase.on_feedback_click_event += on_feedback_click_listener;
        UIBase.on_offer_wall_clicked_event += on_offer_wall_clicked_listener;

        WidgetFeatureInfo.on_feature_info_dismiss_event += on_feature_info_dismiss_listener;

        // The heartbeat runs as a coroutine of this MonoBehaviour, so it stops if the GameObject
        // is deactivated or the component is destroyed.
        StartCoroutine(heartbeat_coroutine());
        // Global data is seeded after the listeners are attached, using the session number, player
        // level and network type at setup time; later changes arrive through the new-session,
        // level-up and network-type listeners.
        setup_global_data();

        // in cases where load game aborts early (like if you have no internet connection), no load completion event is fired so we should do this instead
        if (!SaveSystem.IsDataLoaded && SaveStateExporter.Errors.Count > 0)
        {
            // Passing false sends SaveFileLoadFailed with the collected exporter errors; because
            // Errors is non-empty on this path, that event always carries an Errors field.
            on_load_game_state_finished_listener(false);
        }
    }

    //---------------------------------------------------
    public void setup_global_data()
    {
        // Session number and player level are converted to strings because global data is
        // string-valued; later updates replace the values under the same keys.
        Metrics.add_global_event_data(DATA_KEY_LIFETIME_SESSION_NUMBER, Main.Session.ToString());
        Metrics.add_global_event_data(DATA_KEY_CURRENT_PLAYER_LEVEL, Main.MetaGamePlayer.Level.ToString());
        // The current network type is indexed directly, so a value missing from
        // DATA_VALUE_NETWORK_TYPE throws here and the rest of setup_global_data is not reached.
        Metrics.add_global_event_data(DATA_KEY_NETWORK_TYPE, DATA_VALUE_NETWORK_TYPE[NetworkStateManager.NetworkType]);
    }
    
    /*==========================================================================
        INSTANCE METHODS
    ==========================================================================*/

    //---------------------------------------------------
    public static void track_event(MetricEventData data)
    {
        // Before initialization the event is stored untouched. Summary fields are added only when
        // send_queued_events replays it through this method, so queued events carry totals and
        // session length from flush time, not from the moment they happened.
        if (!s_metrics_initialized)
        {
            s_event_queue.Enqueue(data);
            return;
        }

        // Automate adding summary data to every metrics event
        data.AdditionalData[DATA_KEY_LIFETIME_IN_APP]           = Main.PlayTimeSeconds.ToString();
        data.AdditionalData[DATA_KEY_CURRENT_SESSION_LENGTH]    = Main.SessionTimeSeconds.ToString();
        // Resource totals are read from the PlayerResourceManager singleton at send time and
        // written under the names from DATA_KEY_PLAYER_RESOURCE_TOTAL, overwriting any same-named
        // key a listener set.
        data.AdditionalData[DATA_KEY_PLAYER_RESOURCE_TOTAL[PlayerResourceType.CurrencySoft]]    = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencySoft).ToString();
        data.AdditionalData[DATA_KEY_PLAYER_RESOURCE_TOTAL[PlayerResourceType.CurrencyPremium]] = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencyPremium).ToString();
        data.AdditionalData[DATA_KEY_PLAYER_RESOURCE_TOTAL[PlayerResourceType.Trophy]]          = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.Trophy).ToString();
        data.AdditionalData[DATA_KEY_PLAYER_RESOURCE_TOTAL[PlayerResourceType.XP]]              = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.XP).ToString();
        // Ranking values come from Main.PlayerRankingManager. The arena is added only when a local
        // profile exists, so events sent before the profile is available have no CurrentArena
        // field.
        data.AdditionalData[DATA_KEY_CURRENT_TRUE_SKILL]        = Main.PlayerRankingManager.TrueSkill.ToString();
        data.AdditionalData[DATA_KEY_CURRENT_STREAK_SCORE]      = Main.PlayerRankingManager.WinStreak.ToString();
        if (Main.PlayerProfileManager.LocalProfile != null)
        {
            data.AdditionalData[DATA_KEY_CURRENT_ARENA]         = Main.PlayerProfileManager.LocalProfile.ArenaID.ToString();
        }

        // Each event is sent at both the AI and DataScience levels, combined with bitwise OR into
        // one flag value.
        Metrics.track_event(data, MetricsLevel.AI | MetricsLevel.DataScience);

        // Estimating the size serializes the whole event, and it happens only in debug builds;
        // release builds leave NumBytesSent unchanged.
        if (Debug.isDebugBuild)
        {   
            NumBytesSent += GameMetrics.get_approximate_bytes(data);
        }
    }

    //---------------------------------------------------
    public string fetch_game_info()
    {
        // Builds a multiline report of Name: value lines covering level, lifetime and per-level
        // economy counters, offer and video stats, language and times. The labels match field
        // names used by build_progression_data, and Trim drops the trailing line break left by the
        // last AppendLine.
        StringBuilder builder = new StringBuilder(1024);

        builder.AppendLine(DATA_KEY_LEVEL + string.Format(": {0}", MonoBehaviourSingleton<PlayerResourceManager>.Instance.PlayerLevel));
        builder.AppendLine("LifetimeTimeInApp: " + Main.PlayTimeSeconds);
        builder.AppendLine("LifetimeSessionNumber: " + Main.Session);
        builder.AppendLine("LifetimePrimaryCurrencyGained: " + Statistics.get_num_acquired(PlayerResourceType.CurrencySoft));
        builder.AppendLine("LevelPrimaryCurrencyGained: " + Statistics.get_num_acquired_this_level(PlayerResourceType.CurrencySoft));
        builder.AppendLine("LevelPremiumCurrencySpent: " + Statistics.get_num_spent_this_level(PlayerResourceType.CurrencyPremium));
        builder.AppendLine("LevelPremiumCurrencyGained: " + Statistics.get_num_acquired_this_level(PlayerResourceType.CurrencyPremium));
        builder.AppendLine("LifetimePremiumCurrencySpent: " + Statistics.get_num_spent(PlayerResourceType.CurrencyPremium));
        builder.AppendLine("LifetimePremiumCurrencyGained: " + Statistics.get_num_acquired(PlayerResourceType.CurrencyPremium));
        builder.AppendLine("LifetimeOfferwallsCompleted: " + Statistics.NumOfferwallsCompleted);
        builder.AppendLine("LifetimeOfferwallPrimaryCurrencyGained: " + Statistics.OfferWallCurrencyPremium);
        builder.AppendLine("OfferwallPrimaryCurrencyGainedThisLevel: " + Statistics.NumAcquiredOfferwallThisLevel);
        builder.AppendLine("LifetimeVideosCompleted: " + Statistics.NumVideosCompleted);
        builder.AppendLine("VideosCompletedThisLevel: " + Statistics.NumVideosCompletedThisLevel);
        builder.AppendLine("Language: " + UIManager.Language);
        builder.AppendLine("Date: " + string.Format("{0} {1}", Main.Date.ToShortDateString(), Main.Date.ToLongTimeString()));
        builder.AppendLine("CurrentTime: " + Main.CurrentTime);
        builder.AppendLine("InstallTime: " + Main.InstallTime);
        builder.AppendLine("TimeSinceInstall: " + Main.TimeSinceInstall);
        
        return builder.ToString().Trim();
    }
    
    //---------------------------------------------------
    public void build_progression_data(Dictionary<string, string> data)
    {
        // Fills the caller's dictionary in place, overwriting existing values for these keys and
        // leaving other keys alone. The heartbeat and many listeners call it first and add their
        // own fields afterwards, so their fields take precedence only because they are set later.
        data[DATA_KEY_LEVEL_TIME_IN_APP]                = Main.PlayTimeSecondsLevel.ToString();
        data[DATA_KEY_LEVEL_XP_EARNED]                  = Statistics.get_num_acquired_this_level(PlayerResourceType.XP).ToString();
        data[DATA_KEY_LEVEL_CURRENCY_SOFT_SPENT]        = Statistics.get_num_spent_this_level(PlayerResourceType.CurrencySoft).ToString();
        data[DATA_KEY_LEVEL_CURRENCY_SOFT_GAINED]       = Statistics.get_num_acquired_this_level(PlayerResourceType.CurrencySoft).ToString();
        data[DATA_KEY_LIFETIME_CURRENCY_SOFT_SPENT]     = Statistics.get_num_spent(PlayerResourceType.CurrencySoft).ToString();
        data[DATA_KEY_LIFETIME_CURRENCY_SOFT_GAINED]    = Statistics.get_num_acquired(PlayerResourceType.CurrencySoft).ToString();
        data[DATA_KEY_LEVEL_CURRENCY_PREMIUM_SPENT]     = Statistics.get_num_spent_this_level(PlayerResourceType.CurrencyPremium).ToString();
        data[DATA_KEY_LEVEL_CURRENCY_PREMIUM_GAINED]    = Statistics.get_num_acquired_this_level(PlayerResourceType.CurrencyPremium).ToString();
        data[DATA_KEY_LIFETIME_PREMIUM_CURRENCY_SPENT]  = Statistics.get_num_spent(PlayerResourceType.CurrencyPremium).ToString();
        data[DATA_KEY_LIFETIME_PREMIUM_CURRENCY_GAINED] = Statistics.get_num_acquired(PlayerResourceType.CurrencyPremium).ToString();
        data[DATA_KEY_LEVEL_TROPHIES_GAINED]            = Statistics.get_num_acquired_this_level(PlayerResourceType.Trophy).ToString();
        data[DATA_KEY_LEVEL_CARDS_LEVELED]              = Statistics.NumCardsUpgradedThisLevel.ToString();
        data[DATA_KEY_LEVEL_CARDS_UNLOCKED]             = Statistics.NumCardsUnlockedThisLevel.ToString();
        data[DATA_KEY_LIFETIME_CARDS_LEVELED]           = Statistics.NumCardsUpgraded.ToString();
        // Lifetime unlocked cards is the size of the card inventory rather than a Statistics
        // counter, and the starting epic is stored as the raw ID string.
        data[DATA_KEY_LIFETIME_CARDS_UNLOCKED]          = Main.CardManager.Inventory.Count.ToString();
        data[DATA_KEY_STARTING_EPIC]                    = Main.CardManager.StartingEpicID;
        data[DATA_KEY_LEVEL_BATTLES_PLAYED]             = Statistics.NumBattlesPlayedThisLevel.ToString();
        data[DATA_KEY_LEVEL_BATTLES_WON]                = Statistics.NumBattlesWonThisLevel.ToString();
        data[DATA_KEY_LIFETIME_BATTLES_PLAYED]          = Main.PlayerRankingManager.BattlesPlayed.ToString();
        data[DATA_KEY_LIFETIME_BATTLES_WON]             = Main.PlayerRankingManager.BattlesWon.ToString();
        data[DATA_KEY_LIFETIME_OFFERWALLS_COMPLETED]    = Statistics.NumOfferwallsCompleted.ToString();
        data[DATA_KEY_LIFETIME_OFFERWALL_PRIMARY_CURRENCY_GAINED]  = Statistics.OfferWallCurrencyPremium.ToString();
        data[DATA_KEY_OFFERWALL_PREMIUM_CURRENCY_GAINED_THIS_LEVEL]  = Statistics.NumAcquiredOfferwallThisLevel.ToString();
        data[DATA_KEY_LIFETIME_VIDEOS_COMPLETED]        = Statistics.NumVideosCompleted.ToString();
        data[DATA_KEY_VIDEOS_COMPLETED_THIS_LEVEL]      = Statistics.NumVideosCompletedThisLevel.ToString();
        data[DATA_KEY_LANGUAGE]                         = UIManager.Language;
        // Date joins the short date and long time of Main.Date with a space; both use the current
        // culture's format.
        data[DATA_KEY_DATE]                             = Main.Date.ToShortDateString() + " " + Main.Date.ToLongTimeString();
        data[DATA_KEY_CURRENT_TIME]                     = Main.CurrentTime.ToString();
        data[DATA_KEY_INSTALL_TIME]                     = Main.InstallTime.ToString();
        data[DATA_KEY_TIME_SINCE_INSTALL]               = Main.TimeSinceInstall.ToString();
        data[DATA_KEY_LIFETIME_PURCHASES_COMPLETED]     = ProductIAP.NumPurchases.ToString();
    }

    //---------------------------------------------------
    private static long get_approximate_bytes(MetricEventData data)
    {
        // Estimates the event size by serializing it with BinaryFormatter into a memory stream and
        // reading the stream length. The count includes the formatter's type metadata, so it is
        // larger than the payload alone, and Serialize throws SerializationException if the
        // event's object graph is not serializable.
        long num_bytes = 0;
        
        using (Stream m = new MemoryStream())
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bf.Serialize(m, data);
            num_bytes = m.Length;
        }

        return num_bytes;
    }

    //-------------------------------------------
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("DEBUG")]
    private void log(MetricEventData data)
    {
        // Builds a PrimaryType/SecondaryType/TertiaryType/EventName: value line by prefixing each
        // non-empty type in reverse order; Gameplay, Battle, no tertiary type and CardPlayed give
        // Gameplay/Battle/CardPlayed. The Conditional attributes remove calls to this method
        // unless UNITY_EDITOR or DEBUG is defined.
        string text = data.EventName;

        if (data.HasEventValue)
        {
            text += ": " + data.ValueToString;
        }
        if (!string.IsNullOrEmpty(data.TertiaryType))
        {
            text = data.TertiaryType + "/" + text;
        }
        if (!string.IsNullOrEmpty(data.SecondaryType))
        {
            text = data.SecondaryType + "/" + text;
        }
        if (!string.IsNullOrEmpty(data.PrimaryType))
        {
            text = data.PrimaryType + "/" + text;
        }
        text = "GameMetrics: New Event - " + text;

        // Additional data is appended as {key: value} pairs inside square brackets, and in the
        // editor the whole line is wrapped in an olive color tag.
        if (data.AdditionalData != null && data.AdditionalData.Count > 0)
        {
            text += " [ ";
            foreach (var keyValuePair in data.AdditionalData)
            {
                text += " {" + keyValuePair.Key + ": " + keyValuePair.Value + "} ";
            }
            text += " ]";
        }
        if (Application.isEditor)
        {
            text = "<color=olive>" + text + "</color>";
        }

        Main.collect_garbage();
    }

    //-------------------------------------------
    private string get_ui_category(UIBase ui_base)
    {
        // Only these three UI types get a tertiary category; every other UI returns null and
        // callers then send the event without a tertiary type. The checks run in order, so a type
        // matching more than one gets the first.
        if (ui_base is ScreenShop) { return GameMetrics.SUBTYPE_3_SHOP; }
        if (ui_base is PopupConfirmation) { return GameMetrics.SUBTYPE_3_CONFIRMATION; }
        if (ui_base is PopupCurrencyPremiumRewards) { return GameMetrics.SUBTYPE_3_CURRENCY_PREMIUM_REWARDS; }

        return null;
    }
    
    //-------------------------------------------
    private void build_battle_action_data(Battle battle, BattleEventBase battle_event, Dictionary<string, string> data)
    {
        // Round is zero-based, so the first round is reported as turn 1.
        data[DATA_KEY_TURN_NUMBER] = (battle.Round + 1).ToString();

        // Tower health fields are added only when get_tower returns a unit, so a side without a
        // tower unit is left out.
        UnitBase player_tower = battle.UnitManager.get_tower(BattlePlayerType.Local);
        if (player_tower != null) { data[DATA_KEY_PLAYER_TOWER_HEALTH] = player_tower.CurrentHP.ToString(); }

        UnitBase enemy_tower = battle.UnitManager.get_tower(BattlePlayerType.Enemy);
        if (enemy_tower != null) { data[DATA_KEY_ENEMY_TOWER_HEALTH] = enemy_tower.CurrentHP.ToString(); }

        // Callers without a concrete action, such as the mana coin listener, pass null and get
        // only the turn and tower fields.
        if (battle_event == null) { return; }
        data[DATA_KEY_TARGET_TILE] = battle_event.Position.Index.ToString();
        
        // TargetID is the card ID of the unit on the target tile; an empty tile leaves TargetID
        // out while TargetTile is still set.
        UnitBase target_unit = battle.UnitManager.get_unit(battle_event.Position);
        if (target_unit != null) { data[DATA_KEY_TARGET_ID] = target_unit.CardID; }
    }

    //-------------------------------------------
    private string build_battle_tutorial_step_id(BattleTutorial battle)
    {
        // A negative Round means the battle has not begun its first round, so the player code is
        // forced to Invalid, which maps to an empty code.
        BattlePlayerType player_type = battle.PlayerActive != null ? battle.PlayerActive.BattlePlayerType : BattlePlayerType.Invalid;
        if (battle.Round < 0) { player_type = BattlePlayerType.Invalid; }

        ForcedMoveType move_type = battle.ForcedMove != null ? battle.ForcedMove.MoveType : ForcedMoveType.Invalid;
        // EnumCache.FORCED_MOVE_TYPE and ACTIVE_PLAYER_CODE are indexed directly, so an unmapped
        // move type or player type throws here.
        string move_code = EnumCache.FORCED_MOVE_TYPE[move_type];
        
        string player_code = ACTIVE_PLAYER_CODE[player_type];

        // Example: tutorial ID T, Round 2, local player active, third forced move of the turn and
        // move code M give T_turn3L_step3_M.
        return string.Format("{0}_turn{1}{2}_step{3}_{4}", battle.TutorialID, battle.Round + 1, player_code, m_tutorial_battle_step, move_code);
    }

    //-------------------------------------------
    private void build_damage_stats(DamageStats damage_stats, Dictionary<string, string> data)
    {
        // A null stats object adds nothing; otherwise total, unit and tower damage and the lethal
        // flag are always set together.
        if (damage_stats == null) { return; }
        data[DATA_KEY_TOTAL_DAMAGE_DEALT] = damage_stats.TotalDamage.ToString();
        data[DATA_KEY_UNIT_DAMAGE_DEALT] = damage_stats.UnitDamage.ToString();
        data[DATA_KEY_TOWER_DAMAGE_DEALT] = damage_stats.TowerDamage.ToString();
        data[DATA_KEY_LETHAL_DAMAGE_DEALT] = BOOL_NAME[damage_stats.IsLethal];
    }

    //-------------------------------------------
    private void build_latency_data(PingInfo ping_info, Dictionary<string, string> data, bool include_current)
    {
        // Latency values are multiplied by 1000 before formatting, so 0.25 becomes 250. The
        // current latency is added only when include_current is true, which the Lag event passes
        // and the battle quit event does not.
        data[DATA_KEY_AVG_LATENCY] = (ping_info.LatencyAvg * 1000.0).ToString();
        data[DATA_KEY_MAX_LATENCY] = (ping_info.LatencyMax * 1000.0).ToString();
        
        if (include_current) { data[DATA_KEY_LATENCY] = (ping_info.Latency * 1000.0).ToString(); }
    }

    //-------------------------------------------
    private void track_tutorial_battle_step(string step_type = null)
    {
        // Only tutorial battles with a valid forced move produce a step, and the step counter is
        // not advanced when either check fails.
        BattleTutorial tutorial_battle = Main.BattleManager.Battle as BattleTutorial;
        if (tutorial_battle == null) { return; }

        if (tutorial_battle.ForcedMove == null || tutorial_battle.ForcedMove.MoveType == ForcedMoveType.Invalid) { return; }
        m_tutorial_battle_step++;

        m_last_tutorial_step_id = build_battle_tutorial_step_id(tutorial_battle);
        // Tutorial number is the count of completed battle tutorials plus one, so during the first
        // tutorial battle it is 1.
        int tutorial_number = MonoBehaviourSingleton<TutorialManager>.Instance.get_num_completed_battle_tutorials() + 1;
        
        // Total game time is whole seconds since battle init, truncated by the int cast: 95.8
        // seconds gives 95.
        int total_game_time = (int) (Time.realtimeSinceStartup - m_battle_begin_time);
        
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_FTUE] = m_last_tutorial_step_id;
        data[DATA_KEY_TOTAL_GAME_TIME] = total_game_time.ToString();
        data[DATA_KEY_FTUE_GAME_NUMBER] = tutorial_number.ToString();
        // Time since last is left out for the first forced move of a battle because battle init
        // sets the reference to 0. After that it holds whole seconds since the previous step, and
        // the reference is updated after every step.
        if (m_last_forced_move_time > 0)
        {
            int time = (int) (Time.realtimeSinceStartup - m_last_forced_move_time);
            data[DATA_KEY_TIME_SINCE_LAST] = time.ToString();
        }
        m_last_forced_move_time = Time.realtimeSinceStartup;
        
        GameMetrics.track_event(new MetricEventData("StepCompleted", SUBTYPE_1_FTUE, SUBTYPE_2_BATTLE, data));
    }

    /*==========================================================================
        COROUTINES
    ==========================================================================*/ 
    
    //-------------------------------------------
    private IEnumerator heartbeat_coroutine()
    {
        // One dictionary is kept for the life of the coroutine; build_progression_data overwrites
        // its values on each beat before the event is built.
        Dictionary<string, string> data = new Dictionary<string, string>();

        while (true)
        {
            // WaitForSeconds uses scaled time, so the countdown stalls while Time.timeScale is 0.
            // The countdown is reset before the event is sent.
            yield return new WaitForSeconds(GameMetrics.HEARTBEAT_POLL_RATE);
            HeartbeatSecondsRemaining -= GameMetrics.HEARTBEAT_POLL_RATE;
            // Example: a saved remainder of 90 drops to 60, then 30, then 0 on the third poll,
            // which is not above 0, so the beat fires and the countdown resets to 600.
            if (HeartbeatSecondsRemaining > 0) { continue; }
            HeartbeatSecondsRemaining = HEARTBEAT_RATE;

            build_progression_data(data);
            GameMetrics.track_event(new MetricEventData("Heartbeat", SUBTYPE_1_GAMEPLAY, SUBTYPE_1_PROGRESSION, data));
            Main.collect_garbage();
        }
    }

    //-------------------------------------------
    private IEnumerator notifications_coroutine()
    {
        // Waiting one frame lets every notification processed in the same frame join the list
        // before the batch is read.
        yield return null;

        if (m_notifications.Count == 0) { yield break; } 

        // Sorting by FireTime orders the joined names from earliest to latest. The list is cleared
        // before sending, and clearing the coroutine field at the end lets the next processed
        // notification start a new batch.
        m_notifications.Sort((GameNotificationBase x, GameNotificationBase y) => x.FireTime.CompareTo(y.FireTime));

        StringBuilder notification_types = new StringBuilder();
        for (int i = 0; i < m_notifications.Count; i++)
        {
            if (i > 0) { notification_types.Append(','); }
            // EnumCache.NOTIFICATION_TYPE is indexed directly; two notifications of types A then B
            // give the Name value A,B.
            notification_types.Append(EnumCache.NOTIFICATION_TYPE[m_notifications[i].NotificationType]);
        }
        m_notifications.Clear();

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_NAME] = notification_types.ToString();
        GameMetrics.track_event(new MetricEventData("Local", SUBTYPE_1_NOTIFICATION, data));

        m_notifications_coroutine = null;
    }

    /*==========================================================================
        CALLBACKS
    ==========================================================================*/

    //-------------------------------------------
    private void on_achievement_tier_claimed_listener(AchievementGroup achievement_group, int tier)
    {
        // Claim and completion events share one shape: full progression data, the achievement
        // group's object name as Type, and the tier as the event value.
        Dictionary<string, string> data = new Dictionary<string, string>();
        build_progression_data(data);
        data[DATA_KEY_TYPE] = achievement_group.ObjectName;

        GameMetrics.track_event(new MetricEventData("Claimed", SUBTYPE_1_GAMEPLAY, SUBTYPE_1_PROGRESSION, SUBTYPE_3_ACHIEVEMENTS, data, tier));
    }

    //-------------------------------------------
    private void on_achievement_tier_complete_listener(AchievementGroup achievement_group, int tier)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        build_progression_data(data);
        data[DATA_KEY_TYPE] = achievement_group.ObjectName;

        GameMetrics.track_event(new MetricEventData("Completed", SUBTYPE_1_GAMEPLAY, SUBTYPE_1_PROGRESSION, SUBTYPE_3_ACHIEVEMENTS, data, tier));
        Main.collect_garbage();
    }

    //-------------------------------------------
    private void on_battle_card_play_listener(Battle battle, CardActionPlay play_action)
    {
        // Only plays by the local player are reported; enemy plays and null actions are ignored.
        if (play_action == null || play_action.OwnerType != BattlePlayerType.Local) { return; }
        
        Dictionary<string, string> data = new Dictionary<string, string>();
        build_battle_action_data(battle, play_action, data);
        build_damage_stats(play_action.DamageStats, data);
        
        data[DATA_KEY_CARD_NAME] = play_action.CardReference.BaseID;
        data[DATA_KEY_CARD_LEVEL] = play_action.CardReference.Level.ToString();
        // Card types other than spell, tower and unit leave the Type field unset.
        switch (play_action.CardReference.CardType)
        {
        case CardType.Spell:
            data[DATA_KEY_TYPE] = "spell";
            break;
        case CardType.Tower:
            data[DATA_KEY_TYPE] = "tower";
            break;
        case CardType.Unit:
            data[DATA_KEY_TYPE] = "unit";
            break;
        }

        GameMetrics.track_event(new MetricEventData("CardPlayed", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    //-------------------------------------------
    private void on_battle_card_play_error_listener(CardReferenceBase card, IntVector2 board_position, PlayerActionError error)
    {
#pragma warning disable 0252
		// Both arguments must be present and the error must be a real one; None and Invalid are
		// not reported as invalid moves.
		if (card == null || board_position == null) { return; }
        if (error == PlayerActionError.None || error == PlayerActionError.Invalid) { return; }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_CARD_NAME] = card.BaseID;
        data[DATA_KEY_TARGET_TILE] = board_position.Index.ToString();
        switch (card.CardType)
        {
        case CardType.Spell:
            data[DATA_KEY_TYPE] = "spell";
            break;
        case CardType.Tower:
            data[DATA_KEY_TYPE] = "tower";
            break;
        case CardType.Unit:
            data[DATA_KEY_TYPE] = "unit";
            break;
        }

        string flyoff_text;
        // The flyoff text key is added only when StringDefinitions has an entry for this error, so
        // unmapped errors still send the event without it.
        if (StringDefinitions.KEYS_ERROR_PLAYER_ACTION.TryGetValue(error, out flyoff_text)) { data[DATA_KEY_FLYOFF_TEXT] = flyoff_text; }

        GameMetrics.track_event(new MetricEventData("InvalidMoveAttempted", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
#pragma warning restore 0252
    }

    //-------------------------------------------
    private void on_battle_unit_attack_listener(Battle battle, UnitActionAttack action, bool is_move_attack)
    {
#pragma warning disable 0252
		if (action == null) { return; }
		UnitBase unit = action.Unit;
        // Only attacks by units owned by the local player are reported; a unit with no owner is
        // skipped.
        if (unit == null || unit.Owner == null || unit.Owner.BattlePlayerType != BattlePlayerType.Local) { return; }

        Dictionary<string, string> data = new Dictionary<string, string>();
        build_battle_action_data(battle, action, data);
        build_damage_stats(action.DamageStats, data);

        // is_move_attack tells an attack that needed a move first from one made in place.
        data[DATA_KEY_TYPE] = (is_move_attack) ? "move-attack" : "attack";
        data[DATA_KEY_CARD_NAME] = unit.CardID;
        data[DATA_KEY_CARD_LEVEL] = unit.Level.ToString();

        GameMetrics.track_event(new MetricEventData("UnitActionTaken", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
#pragma warning restore 0252
    }

    //-------------------------------------------
    private void on_battle_unit_attack_error_listener(UnitBase attacker, UnitBase target, PlayerActionError error)
    {
#pragma warning disable 0252
		if (attacker == null || target == null) { return; }
        if (error == PlayerActionError.None || error == PlayerActionError.Invalid) { return; }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_CARD_NAME] = attacker.CardID;
        data[DATA_KEY_TARGET_TILE] = target.BoardPosition.Index.ToString();
        int distance = IntVector2.distance(attacker.BoardPosition, target.BoardPosition);
        // The attack kind is inferred from distance: with an attack range of 1, a target at
        // distance 1 counts as an attack and one at distance 3 as a move-attack.
        if (distance <= attacker.AttackRange)
        {
            data[DATA_KEY_TYPE] = "attack";
        }
        else
        {
            data[DATA_KEY_TYPE] = "move-attack";
        }

        string flyoff_text;
        if (StringDefinitions.KEYS_ERROR_PLAYER_ACTION.TryGetValue(error, out flyoff_text)) { data[DATA_KEY_FLYOFF_TEXT] = flyoff_text; }

        GameMetrics.track_event(new MetricEventData("InvalidMoveAttempted", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
#pragma warning restore 0252
    }

    //-------------------------------------------
    private void on_battle_unit_move_listener(Battle battle, UnitActionMove action)
    {
#pragma warning disable 0252
		if (action == null) { return; }
		UnitBase unit = action.Unit;
        if (unit == null || unit.Owner == null || unit.Owner.BattlePlayerType != BattlePlayerType.Local) { return; }

        Dictionary<string, string> data = new Dictionary<string, string>();
        // Moves carry no damage stats, so only the shared battle fields and the moving unit's card
        // ID and level are sent.
        build_battle_action_data(battle, action, data);

        data[DATA_KEY_TYPE] = "move";
        data[DATA_KEY_CARD_NAME] = unit.CardID;
        data[DATA_KEY_CARD_LEVEL] = unit.Level.ToString();

        GameMetrics.track_event(new MetricEventData("UnitActionTaken", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
#pragma warning restore 0252
    }

    //-------------------------------------------
    private void on_battle_unit_move_error_listener(UnitBase unit, IntVector2 board_position, PlayerActionError error)
    {
#pragma warning disable 0252
		// Same guards as the other error listeners: null arguments and the None and Invalid errors
		// send nothing.
		if (unit == null || board_position == null) { return; }
        if (error == PlayerActionError.None || error == PlayerActionError.Invalid) { return; }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_CARD_NAME] = unit.CardID;
        data[DATA_KEY_TARGET_TILE] = board_position.Index.ToString();
        data[DATA_KEY_TYPE] = "move";

        string flyoff_text;
        if (StringDefinitions.KEYS_ERROR_PLAYER_ACTION.TryGetValue(error, out flyoff_text)) { data[DATA_KEY_FLYOFF_TEXT] = flyoff_text; }

        GameMetrics.track_event(new MetricEventData("InvalidMoveAttempted", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
#pragma warning restore 0252
    }

    //-------------------------------------------
    private void on_battle_init_complete_listener(Battle battle, bool is_reconnect)
    {
        // Battle init resets the per-battle tutorial state and starts the real-time clock read by
        // the step and skip events.
        m_tutorial_battle_step = 0;
        m_battle_begin_time = Time.realtimeSinceStartup;
        m_last_forced_move_time = 0;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TYPE] = EnumCache.BATTLE_TYPE[battle.BattleType];
        
        // Load time is rounded up to whole seconds since the last recorded attempt start, so 4.2
        // seconds becomes 5; with no attempt start recorded, the field measures from 0.
        int load_time = (int) Math.Ceiling(Main.CurrentTime - m_battle_attempt_begin_time);
        data[DATA_KEY_LOAD_TIME] = load_time.ToString();

        string event_name = null;
        string event_type = null;
        // A reconnect sends MatchReconnectComplete under Performance; a fresh start sends Started
        // under Gameplay with the local hand listed as ActiveCards.
        if (is_reconnect)
        {
            event_name = "MatchReconnectComplete";
            event_type = SUBTYPE_1_PERFORMANCE;
        }
        else
        {
            event_name = "Started";
            event_type = SUBTYPE_1_GAMEPLAY;

            BattlePlayer local_player = battle.get_player(BattlePlayerType.Local);
            if (local_player != null)
            {
                // The hand is written as base IDs in square brackets separated by commas, such as
                // [a,b,c]; an empty hand gives [].
                StringBuilder active_card_list = new StringBuilder("[");
                for (int i = 0; i < local_player.Hand.Count; i++)
                {
                    if (i > 0) { active_card_list.Append(','); }
                    CardReferenceBase reference = local_player.Hand[i];
                    active_card_list.Append(reference.BaseID);
                }
            
            active_card_list.Append("]");
            data[DATA_KEY_ACTIVE_CARDS] = active_card_list.ToString();
            }
        }
        
        GameMetrics.track_event(new MetricEventData(event_name, event_type, SUBTYPE_2_BATTLE, data));
        
        // BattlesPlayed is still 0 when the first battle that is neither tutorial nor training
        // starts, which is what marks it as the first multiplayer battle for track_ppe_event.
        if (battle.BattleType != BattleType.Tutorial && battle.BattleType != BattleType.Training && Main.PlayerRankingManager.BattlesPlayed == 0)
        {
            track_ppe_event("StartedFirstMultiplayerBattle");
        }
    }

    //-------------------------------------------
    private void on_battle_emote_listener(BattlePlayer player, string emote_id)
    {
        // Only emotes sent by the local player are reported, with the emote ID as Type.
        if (player == null || player.BattlePlayerType != BattlePlayerType.Local) { return; }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TYPE] = emote_id;

        GameMetrics.track_event(new MetricEventData("Emoted", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }
    
    //-------------------------------------------
    private void on_battle_mulligan_phase_begin_listener(double time_out)
    {
        // Mulligan start uses Main.CurrentTime; both mulligan listeners subtract it to report the
        // duration.
        m_mulligan_begin_time = Main.CurrentTime;
    }

    //-------------------------------------------
    private void on_battle_mulligan_phase_complete_listener(List<string> mulliganed_cards)
    {
        Battle battle = Main.BattleManager.Battle;
        if (battle == null) { return; }

        Dictionary<string, string> data = new Dictionary<string, string>();
        // Duration is formatted with one optional decimal, so 3.27 seconds becomes 3.3 and 4.0
        // becomes 4.
        data[DATA_KEY_TIME] = (Main.CurrentTime - m_mulligan_begin_time).ToString("0.#");
        data[DATA_KEY_TIMED_OUT] = BOOL_NAME[false];
        // WentFirst is True only when a first player exists and is the local one.
        data[DATA_KEY_WENT_FIRST] = BOOL_NAME[battle.PlayerFirst != null && battle.PlayerFirst.BattlePlayerType == BattlePlayerType.Local];
        if (Main.DeckManager != null && Main.DeckManager.ActiveDeck != null)
        {
            data[DATA_KEY_DECK_AVERAGE_MANA_COST] = Main.DeckManager.ActiveDeck.calculate_average_mana_cost().ToString("0.#");
        }

        // A null list counts as zero mulliganed cards. The first and second card IDs are added
        // only when that many exist, and cards beyond two are counted but not named.
        int num_mulliganed = (mulliganed_cards != null) ? mulliganed_cards.Count : 0;
        data[DATA_KEY_NUMBER_MULLIGANED] = num_mulliganed.ToString();
        if (num_mulliganed >= 1) { data[DATA_KEY_FIRST_MULLIGAN] = mulliganed_cards[0]; }
        if (num_mulliganed >= 2) { data[DATA_KEY_SECOND_MULLIGAN] = mulliganed_cards[1]; }
        
        GameMetrics.track_event(new MetricEventData("MulliganConfirmed", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    //-------------------------------------------
    private void on_battle_mulligan_phase_time_out_listener()
    {
        Battle battle = Main.BattleManager.Battle;
        if (battle == null) { return; }
        
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TIME] = (Main.CurrentTime - m_mulligan_begin_time).ToString("0.#");
        // A timeout sends the same MulliganConfirmed event, with TimedOut True and zero cards
        // mulliganed.
        data[DATA_KEY_TIMED_OUT] = BOOL_NAME[true];
        data[DATA_KEY_WENT_FIRST] = BOOL_NAME[battle.PlayerFirst != null && battle.PlayerFirst.BattlePlayerType == BattlePlayerType.Local];
        data[DATA_KEY_NUMBER_MULLIGANED] = "0";
        if (Main.DeckManager != null && Main.DeckManager.ActiveDeck != null)
        {
            data[DATA_KEY_DECK_AVERAGE_MANA_COST] = Main.DeckManager.ActiveDeck.calculate_average_mana_cost().ToString("0.#");
        }
        
        GameMetrics.track_event(new MetricEventData("MulliganConfirmed", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    //-------------------------------------------
    private void on_battle_player_mana_coin_used_listener(BattlePlayer player, ManaCoinUseData mana_coin_use_data)
    {
        if (player == null || player.BattlePlayerType != BattlePlayerType.Local) { return; }

        Dictionary<string, string> data = new Dictionary<string, string>();
        // Mana coin use is reported as a CardPlayed event with Type mana coin; with no action
        // object only turn and tower health are filled in.
        build_battle_action_data(Main.BattleManager.Battle, null, data);
        data[DATA_KEY_TYPE] = "mana coin";

        GameMetrics.track_event(new MetricEventData("CardPlayed", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    //-------------------------------------------
    private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
    {
        // The first three sources return without an event; the others pick an event name, and all
        // of them except TutorialSkip are sent as Performance events.
        string event_name = null;
        switch (source)
        {
            case BattleQuitSource.DebugDisconnect:
            case BattleQuitSource.OpponentCancelled:
            case BattleQuitSource.ServerCancelled:
            {
                // these events are fired from MatchMakingManager instead
                return;
            }
            case BattleQuitSource.BattleAborted:
            {
                event_name = "MatchSurrender";
                break;
            }
            case BattleQuitSource.BattleEnded:
            {
                event_name = "MatchEnd";
                break;
            }
            case BattleQuitSource.BattleError:
            {
                event_name = "MatchDisconnect";
                break;
            }
            case BattleQuitSource.TutorialSkip:
            {
                event_name = "Skipped";
                break;
            }
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        // Only average and max latency are included, taken from the battle's socket ping info.
        build_latency_data(battle.SocketAdapter.PingInfo, data, false);

		// Non-skip endings are sent at once; a tutorial skip goes on to add FTUE fields and is
		// sent under the FTUE category instead.
		if (source != BattleQuitSource.TutorialSkip)
		{
            GameMetrics.track_event(new MetricEventData(event_name, SUBTYPE_1_PERFORMANCE, SUBTYPE_2_BATTLE, data));
			return;
		}

        BattleTutorial tutorial_battle = battle as BattleTutorial;
        // A TutorialSkip from a battle that is not a BattleTutorial sends nothing.
        if (tutorial_battle == null) { return; }

        // Here the tutorial number is the index of this tutorial's ID plus one, not the completed
        // count used by step events.
        int tutorial_number = MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_index(tutorial_battle.TutorialID) + 1;
        
        int total_game_time = (int) (Time.realtimeSinceStartup - m_battle_begin_time);

        // When no step was recorded in this battle, the skip event builds a step ID from the
        // current state. The stored ID is cleared afterwards so the next battle starts without
        // one.
        if (string.IsNullOrEmpty(m_last_tutorial_step_id))
        {
            m_last_tutorial_step_id = build_battle_tutorial_step_id(tutorial_battle);
        }
        data[DATA_KEY_FTUE] = m_last_tutorial_step_id;
        data[DATA_KEY_TOTAL_GAME_TIME] = total_game_time.ToString();
        data[DATA_KEY_FTUE_GAME_NUMBER] = tutorial_number.ToString();
        m_last_tutorial_step_id = null;

        if (m_last_forced_move_time > 0)
        {
            int time = (int) (Time.realtimeSinceStartup - m_last_forced_move_time);
            data[DATA_KEY_TIME_SINCE_LAST] = time.ToString();
        }

        GameMetrics.track_event(new MetricEventData(event_name, SUBTYPE_1_FTUE, SUBTYPE_2_BATTLE, data));
    }

    //-------------------------------------------
    private void on_battle_reconnect_listener()
    {
        // A reconnect restarts the attempt clock so MatchReconnectComplete at battle init reports
        // the reconnect's own load time.
        m_battle_attempt_begin_time = Main.CurrentTime;
        GameMetrics.track_event(new MetricEventData("MatchReconnectAttempt", SUBTYPE_1_PERFORMANCE, SUBTYPE_2_BATTLE));
    }

    //-------------------------------------------
    private void on_battle_turn_begin_listener(Battle battle)
    {
        // Each turn restarts step numbering, so tutorial step IDs count forced moves within the
        // turn.
        m_tutorial_battle_step = 0;
    }

    //-------------------------------------------
    private void on_battle_turn_end_listener(Battle battle, bool is_timeout, int local_mana_remaining)
    {
        if (battle == null) { return; }
        // Only turns that end while the local player is active are reported.
        if (battle.PlayerActive == null || battle.PlayerActive.BattlePlayerType != BattlePlayerType.Local) { return; }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TYPE] = (is_timeout) ? "TurnTimedOut" : "ButtonPressed";
        // Time left uses one optional decimal: 12.46 seconds gives 12.5.
        data[DATA_KEY_TIME_LEFT] = battle.TurnSecondsRemaining.ToString("0.#");
        data[DATA_KEY_TURN_NUMBER] = (battle.Round + 1).ToString();
        data[DATA_KEY_MANA_REMAINING] = local_mana_remaining.ToString();

        BattlePlayer local = battle.get_player(BattlePlayerType.Local);
        // WentFirst is True when the local player object is the battle's PlayerFirst.
        if (local != null) { data[DATA_KEY_WENT_FIRST] = BOOL_NAME[local == battle.PlayerFirst]; }

        GameMetrics.track_event(new MetricEventData("TurnEnded", SUBTYPE_1_GAMEPLAY, SUBTYPE_2_BATTLE, data));
    }

    //-------------------------------------------
    private void on_battle_tutorial_force_move_complete_listener(ForcedMove forced_move)
    {
        // Null forced moves are ignored; otherwise the step is built from the battle's current
        // forced move, not from this argument.
        if (forced_move == null) { return ; }
        track_tutorial_battle_step();
    }

    //-------------------------------------------
    private void on_match_making_begin_listener()
    {
        // Starting matchmaking sets the attempt clock read at battle init and records a battle
        // button press with progression data.
        m_battle_attempt_begin_time = Main.CurrentTime;

        Dictionary<string, string> data = new Dictionary<string, string>();
        build_progression_data(data);
        GameMetrics.track_event(new MetricEventData("Pressed", SUBTYPE_1_UI, SUBTYPE_2_BATTLE_BUTTON, data));
    }

    //-------------------------------------------
    private void on_match_making_end_listener(MatchMakingResult result)
    {
        string event_name = null;
        // Success returns here because the match start is reported at battle init; cancel, error
        // and no-opponent map to search outcome events under Performance.
        switch (result)
        {
            case MatchMakingResult.Success:
            {
                // We fire this event after battle init is complete
                return;
            }
            case MatchMakingResult.Cancelled:
            {
                event_name = "SearchCancelled";
                break;
            }
            case MatchMakingResult.Error:
            {
                event_name = "SearchError";
                break;
            }
            case MatchMakingResult.NoOpponent:
            {
                event_name = "SearchTimedOut";
                break;
            }
        }
              
        Dictionary<string, string> data = null;
        if (result == MatchMakingResult.Success)
        {
            data = new Dictionary<string, string>();

            int time = (int) Math.Ceiling(Main.CurrentTime - m_battle_attempt_begin_time);
            data[DATA_KEY_TIME] = time.ToString();
        }

        GameMetrics.track_event(new MetricEventData(event_name, SUBTYPE_1_PERFORMANCE, SUBTYPE_2_BATTLE, data));
    }
    
    //-------------------------------------------
    private void on_network_type_change_listener(DeviceUtilities.NetworkType from, DeviceUtilities.NetworkType to)
    {
        // Replaces the NetworkType global value with the new type; the previous type is not
        // recorded.
        Metrics.add_global_event_data(DATA_KEY_NETWORK_TYPE, DATA_VALUE_NETWORK_TYPE[to]);
    }

    //-------------------------------------------
    private void on_notifications_toggled_listener(bool is_enabled)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_ENABLED] = BOOL_NAME[is_enabled];
        GameMetrics.track_event(new MetricEventData("Toggled", SUBTYPE_1_NOTIFICATION, data));
    }

    //-------------------------------------------
    private void on_not_enough_currency_button_click_listner(PopupNotEnoughCurrency.Variant variant)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TYPE] = variant.ToString();

        // The package is read from the popup instance held by PopupManager, not from the variant
        // argument; a popup without a product leaves Package out.
        ProductIAPCurrencyPremium product = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>().Product;
        if (product != null)
        {
            data[DATA_KEY_PACKAGE] = EnumCache.PRODUCT_IAP_CURRENCY_PREMIUM_VARIANT[product.ProductVariant];
        }
        
        GameMetrics.track_event(new MetricEventData("Pressed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, "PopupNotEnoughCurrency", data));
    }

    //-------------------------------------------
    private void on_reward_watch_click_listener(Reward reward)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        // EnumCache.PLAYER_RESOURCE_TYPE gives the resource name recorded as the reward type.
        data[DATA_KEY_REWARD_TYPE] = EnumCache.PLAYER_RESOURCE_TYPE[reward.PlayerResourceType];
        
        GameMetrics.track_event(new MetricEventData("Pressed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, "Reward", data));
    }

    //-------------------------------------------
    private void on_video_incent_watch_click_listener()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        GameMetrics.track_event(new MetricEventData("Pressed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, "VideoIncent", data));
    }

    //-------------------------------------------
    private void on_internal_interstitial_show_listener(InternalInterstitial interstitial)
    {
        // The first show of an identifier records its time and sends Displayed; repeat shows are
        // ignored while the entry remains. The identifier also advances the A/B test state.
        if (m_ui_show_time.ContainsKey(interstitial.Identifier)) { return; }
        m_ui_show_time[interstitial.Identifier] = Time.time;
        
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TYPE]      = interstitial.Identifier;
        data[DATA_KEY_PLACEMENT] = interstitial.PlacementID;

        // Starter pack interstitials add the package name of the starter pack's product variant.
        if (interstitial is InternalInterstitialStarterPack)
        {
            data[DATA_KEY_PACKAGE] = EnumCache.PRODUCT_IAP_CURRENCY_PREMIUM_VARIANT[StarterPack.ProductVariant];
        }

        GameMetrics.track_event(new MetricEventData("Displayed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, data));
        Singleton<ABTestManager>.Instance.advance_to_state(interstitial.Identifier);
    }

    //-------------------------------------------
    private void on_popup_show_listener(PopupBase popup)
    {
        // Skip logging emotes because they fire too frequently
        if (popup is PopupBattleEmotes) { return; }

        // Popups are keyed by class name, so two instances of one popup class share an entry and
        // only the first show is reported until a dismiss removes it.
        string key = popup.ClassName;
        if (m_ui_show_time.ContainsKey(key)) { return; }
        m_ui_show_time[key] = Time.time;

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_NAME] = key;
        // Source is added only when ShowSource is set, looked up in UI_SHOW_SOURCE.
        if (popup.ShowSource != UIShowSource.Invalid) { data[DATA_KEY_SOURCE] = UI_SHOW_SOURCE[popup.ShowSource]; }
        
        // Subscription collect popups get the collected day, an expired flag (SecondsRemaining at
        // or below 0) and days remaining; starter pack and not-enough-currency popups get their
        // package, and the latter also its active variant.
        if      (popup is PopupCurrencyPremiumSubscriptionCollect)
        {
            data[DATA_KEY_DAY_NUMBER]   = CurrencyPremiumSubscription.CollectedDays.ToString();
            data[DATA_KEY_EXPIRED]      = BOOL_NAME[CurrencyPremiumSubscription.SecondsRemaining <= 0];
            data[DATA_KEY_REMAINING]   = CurrencyPremiumSubscription.DaysRemaining.ToString();
        }
        else if (popup is PopupStarterPack)
        {
            data[DATA_KEY_PACKAGE] = EnumCache.PRODUCT_IAP_CURRENCY_PREMIUM_VARIANT[StarterPack.ProductVariant];
        }
        else if (popup is PopupNotEnoughCurrency)
        {
            PopupNotEnoughCurrency popup_not_enough_currency = popup as PopupNotEnoughCurrency;
            data[DATA_KEY_TYPE] = popup_not_enough_currency.get_active_variant().ToString();
            if (popup_not_enough_currency.Product != null)
            {
                data[DATA_KEY_PACKAGE] = EnumCache.PRODUCT_IAP_CURRENCY_PREMIUM_VARIANT[popup_not_enough_currency.Product.ProductVariant];
            }
        }

        // A category from get_ui_category becomes the tertiary type; otherwise the event has only
        // primary and secondary types. Either way the class name advances the A/B test state.
        string category = get_ui_category(popup);
        if (category != null)
        {
            GameMetrics.track_event(new MetricEventData("Displayed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, category, data));
        }
        else
        {
            GameMetrics.track_event(new MetricEventData("Displayed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, data));            
        }
        Singleton<ABTestManager>.Instance.advance_to_state(key);
    }

    //-------------------------------------------
    private void on_popup_dismiss_listener(PopupBase popup)
    {
        // Skip logging emotes because they fire too frequently
        if (popup is PopupBattleEmotes) { return; }

        string key = popup.ClassName;
        string category = get_ui_category(popup);

        // A dismiss without a recorded show still sends an event, with Time 0. Otherwise time
        // shown is whole seconds of Time.time, and the entry is removed so the next show is
        // reported.
        int time_shown = 0;
        if (m_ui_show_time.ContainsKey(key))
        {
            time_shown = (int) (Time.time - m_ui_show_time[key]);
            m_ui_show_time.Remove(key);
        }
        
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_NAME] = key;
        data[DATA_KEY_TIME] = time_shown.ToString();
        if (popup.ShowSource != UIShowSource.Invalid) { data[DATA_KEY_SOURCE] = UI_SHOW_SOURCE[popup.ShowSource]; }
        
		// Declined and price status come from the popup itself; price status is added only when it
		// is not Invalid.
		if (popup is PopupNotEnoughCurrency)
        {
            PopupNotEnoughCurrency popup_not_enough_currency = popup as PopupNotEnoughCurrency;
            data[DATA_KEY_DECLINED]     = BOOL_NAME[popup_not_enough_currency.IsDeclined];
            if (popup_not_enough_currency.PriceStatus != PriceStatus.Invalid)
            {
                data[DATA_KEY_PRICE_STATUS] = EnumCache.PRICE_STATUS[popup_not_enough_currency.PriceStatus];
            }
        }
        else if (popup is PopupStarterPack)
        {
            PopupStarterPack popup_starter_pack = popup as PopupStarterPack;
            data[DATA_KEY_DECLINED] = BOOL_NAME[popup_starter_pack.IsDeclined];
            data[DATA_KEY_PACKAGE]      = EnumCache.PRODUCT_IAP_CURRENCY_PREMIUM_VARIANT[StarterPack.ProductVariant];
        }

        if (category != null)
        {
            GameMetrics.track_event(new MetricEventData("Dismissed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, category, data));
        }
        else
        {
            GameMetrics.track_event(new MetricEventData("Dismissed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, data));
        }
        // Dismissals reset the A/B test state by passing null.
        Singleton<ABTestManager>.Instance.advance_to_state(null);
    }

    //-------------------------------------------
    private void on_screen_show_listener(ScreenBase screen)
    {
        // These screens don't offer much to usability here
        if (screen is ScreenLoading || screen is ScreenWorldBase) { return; }

        // Screens share the show-time dictionary with popups, keyed by class name, so a screen and
        // a popup never share a class name entry only because their class names differ.
        string key = screen.ClassName;
        if (m_ui_show_time.ContainsKey(key)) { return; }
        m_ui_show_time[key] = Time.time;
        
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_NAME] = key;
        if (screen.ShowSource != UIShowSource.Invalid) { data[DATA_KEY_SOURCE] = UI_SHOW_SOURCE[screen.ShowSource]; }
        
        // ScreenShop adds whether a premium currency sale is available; ScreenVIP adds VIP level,
        // an expired flag and seconds remaining.
        if      (screen is ScreenShop)
        {
            data[DATA_KEY_SALE]    = BOOL_NAME[CurrencyPremiumSale.IsAvailable];
        }
		else if (screen is ScreenVIP)
        {
            data[DATA_KEY_EXPIRED] = BOOL_NAME[MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining <= 0];
            data[DATA_KEY_LEVEL]   = MonoBehaviourSingleton<VIPManager>.Instance.Level.ToString();
            data[DATA_KEY_TIME]    = MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining.ToString();
        }
        
        string category = get_ui_category(screen);
        if (category != null)
        {
            GameMetrics.track_event(new MetricEventData("Displayed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, category, data));
        }
        else
        {
            GameMetrics.track_event(new MetricEventData("Displayed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, data));
        }
        Singleton<ABTestManager>.Instance.advance_to_state(key);
    }

    //-------------------------------------------
    private void on_screen_dismiss_listener(ScreenBase screen)
    {
        // These screens don't offer much to usability here
        if (screen is ScreenLoading || screen is ScreenWorldBase) { return; }

        string key = screen.ClassName;
        // Unlike popups, a screen dismissed without a recorded show sends nothing.
        if (!m_ui_show_time.ContainsKey(key)) { return; }
        string category = get_ui_category(screen);
        // Example: shown at Time.time 10.0 and dismissed at 27.9 gives Time 17.
        int time_shown = (int) (Time.time - m_ui_show_time[key]);
        m_ui_show_time.Remove(key);
        
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_NAME] = key;
        data[DATA_KEY_TIME] = time_shown.ToString();
        if (screen.ShowSource != UIShowSource.Invalid) { data[DATA_KEY_SOURCE] = UI_SHOW_SOURCE[screen.ShowSource]; }
        
        if (category != null)
        {
            GameMetrics.track_event(new MetricEventData("Dismissed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, category, data));
        }
        else
        {
            GameMetrics.track_event(new MetricEventData("Dismissed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, data));
        }
        Singleton<ABTestManager>.Instance.advance_to_state(null);
    }

    //-------------------------------------------
    private void on_card_swap_listener(Deck deck, CardReferenceBase card_before, CardReferenceBase card_after)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        // Swap events record the outgoing and incoming base IDs and the deck ID as DeckNumber.
        data[DATA_KEY_CARD_SWAPPED_OUT] = card_before.BaseID;
        data[DATA_KEY_CARD_SWAPPED_IN] = card_after.BaseID;
        data[DATA_KEY_DECK_NUMBER] = deck.ID.ToString();

        GameMetrics.track_event(new MetricEventData("Swapped", SUBTYPE_1_CARD, data));
    }

    //-------------------------------------------
    private void on_offer_wall_clicked_listener(UIBase ui)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        // The offer wall event records the class name of the UI it was opened from.
        data[DATA_KEY_SOURCE] = ui.ClassName;

        GameMetrics.track_event(new MetricEventData("Displayed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, SUBTYPE_3_OFFER_WALL, data));
    }

    //-------------------------------------------
    private void on_toast_show_tweens_finished_listener(ToastBase toast)
    {
        on_toast_listener(toast, "Displayed");
    }

    //-------------------------------------------
    private void on_toast_click_listener(ToastBase toast)
    {
        on_toast_listener(toast, "Pressed");
    }

    //-------------------------------------------
    private void on_toast_listener(ToastBase toast, string event_name)
    {
        string toast_type = toast.ClassName;
        // Shop offer, pack status and cross promo toasts are classed as Promo and all others as
        // Gameplay; these literals equal SUBTYPE_3_PROMO and SUBTYPE_3_GAMEPLAY.
        string subtype_3 = (toast is ToastShopOffer || toast is ToastShopPackStatus || toast is ToastCrossPromo) ? "Promo" : "Gameplay";

        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_TYPE] = toast_type;
        data[DATA_KEY_PRIORITY] = toast.Priority.ToString();

        GameMetrics.track_event(new MetricEventData(event_name, SUBTYPE_1_UI, SUBTYPE_2_TOASTS, subtype_3, data));
    }

    //-------------------------------------------
    private void on_shop_card_purchased_listener(ProductCard product, int amount)
    {
        // The inventory entry is looked up by the product card's base ID, and the level, copy
        // count and new flag reported are its values when the event fires.
        CardInventory card_inventory = Main.CardManager.Inventory[product.CardReference.BaseID];
        
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_CARD_NAME]        = card_inventory.Card.BaseID;
        data[DATA_KEY_CARD_RARITY]      = DATA_VALUE_CARD_RARITY[card_inventory.Card.Rarity];
        data[DATA_KEY_AMOUNT]           = amount.ToString();

        data[DATA_KEY_SOURCE]           = "ShopCard";

        data[DATA_KEY_CURRENT_LEVEL]    = card_inventory.Card.Level.ToString();
        data[DATA_KEY_CURRENT_COPIES]   = card_inventory.Count.ToString();
        // InCurrentDeck and FirstTimeEarned use bool.ToString, which also yields True or False.
        data[DATA_KEY_IN_CURRENT_DECK]  = Main.DeckManager.ActiveDeck.Cards.Contains(card_inventory.Card).ToString();
        data[DATA_KEY_FIRST_TIME_EARNED]= card_inventory.IsNew.ToString();

        GameMetrics.track_event(new MetricEventData("Received", SUBTYPE_1_CARD, data));
    }

    //-------------------------------------------
    private void on_product_chest_open_listener(ProductChest product, ChestRewardData chest_data)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        build_progression_data(data);

        // Formatting the chest name with an empty string fills the {0} slot with nothing, so Gold
        // gives Gold; Method is always Shop for product chests.
        data[DATA_KEY_CHEST_TYPE]       = string.Format(DATA_VALUE_CHEST_TYPE[product.Chest.ChestType], string.Empty);
        data[DATA_KEY_CHEST_ARENA]      = product.Chest.Arena.ToString();
        data[DATA_KEY_METHOD]           = SUBTYPE_3_SHOP;

        data[DATA_KEY_SOFT_EARNED]     = chest_data.CurrencySoft.ToString();
        data[DATA_KEY_PREMIUM_EARNED]    = chest_data.CurrencyPremium.ToString();
        // Contents is a JSON list of the base IDs of every card reward, in reward order.
        string contents = JSONUtility.encode_json(chest_data.CardRewards.Select(x => x.Inventory.Card.BaseID).ToList());
        data[DATA_KEY_CONTENTS]         = contents;
        data[DATA_KEY_CHEST_SLOTS_FULL] = MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull.ToString();

        GameMetrics.track_event(new MetricEventData("Opened", SUBTYPE_1_CHEST, data));
    }

    //-------------------------------------------
    private void on_product_coupon_claimed_listener()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        
        data[DATA_KEY_SOURCE] = EnumCache.COUPON_SOURCE[ProductCoupon.CouponSource];
        data[DATA_KEY_TYPE]   = EnumCache.COUPON_TYPE[ProductCoupon.CouponType];

        GameMetrics.track_event(new MetricEventData("Claimed", SUBTYPE_1_GAMEPLAY, "Coupon", data));
    }

    //-------------------------------------------
    private void on_player_level_up_finished_listener()
    {
        // The global player level is updated before the event is built, so this event and later
        // ones carry the new level.
        string level = Main.MetaGamePlayer.Level.ToString();
        Metrics.add_global_event_data(DATA_KEY_CURRENT_PLAYER_LEVEL, level);

        Dictionary<string, string> data = new Dictionary<string, string>();
        build_progression_data(data);
        
        data[DATA_KEY_LEVEL] = level;

        GameMetrics.track_event(new MetricEventData("PlayerLevelUp", SUBTYPE_1_PROGRESSION, data));
    }

    //-------------------------------------------
    private void on_tutorial_server_connect_listener(string tutorial_id)
    {
        // Tutorial battles start their attempt clock when the tutorial server connects, so their
        // battle init load time measures from that point.
        m_battle_attempt_begin_time = Main.CurrentTime;
    }
    
    //-------------------------------------------
    private void on_tutorial_show_listener(TutorialBase tutorial)
	{
        // Tutorial shows only record a start time under the class name; tutorial complete removes
        // it without reporting a duration.
        string key = tutorial.ClassName;
        if (m_ui_show_time.ContainsKey(key)) { return; }
        m_ui_show_time[key] = Time.time;
    }

    //-------------------------------------------
    private void on_tutorial_step_dismiss_listener(TutorialStepBase step)
    {
        // Only dismissing a long-press-unit step counts as a tutorial battle step here;
        // forced-move completions are tracked by their own listener.
        if (!(step is TutorialStepBattleLongPressUnit)) { return; }

        track_tutorial_battle_step();
    }

    //-------------------------------------------
    private void on_tutorial_complete_listener(TutorialBase tutorial)
    {
        string key = tutorial.ClassName;
        m_ui_show_time.Remove(key);

        // Battle tutorials report only the milestone key plus Complete through track_ppe_event and
        // send no metrics event; other tutorials send a meta StepCompleted with the completed
        // battle tutorial count, and finishing the multiplayer unlock tutorial also sends
        // TutorialsComplete.
        if (tutorial is TutorialBattleBase)
        {
            track_ppe_event(key + "Complete");
            return;
        }
        
        int tutorial_number = MonoBehaviourSingleton<TutorialManager>.Instance.get_num_completed_battle_tutorials();
        
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_FTUE] = key;
        data[DATA_KEY_FTUE_GAMES_COMPLETED] = tutorial_number.ToString();
        GameMetrics.track_event(new MetricEventData("StepCompleted", SUBTYPE_1_FTUE, SUBTYPE_2_META, data));

        if (tutorial is TutorialUnlockedMultiplayer)
        {
            track_ppe_event("TutorialsComplete");
        }
    }

    //-------------------------------------------
    private void on_rate_us_decline_click_listener()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        build_progression_data(data);
        // Rate-us events use the placement alias of the last rate-us interstitial as the tertiary
        // type, with progression data attached.
        GameMetrics.track_event(new MetricEventData("RateUsDecline", SUBTYPE_1_UI, SUBTYPE_2_RATE_US, InternalInterstitialRateUs.LastPlacementAlias, data));
    }

    //-------------------------------------------
    private void on_feedback_click_listener(UIBase ui)
    {
        // Feedback from settings sends a bare ContactUs event, feedback from the rate-us popup
        // sends RateUsFeedback with progression data, and feedback from any other UI sends
        // nothing.
        if (ui is PopupSettings)
        {
            GameMetrics.track_event(new MetricEventData("ContactUs", SUBTYPE_1_FEEDBACK));
        }
        else if (ui is PopupRateUs)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            build_progression_data(data);
            GameMetrics.track_event(new MetricEventData("RateUsFeedback", SUBTYPE_1_UI, SUBTYPE_2_RATE_US, InternalInterstitialRateUs.LastPlacementAlias, data));
        }
    }

    //-------------------------------------------
    private void on_rate_us_rate_click_listener()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        build_progression_data(data);
        
        GameMetrics.track_event(new MetricEventData("RateUsRate", SUBTYPE_1_UI, SUBTYPE_2_RATE_US, InternalInterstitialRateUs.LastPlacementAlias, data));
    }

    //-------------------------------------------
    private void on_socket_ping_listener(PingInfo ping_info)
    {
        // Pings at or above the threshold are reported with the current latency as well as average
        // and max.
        if (ping_info.Latency < SOCKET_LATENCY_THRESHOLD) { return; }

        Dictionary<string, string> data = new Dictionary<string, string>();
        build_latency_data(ping_info, data, true);

        GameMetrics.track_event(new MetricEventData("Lag", SUBTYPE_1_PERFORMANCE, SUBTYPE_2_BATTLE, data));
    }

    //-------------------------------------------
    private void on_feature_info_dismiss_listener(WidgetFeatureInfo widget)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        // Name is the class name of the nearest UIBase found up the widget's hierarchy by
        // NGUITools.FindInParents.
        data[DATA_KEY_NAME] = NGUITools.FindInParents<UIBase>(widget.gameObject).ClassName;
        data[DATA_KEY_TYPE] = EnumCache.FEATURE_INFO_TYPE[widget.FeatureInfoType];
        data[DATA_KEY_TIME] = widget.SecondsShown.ToString();

        GameMetrics.track_event(new MetricEventData("Closed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, SUBTYPE_3_FEATURE_INFO, data));
    }

    //-------------------------------------------
    private void on_game_notification_processed_listener(GameNotificationBase notif)
    {
        // Notifications are only collected here. The first one in a batch starts the coroutine,
        // and later ones in the same frame join the list because the coroutine field is still set.
        m_notifications.Add(notif);
        if (m_notifications_coroutine == null)
        {
            m_notifications_coroutine = StartCoroutine(notifications_coroutine());            
        }
    }

    //-------------------------------------------
    private void on_push_notification_processed_listener(PushNotificationType push_notification_type)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_NAME] = EnumCache.PUSH_NOTIFICATION_TYPE[push_notification_type];
        // VIP expiry pushes also record the premium currency resource name as reward type.
        if (push_notification_type == PushNotificationType.VIPExpired)
        {
            data[DATA_KEY_REWARD_TYPE] = EnumCache.PLAYER_RESOURCE_TYPE[PlayerResourceType.CurrencyPremium];
        }

        GameMetrics.track_event(new MetricEventData("Push", SUBTYPE_1_NOTIFICATION, data));
    }

    //-------------------------------------------
    private void on_incentivized_dismissed_listener(string placement_alias, string placement_id)
    {
        // Only fire a close event if user didn't click through to an offer wall
        if (Main.LastWebRedirectDestination != WebURLType.Invalid) { return; }

        GameMetrics.track_event(new MetricEventData("Dismissed", SUBTYPE_1_UI, SUBTYPE_2_DIALOGS, SUBTYPE_3_OFFER_WALL));
    }

    //-------------------------------------------
    private void on_incentivized_award_points_listener(ref RewardInfo info)
    {
        // Rewards of zero or less are ignored; a substring test on the provider name decides
        // whether points count as an offer wall completion or a video completion.
        if (info.m_reward_amount <= 0) { return; }

        if (info.m_provider_name.Contains("Tapjoy"))
        {
            track_tapjoy_points_awarded(info.m_reward_amount);
        }
        else
        {
            track_video_points_awarded(info.m_reward_amount);
        }
    }

    //-------------------------------------------
    private void on_card_upgrading_listener(CardInventory inventory)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        build_progression_data(data);

        data[DATA_KEY_CARD_NAME] = inventory.Card.BaseID;
        // Level is read from UpgradedCard, while CardName and InCurrentDeck use the inventory's
        // current Card.
        data[DATA_KEY_LEVEL] = inventory.UpgradedCard.Level.ToString();
        data[DATA_KEY_IN_CURRENT_DECK] = Main.DeckManager.ActiveDeck.Cards.Contains(inventory.Card).ToString();

        GameMetrics.track_event(new MetricEventData("CardLevelUp", SUBTYPE_1_PROGRESSION, data));
    }

    //-------------------------------------------
    private void on_chest_card_inventory_update_listener(int amount, ChestDefinition chest, CardInventory inventory, bool is_shop_chest)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
       
        data[DATA_KEY_CARD_NAME]        = inventory.Card.BaseID;
        data[DATA_KEY_CARD_RARITY]      = DATA_VALUE_CARD_RARITY[inventory.Card.Rarity];
        data[DATA_KEY_AMOUNT]           = amount.ToString();

        // Source combines the chest name with a Shop prefix for shop chests: a Gold chest from the
        // shop gives ShopGold, otherwise Gold.
        data[DATA_KEY_SOURCE]           = string.Format(DATA_VALUE_CHEST_TYPE[chest.ChestType], is_shop_chest ? SUBTYPE_3_SHOP : string.Empty);

        data[DATA_KEY_CURRENT_LEVEL]    = inventory.Card.Level.ToString();
        data[DATA_KEY_CURRENT_COPIES]   = inventory.Count.ToString();
        data[DATA_KEY_IN_CURRENT_DECK]  = Main.DeckManager.ActiveDeck.Cards.Contains(inventory.Card).ToString();
        data[DATA_KEY_FIRST_TIME_EARNED]= inventory.IsNew.ToString();
        data[DATA_KEY_CHEST_ARENA]      = chest.Arena.ToString();

        GameMetrics.track_event(new MetricEventData("Received", SUBTYPE_1_CARD, data));
    }

    //-------------------------------------------
    private void on_pending_ranked_chest_added_listener(ChestRanked chest)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
       
        // Earned and timer-started chest events carry only the chest type and arena.
        data[DATA_KEY_CHEST_TYPE]       = string.Format(DATA_VALUE_CHEST_TYPE[chest.ChestType], string.Empty);
        data[DATA_KEY_CHEST_ARENA]      = chest.Arena.ToString();

        GameMetrics.track_event(new MetricEventData("Earned", SUBTYPE_1_CHEST, data));
    }

    //-------------------------------------------
    private void on_chest_open_listener(ChestBase chest, ChestRewardData chest_data)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        build_progression_data(data);

        data[DATA_KEY_CHEST_TYPE]       = string.Format(DATA_VALUE_CHEST_TYPE[chest.ChestType], string.Empty);
        data[DATA_KEY_CHEST_ARENA]      = chest.Arena.ToString();
        
        // Method is GemRushed when the chest timer was skipped and Timed otherwise.
        data[DATA_KEY_METHOD]           = (chest.IsTimerSkipped) ? "GemRushed" : "Timed";

        data[DATA_KEY_SOFT_EARNED]      = chest_data.CurrencySoft.ToString();
        data[DATA_KEY_PREMIUM_EARNED]   = chest_data.CurrencyPremium.ToString();
        string contents = JSONUtility.encode_json(chest_data.CardRewards.Select(x => x.Inventory.Card.BaseID).ToList());
        data[DATA_KEY_CONTENTS]         = contents;
        data[DATA_KEY_CHEST_SLOTS_FULL] = MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull.ToString();

        // For tutorial chests the arena field is overwritten with the count of completed battle
        // tutorials.
        if (chest.IsTutorialChest)
        {
            data[DATA_KEY_CHEST_ARENA] = MonoBehaviourSingleton<TutorialManager>.Instance.get_num_completed_battle_tutorials().ToString();
        }

        GameMetrics.track_event(new MetricEventData("Opened", SUBTYPE_1_CHEST, data));
    }

    //-------------------------------------------
    private void on_chest_ranked_timer_started_listener(ChestRanked chest)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
       
        data[DATA_KEY_CHEST_TYPE]       = string.Format(DATA_VALUE_CHEST_TYPE[chest.ChestType], string.Empty);
        data[DATA_KEY_CHEST_ARENA]      = chest.Arena.ToString();
        track_event(new MetricEventData("TimerStarted", SUBTYPE_1_CHEST, data));
    }

    //-------------------------------------------
    private void track_video_points_awarded(int points)
    {
		// Both award helpers record only the point amount under Amount; they differ only in event
		// name.
		Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_AMOUNT] = points.ToString();
        GameMetrics.track_event(new MetricEventData("VideoCompleted", SUBTYPE_1_FREE_OFFERS, data));
    }

    //-------------------------------------------
    private void track_tapjoy_points_awarded(int points)
    {
		Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_AMOUNT] = points.ToString();
        GameMetrics.track_event(new MetricEventData("OfferWallOfferCompleted", SUBTYPE_1_FREE_OFFERS, data));
    }

    //-------------------------------------------
    private void on_app_invite_completed_listener(List<string> friends, string id)
    {
		// Invite and request events record how many friends were included as Amount.
		Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_AMOUNT] = friends.Count.ToString();
        GameMetrics.track_event(new MetricEventData("InvitesSent", SUBTYPE_1_FACEBOOK, data));
    }

    //-------------------------------------------
    private void on_app_request_completed_listener(List<string> friends, string id)
    {
		Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_AMOUNT] = friends.Count.ToString();
        GameMetrics.track_event(new MetricEventData("RequestSent", SUBTYPE_1_FACEBOOK, data));
    }

    //-------------------------------------------
    private void on_facebook_requests_accepted_listener(int count)
    {
		Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_AMOUNT] = count.ToString();
        GameMetrics.track_event(new MetricEventData("RequestAccepted", SUBTYPE_1_FACEBOOK, data));
    }

    //-------------------------------------------
    private void on_facebook_login_complete_listener()
    {
		Dictionary<string, string> data = new Dictionary<string, string>();
        GameMetrics.track_event(new MetricEventData("LoginComplete", SUBTYPE_1_FACEBOOK, data));
    }

    //-------------------------------------------
    private void on_facebook_logout_complete_listener()
    {
		Dictionary<string, string> data = new Dictionary<string, string>();
        GameMetrics.track_event(new MetricEventData("LogoutComplete", SUBTYPE_1_FACEBOOK, data));
    }

    //-------------------------------------------
    private void on_game_social_login_complete_listener()
    {
        // Platform social sign-in, sign-out and achievements events use the Game Center subtype on
        // iOS and the Google Play Games subtype elsewhere.
        GameMetrics.track_event(new MetricEventData("SignedIn", SUBTYPE_1_GAMEPLAY, (Platforms.IsiOS) ? SUBTYPE_2_GAME_CENTER : SUBTYPE_2_GOOGLE_PLAY_GAMES));
    }

    //-------------------------------------------
    private void on_game_social_logout_complete_listener()
    {
        GameMetrics.track_event(new MetricEventData("SignedOut", SUBTYPE_1_GAMEPLAY, (Platforms.IsiOS) ? SUBTYPE_2_GAME_CENTER : SUBTYPE_2_GOOGLE_PLAY_GAMES));
    }

    //-------------------------------------------
    private void on_game_social_achievements_click_listener()
    {
        GameMetrics.track_event(new MetricEventData("Pressed", SUBTYPE_1_UI, (Platforms.IsiOS) ? SUBTYPE_2_GAME_CENTER : SUBTYPE_2_GOOGLE_PLAY_GAMES, SUBTYPE_3_ACHIEVEMENTS));
    }

    //-------------------------------------------
    private void on_load_game_state_finished_listener(bool success)
    {
		// Success sends a bare SaveFileLoaded; failure sends SaveFileLoadFailed, with Errors
		// holding each exporter error on its own line only when there are any.
		if (success)
		{
			GameMetrics.track_event(new MetricEventData("SaveFileLoaded", SUBTYPE_1_PERFORMANCE));
		}
		else
		{
			Dictionary<string, string> data = null;
			int errors_length = SaveStateExporter.Errors.Count;
			if (errors_length > 0)
			{
				StringBuilder error_message = new StringBuilder();
				for (int i = 0; i < errors_length; i++)
				{
					error_message.AppendLine(SaveStateExporter.Errors[i]);
				}
	
				data = new Dictionary<string, string>();
				data[DATA_KEY_ERRORS] = error_message.ToString();
			}
			GameMetrics.track_event(new MetricEventData("SaveFileLoadFailed", SUBTYPE_1_PERFORMANCE, data));
		}
    }

    //-------------------------------------------
    private void on_save_game_state_listener(bool success)
    {
		// Save events always record the account and load flags, and exporter errors are attached
		// for both success and failure whenever the list is non-empty.
		Dictionary<string, string> data = new Dictionary<string, string>();
		data[DATA_KEY_IS_ACCOUNT_CREATED] = BOOL_NAME[Main.MetaGamePlayer.IsGCAccountCreated];
		data[DATA_KEY_IS_SAVE_FILE_LOADED] = BOOL_NAME[SaveSystem.IsDataLoaded];
		
		int errors_length = SaveStateExporter.Errors.Count;
		if (errors_length > 0)
		{
			StringBuilder error_message = new StringBuilder();
			for (int i = 0; i < errors_length; i++)
			{
				error_message.AppendLine(SaveStateExporter.Errors[i]);
			}
	
			data[DATA_KEY_ERRORS] = error_message.ToString();
		}

        GameMetrics.track_event(new MetricEventData((success) ? "SaveFileWritten" : "SaveFileWriteFailed", SUBTYPE_1_PERFORMANCE, data));
    }

    //-------------------------------------------
    private void on_server_data_load_begin_listener()
    {
        // The load start time is kept so on_server_data_loaded_listener can report the duration.
        m_server_data_load_begin_time = Main.CurrentTime;

		Dictionary<string, string> data = new Dictionary<string, string>();
		data[DATA_KEY_IS_ACCOUNT_CREATED] = BOOL_NAME[Main.MetaGamePlayer.IsGCAccountCreated];
        data[DATA_KEY_IS_SAVE_FILE_LOADED] = BOOL_NAME[SaveSystem.IsDataLoaded];

		GameMetrics.track_event(new MetricEventData("ServerDataLoadBegin", SUBTYPE_1_PERFORMANCE, data));
	}

    //-------------------------------------------
    private void on_server_data_loaded_listener(bool success)
    {
        // Duration is the raw difference formatted with the default double ToString, not rounded
        // up like the battle load time.
        double load_time = Main.CurrentTime - m_server_data_load_begin_time;

		Dictionary<string, string> data = new Dictionary<string, string>();
		data[DATA_KEY_IS_ACCOUNT_CREATED] = BOOL_NAME[Main.MetaGamePlayer.IsGCAccountCreated];
		data[DATA_KEY_IS_SAVE_FILE_LOADED] = BOOL_NAME[SaveSystem.IsDataLoaded];
		data[DATA_KEY_TIME] = load_time.ToString();
        
        GameMetrics.track_event(new MetricEventData((success) ? "ServerDataLoadComplete" : "ServerDataLoadFailed", SUBTYPE_1_PERFORMANCE, data));
    }

    //-------------------------------------------
    private void on_advertiser_id_obtained_listener(string id)
    {
        // The flag is set after Metrics.initialize and before flushing; if it were still false,
        // each replayed event would be queued again and the flush loop would never end.
        Metrics.initialize(id, Main.IsFirstSession, Debug.isDebugBuild);
        s_metrics_initialized = true;
        send_queued_events();
    }

	//-------------------------------------------
	private void on_leanplum_user_id_set_listener(string user_id)
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
		// Records the user ID itself as Name, together with the account and load flags.
		data[DATA_KEY_NAME] = user_id;
		data[DATA_KEY_IS_ACCOUNT_CREATED] = BOOL_NAME[Main.MetaGamePlayer.IsGCAccountCreated];
		data[DATA_KEY_IS_SAVE_FILE_LOADED] = BOOL_NAME[SaveSystem.IsDataLoaded];

		GameMetrics.track_event(new MetricEventData("LeanPlumUserIDSet", SUBTYPE_1_PERFORMANCE, data));
	}

	//-------------------------------------------
	private void on_player_account_created_listener()
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
		
		data[DATA_KEY_IS_SAVE_FILE_LOADED] = BOOL_NAME[SaveSystem.IsDataLoaded];


		GameMetrics.track_event(new MetricEventData("AccountCreated", SUBTYPE_1_PERFORMANCE, data));
	}

    //-------------------------------------------
    private void on_new_session_listener(int session)
    {
        // Updates the global session number first set in setup_global_data.
        Metrics.add_global_event_data(DATA_KEY_LIFETIME_SESSION_NUMBER, session.ToString());
    }

    //-------------------------------------------
    private void on_version_override_set_listener(string old_version, string new_version)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data[DATA_KEY_OLD_VERSION] = old_version;
        data[DATA_KEY_NEW_VERSION] = new_version;
        
        GameMetrics.track_event(new MetricEventData("VersionOverridden", SUBTYPE_1_PERFORMANCE, data));
    }

    //-------------------------------------------
    private void send_queued_events()
    {
        // Replays queued events in arrival order through track_event, which now stamps summary
        // fields on each and sends it.
        if (!s_metrics_initialized) { return; }

        while (s_event_queue.Count > 0)
        {
            track_event(s_event_queue.Dequeue());
        }
    }
    
    //-------------------------------------------
    /// Let AppsFlyer know that the user has reached @event_id
    private void track_ppe_event(string event_id)
    {
        // Milestones are dropped, not queued, when the device is offline or the game runs in the
        // editor.
        if (!NetworkStateManager.isConnected || Application.isEditor) { return; }
        AppsFlyer.track_event(event_id);
    }
    
    //-------------------------------------------
    private void Awake()
    {
		// Registers this component as the singleton instance from Awake onward, so
		// MonoBehaviourSingleton<GameMetrics>.Instance refers to it.
		MonoBehaviourSingleton<GameMetrics>.Instance = this;
    }
}
