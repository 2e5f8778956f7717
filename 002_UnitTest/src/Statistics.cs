using System;
using System.Collections.Generic;

/// <summary>
/// Simple statistics tracker stored in Save System.
/// </summary>
public static class Statistics
{
    /// <summary>
    /// Save keys.
    /// </summary>
    public const string SAVE_KEY_VERSION = "Statistics::Version";
    /// <summary>
    /// Stored under SAVE_KEY_VERSION by patch(). Raising it without adding a matching branch in
    /// patch() skips no migration, but saves written before the bump are then treated as current.
    /// </summary>
    public const int VERSION = 1;
    private const string SAVE_KEY_NUM_ACQUIRED_OFFERWALL_THIS_LEVEL = "Statistics::NumAcquiredOfferwallThisLevel";
    private const string SAVE_KEY_NUM_BATTLES_PLAYED = "Statistics::NumBattlesPlayed";
    private const string SAVE_KEY_NUM_BATTLES_PLAYED_THIS_LEVEL = "Statistics::NumBattlesPlayedThisLevel";
    private const string SAVE_KEY_NUM_BATTLES_WON = "Statistics::NumBattlesWon";
    private const string SAVE_KEY_NUM_BATTLES_WON_THIS_LEVEL = "Statistics::NumBattlesWonThisLevel";
    private const string SAVE_KEY_NUM_CARDS_UNLOCKED = "Statistics::NumCardsUnlocked";
    private const string SAVE_KEY_NUM_CARDS_UNLOCKED_THIS_LEVEL = "Statistics::NumCardsUnlockedThisLevel";
    private const string SAVE_KEY_NUM_CARDS_UPGRADED = "Statistics::NumCardsUpgraded";
    private const string SAVE_KEY_NUM_CARDS_UPGRADED_THIS_LEVEL = "Statistics::NumCardsUpgradedThisLevel";
    private const string SAVE_KEY_NUM_DAILY_GIFT_COLLECTED = "Statistics::NumDailyGiftCollected";
    private const string SAVE_KEY_NUM_OFFER_WALL_COMPLETED = "Statistics::NumOfferWallCompleted";
    private const string SAVE_KEY_NUM_OFFER_WALL_COMPLETED_THIS_LEVEL = "Statistics::NumOfferWallCompletedThisLevel";
    private const string SAVE_KEY_NUM_REWARD_CRATES = "Statistics::NumRewardCrates";
    private const string SAVE_KEY_NUM_VIDEOS_COMPLETED = "Statistics::NumVideosCompleted";
    private const string SAVE_KEY_NUM_VIDEOS_COMPLETED_THIS_LEVEL = "Statistics::NumVideosCompletedThisLevel";
    private const string SAVE_KEY_OFFER_WALL_CURRENCY_PREMIUM = "Statistics::OfferWallCurrencyPremium";
    public static Dictionary<PlayerResourceType, string> SAVE_KEY_PLAYER_RESOURCE_ACQUIRED;
    private static Dictionary<PlayerResourceType, string> SAVE_KEY_PLAYER_RESOURCE_MAX_AMOUNT;
    private static Dictionary<PlayerResourceType, string> SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL;
    private static Dictionary<PlayerResourceType, string> SAVE_KEY_PLAYER_RESOURCE_SPENT;
    private static Dictionary<PlayerResourceType, string> SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL;

    /// <summary>
    /// Gets the number of battles played in the current level.
    /// </summary>
    /// <value>The number of battles played in the current level.</value>
    public static int NumBattlesPlayedThisLevel
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_BATTLES_PLAYED_THIS_LEVEL);
        }
    } // NumBattlesPlayedThisLevel

    /// <summary>
    /// Gets the number of battles won in the current level.
    /// </summary>
    /// <value>The number of battles won in the current level.</value>
    public static int NumBattlesWonThisLevel
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_BATTLES_WON_THIS_LEVEL);
        }
    } // NumBattlesWonThisLevel

    /// <summary>
    /// Gets the number of cards upgraded in the app lifetime.
    /// </summary>
    /// <value>The number of cards upgraded in the app lifetime.</value>
    public static int NumCardsUpgraded
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_CARDS_UPGRADED);
        }
    } // NumCardsUpgraded

    /// <summary>
    /// Gets the number of cards upgraded in the current level.
    /// </summary>
    /// <value>The number of cards upgraded in the current level.</value>
    public static int NumCardsUpgradedThisLevel
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_CARDS_UPGRADED_THIS_LEVEL);
        }
    } // NumCardsUpgradedThisLevel

    /// <summary>
    /// Gets the number of cards unlocked in the current level.
    /// </summary>
    /// <value>The number of cards unlocked in the current level.</value>
    public static int NumCardsUnlockedThisLevel
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_CARDS_UNLOCKED_THIS_LEVEL);
        }
    } // NumCardsUnlockedThisLevel

    /// <summary>
    /// Gets the number of times the Daily Gift has been collected in the app lifetime.
    /// </summary>
    /// <value>The number of times the Daily Gift has been collected in the app lifetime.</value>
    public static int NumDailyGiftCollected
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_DAILY_GIFT_COLLECTED);
        }
    } // NumDailyGiftCollected

    /// <summary>
    /// Gets the number of offer walls completed in the app lifeime.
    /// </summary>
    /// <value>The number of offer walls completed in the app lifeime.</value>
    public static int NumOfferwallsCompleted
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_OFFER_WALL_COMPLETED);
        }
    } // NumOfferwallsCompleted

    /// <summary>
    /// Gets the number of reward crates that have been acquired in the app lifetime.
    /// </summary>
    /// <value>The number of reward crates that have been acquired in the app lifetime.</value>
    public static int NumRewardCrates
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_REWARD_CRATES);
        }
    } // NumRewardCrates

    /// <summary>
    /// Gets the number of offer walls comleted in the current level.
    /// </summary>
    /// <value>The number of offer walls completed in the current level.</value>
    public static int NumOfferwallsCompletedThisLevel
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_OFFER_WALL_COMPLETED_THIS_LEVEL);
        }
    } // NumOfferwallsCompletedThisLevel

    /// <summary>
    /// Gets the number of resources acquired in the current level through an offer wall.
    /// </summary>
    /// <value>The number of resources acquired in the current level through an offer wall.</value>
    public static int NumAcquiredOfferwallThisLevel
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_ACQUIRED_OFFERWALL_THIS_LEVEL);
        }
    } // NumAcquiredOfferwallThisLevel

    /// <summary>
    /// Gets the number of ad videos completed in the app lifetime.
    /// </summary>
    /// <value>The number of ad videos completed in the app lifetime.</value>
    public static int NumVideosCompleted
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_VIDEOS_COMPLETED);
        }
    } // NumVideosCompleted

    /// <summary>
    /// Gets the number of ad videos completed in the current level.
    /// </summary>
    /// <value>The number of ad videos completed in the current level.</value>
    public static int NumVideosCompletedThisLevel
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_VIDEOS_COMPLETED_THIS_LEVEL);
        }
    } // NumVideosCompletedThisLevel

    /// <summary>
    /// Gets the amount of premium currency acquired from the offer wall in the app lifetime.
    /// </summary>
    /// <value>The amount of premium currency acquired from the offer wall in the app lifetime.</value>
    public static int OfferWallCurrencyPremium
    {
        get { return SaveSystem.get_int(SAVE_KEY_OFFER_WALL_CURRENCY_PREMIUM); }
    } // OfferWallCurrencyPremium

    /// <summary>
    /// One-time initialization.
    /// </summary>
    public static void setup()
    {
        // These handlers are added, never removed. Calling setup() twice would double every count.
        AdSystem.OnRewardGrantedEvent += on_incentivized_award_points_listener;
        BattleManager.on_battle_rewards_available_event += on_battle_rewards_available_listener;
        CardManager.on_card_inventory_update_finished_event += on_card_inventory_update_finished_listener;
        CardManager.on_card_upgrade_start_event += on_card_upgrade_start_listener;
        PlayerResourceManager.on_player_level_up_event += on_player_level_up_listener;
        PlayerResource.on_resource_changed_event += on_player_resource_changed_listener;
        Reward.on_reward_claim_event += on_reward_claim_listener;
        // patch() must run after the static constructor has filled the key dictionaries, which the
        // runtime guarantees before any static member is used.
        patch();
    } // setup

    /// <summary>
    /// Reloads any changed data.
    /// </summary>
    public static void load()
    {
        // Runs the version check again after the save data is reloaded, since a loaded save may
        // still be at version 0.
        patch();
    } // load()

    /// <summary>
    /// Gets a statistic value.
    /// </summary>
    /// <returns>The statistic value.</returns>
    /// <param name="statistic_type">Statistic type.</param>
    public static int get_statistic(StatisticType statistic_type)
    {
        switch (statistic_type)
        {
            case StatisticType.AcquiredCurrencyPremium:
                return get_num_acquired(PlayerResourceType.CurrencyPremium);
            case StatisticType.AcquiredCurrencySoft:
                return get_num_acquired(PlayerResourceType.CurrencySoft);
            case StatisticType.SpentCurrencyPremium:
                return get_num_spent(PlayerResourceType.CurrencyPremium);
            case StatisticType.SpentCurrencySoft:
                return get_num_spent(PlayerResourceType.CurrencySoft);
            case StatisticType.CurrentCurrencyPremium:
                // This is the live balance, not a saved statistic, so it needs the
                // PlayerResourceManager instance to exist.
                return MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencyPremium);
            case StatisticType.CurrentCurrencySoft:
                return MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencySoft);
            case StatisticType.MaxCurrencyPremium:
                return get_max_amount(PlayerResourceType.CurrencyPremium);
            case StatisticType.MaxCurrencySoft:
                return get_max_amount(PlayerResourceType.CurrencySoft);
            default:
                // Any statistic type not listed here reads as 0 rather than failing.
                return 0;
        }
    } // get_statistic()

    /// <summary>
    /// Gets the most concurrent amount of a player resource type for the user in the app lifetime.
    /// </summary>
    /// <returns>The amount.</returns>
    /// <param name="resource_type">Resource type.</param>
    public static int get_max_amount(PlayerResourceType resource_type)
    {
        // The indexer throws for a resource type missing from the dictionary. The maps in the
        // static constructor therefore need an entry for every PlayerResourceType that can reach
        // here.
        return SaveSystem.get_int(SAVE_KEY_PLAYER_RESOURCE_MAX_AMOUNT[resource_type]);
    } // get_max_amount()

    /// <summary>
    /// Gets the amount of a player resource type acquired by the user in the app lifetime.
    /// </summary>
    /// <returns>The acquired amount.</returns>
    /// <param name="resource_type">Resource type.</param>
    public static int get_num_acquired(PlayerResourceType resource_type)
    {
        return SaveSystem.get_int(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED[resource_type]);
    } // get_num_acquired()

    /// <summary>
    /// Gets the amount of a player resource type acquired by the user in the current level.
    /// </summary>
    /// <returns>The acquired amount.</returns>
    /// <param name="resource_type">Resource type.</param>
    public static int get_num_acquired_this_level(PlayerResourceType resource_type)
    {
        return SaveSystem.get_int(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL[resource_type]);
    } // get_num_acquired_this_level

    /// <summary>
    /// Gets the amount of a player resource type spent by the user in the app lifetime.
    /// </summary>
    /// <returns>The spent amount.</returns>
    /// <param name="resource_type">Resource type.</param>
    public static int get_num_spent(PlayerResourceType resource_type)
    {
        return SaveSystem.get_int(SAVE_KEY_PLAYER_RESOURCE_SPENT[resource_type]);
    } // get_num_spent()

    /// <summary>
    /// Gets the amount of a player resource type spent by the user in the current level.
    /// </summary>
    /// <returns>The spent amount.</returns>
    /// <param name="resource_type">Resource type.</param>
    public static int get_num_spent_this_level(PlayerResourceType resource_type)
    {
        return SaveSystem.get_int(SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL[resource_type]);
    } // get_num_spent_this_level()

    /// <summary>
    /// Patch data from previous versions.
    /// </summary>
    private static void patch()
    {
        int file_version = SaveSystem.get_int(SAVE_KEY_VERSION);
        // A save without the version key reads as 0 here, so a fresh install also takes this
        // branch. That is harmless because every key deleted is still empty.
        if (file_version == 0)
        {
            // Some stats are lifetime stats, others are level stats. As of Version 0 of this system, these stats
            // were not kept separate. Delete all the lifetime keys that should exist. Even though the data in these
            // keys is actually per-level, we don't have enough info to migrate it, so we have to lose it. Delete
            // relevant per-level keys as well, which we know exist (because they are actually per-level).
            reset_level_stats();
            // Only the lifetime acquired keys are cleared. Spent, max and count keys are kept as
            // they were written by version 0.
            foreach (KeyValuePair<PlayerResourceType, string> pair in SAVE_KEY_PLAYER_RESOURCE_ACQUIRED)
            {
                SaveSystem.delete_key(pair.Value, SaveKeyType.Other);
            }
        }
        // Written on every call, so setup() and load() can both call patch() and the migration
        // runs at most once per save.
        SaveSystem.set_int(SAVE_KEY_VERSION, VERSION);
    } // patch()

    /// <summary>
    /// Resets all statistics that reset on level up.
    /// </summary>
    private static void reset_level_stats()
    {
        // Keys for VIP, VIPTime and Invalid are not cleared, so their per-level values keep
        // growing across levels.
        SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL[PlayerResourceType.CurrencyPremium], SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL[PlayerResourceType.CurrencySoft], SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL[PlayerResourceType.Trophy], SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL[PlayerResourceType.XP], SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL[PlayerResourceType.CurrencyPremium], SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL[PlayerResourceType.CurrencySoft], SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL[PlayerResourceType.Trophy], SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL[PlayerResourceType.XP], SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_NUM_OFFER_WALL_COMPLETED_THIS_LEVEL, SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_NUM_VIDEOS_COMPLETED_THIS_LEVEL, SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_NUM_ACQUIRED_OFFERWALL_THIS_LEVEL, SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_NUM_BATTLES_PLAYED_THIS_LEVEL, SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_NUM_BATTLES_WON_THIS_LEVEL, SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_NUM_CARDS_UNLOCKED_THIS_LEVEL, SaveKeyType.Other);
        SaveSystem.delete_key(SAVE_KEY_NUM_CARDS_UPGRADED_THIS_LEVEL, SaveKeyType.Other);
    } // reset_level_stats()

    /// <summary>
    /// Listens for an event that battle rewards are available, counting battles played and won in the current level.
    /// </summary>
    /// <param name="rewards">Battle rewards.</param>
    private static void on_battle_rewards_available_listener(BattleRewards rewards)
    {
        // Every rewards event counts as one battle played. Only a Win result also counts as won.
        increment_value(SAVE_KEY_NUM_BATTLES_PLAYED_THIS_LEVEL);
        if (rewards.Result == BattleResult.Win)
        {
            increment_value(SAVE_KEY_NUM_BATTLES_WON_THIS_LEVEL);
        }
    } // on_battle_rewards_available_listener()

    /// <summary>
    /// Listens for an event when the card inventory has been updated. Initial inventory is initialized with all starter
    /// cards.
    /// </summary>
    /// <param name="num_new_cards">Number of newly unlocked cards.</param>
    private static void on_card_inventory_update_finished_listener(int num_new_cards)
    {
        // num_new_cards is added as given. A zero adds nothing, and a negative value would lower
        // both counts.
        increment_value(SAVE_KEY_NUM_CARDS_UNLOCKED, num_new_cards);
        increment_value(SAVE_KEY_NUM_CARDS_UNLOCKED_THIS_LEVEL, num_new_cards);
    } // on_card_inventory_update_finished_listener()

    /// <summary>
    /// Listens for an event to update that a card upgrade has started.
    /// </summary>
    private static void on_card_upgrade_start_listener()
    {
        // Counted when the upgrade starts, not when it finishes.
        increment_value(SAVE_KEY_NUM_CARDS_UPGRADED);
        increment_value(SAVE_KEY_NUM_CARDS_UPGRADED_THIS_LEVEL);
    } // on_card_upgrade_start_listener()

    /// <summary>
    /// Listens for an ad system event to award reward points for watching an incentivized ad or taking an offer.
    /// </summary>
    /// <param name="info">Info.</param>
    private static void on_incentivized_award_points_listener(ref RewardInfo info)
    {
        // Rewards of zero or less are ignored, so failed or empty grants are not counted.
        if (info.m_reward_amount <= 0)
        {
            return;
        }
        // Any provider name containing this text counts as an offer wall. Every other provider
        // counts as a video. The check is case-sensitive.
        if (info.m_provider_name.Contains("Tapjoy"))
        {
            increment_value(SAVE_KEY_NUM_OFFER_WALL_COMPLETED);
            increment_value(SAVE_KEY_NUM_OFFER_WALL_COMPLETED_THIS_LEVEL);
        }
        else
        {
            increment_value(SAVE_KEY_NUM_VIDEOS_COMPLETED);
            increment_value(SAVE_KEY_NUM_VIDEOS_COMPLETED_THIS_LEVEL);
        }
    } // on_incentivized_award_points_listener()

    /// <summary>
    /// Listens for an event that the player character has been set to a new level.
    /// </summary>
    /// <param name="data">Data relating to the new player character level.</param>
    private static void on_player_level_up_listener(PlayerUpgradingData data)
    {
        // Level-scoped counters restart at 0 on level up. Lifetime counters and maxima are
        // untouched.
        reset_level_stats();
    } // on_player_level_up_listener()

    /// <summary>
    /// Listens for an event indicating that a player resource (e.g. trophies) has been changed.
    /// </summary>
    /// <param name="player_resource">Player resource object that contains the resource type that was changed</param>
    /// <param name="delta">Amount that the player resource was changed by</param>
    /// <param name="source">What caused the player resource to change</param>
    private static void on_player_resource_changed_listener(PlayerResource player_resource, int delta, PlayerResourceSource source)
    {
        // Amounts set while resources are being set up are neither acquired nor spent, so loading
        // a balance doesn't inflate the totals.
        if (source == PlayerResourceSource.Setup)
        {
            return;
        }
        if (delta > 0)
        {
            increment_value(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED[player_resource.PlayerResourceType], delta);
            increment_value(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL[player_resource.PlayerResourceType], delta);
            if (player_resource.PlayerResourceType == PlayerResourceType.CurrencyPremium &&
                source == PlayerResourceSource.AdOfferWall)
            {
                increment_value(SAVE_KEY_OFFER_WALL_CURRENCY_PREMIUM, delta);
            }
            // The peak is checked only on gains, since a loss can never raise it. It compares
            // against the amount after the change.
            if (player_resource.Amount > get_max_amount(player_resource.PlayerResourceType))
            {
                SaveSystem.set_int(SAVE_KEY_PLAYER_RESOURCE_MAX_AMOUNT[player_resource.PlayerResourceType], player_resource.Amount);
            }
        }
        else if (delta < 0)
        {
            // Spending is stored as a positive number. For example, a delta of -50 adds 50 to both
            // spent keys.
            increment_value(SAVE_KEY_PLAYER_RESOURCE_SPENT[player_resource.PlayerResourceType], -delta);
            increment_value(SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL[player_resource.PlayerResourceType], -delta);
        }
        if (source == PlayerResourceSource.AdOfferWall)
        {
            // This runs for any sign of delta, so an offer-wall change of -20 lowers this level
            // count by 20. It is also not limited to premium currency.
            increment_value(SAVE_KEY_NUM_ACQUIRED_OFFERWALL_THIS_LEVEL, delta);
        }
    } // on_player_resource_changed_listener()

    /// <summary>
    /// Listens for an event to claim a reward.
    /// </summary>
    /// <param name="reward">Reward.</param>
    private static void on_reward_claim_listener(Reward reward)
    {
        increment_value(SAVE_KEY_NUM_REWARD_CRATES);
    } // on_reward_claim_listener()

    /// <summary>
    /// Increment the value of a numeric save key.
    /// </summary>
    /// <param name="save_key">Save key.</param>
    /// <param name="delta">Change.</param>
    private static void increment_value(string save_key, int delta = 1)
    {
        // Reads and writes the value in two steps with no overflow check. A missing key counts as
        // 0.
        SaveSystem.set_int(save_key, SaveSystem.get_int(save_key) + delta);
    } // increment_value

    /// <summary>
    /// Static initializer.
    /// </summary>
    static Statistics()
    {
        // Every resource type, Invalid included, has an entry in each map, so indexing by a
        // resource's type does not throw.
        SAVE_KEY_PLAYER_RESOURCE_ACQUIRED = new Dictionary<PlayerResourceType, string>
        {
            { PlayerResourceType.Invalid, "Statistics::AcquiredPlayerResourceTypeInvalid" },
            { PlayerResourceType.CurrencyPremium, "Statistics::AcquiredCurrencyPremium" },
            { PlayerResourceType.CurrencySoft, "Statistics::AcquiredCurrencySoft" },
            { PlayerResourceType.Trophy, "Statistics::AcquiredTrophies" },
            { PlayerResourceType.VIP, "Statistics::AcquiredVIP" },
            { PlayerResourceType.VIPTime, "Statistics::AcquiredVIPTime" },
            { PlayerResourceType.XP, "XP" }
        };
        SAVE_KEY_PLAYER_RESOURCE_MAX_AMOUNT = new Dictionary<PlayerResourceType, string>
        {
            { PlayerResourceType.Invalid, "Statistics::MaxPlayerResourceTypeInvalid" },
            { PlayerResourceType.CurrencyPremium, "Statistics::MaxCurrencyPremium" },
            { PlayerResourceType.CurrencySoft, "Statistics::MaxCurrencySoft" },
            { PlayerResourceType.Trophy, "Statistics::MaxTrophies" },
            { PlayerResourceType.VIP, "Statistics::VIP" },
            { PlayerResourceType.VIPTime, "Statistics::VIPTime" },
            { PlayerResourceType.XP, "Statistics::XP" }
        };
        SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL = new Dictionary<PlayerResourceType, string>
        {
            { PlayerResourceType.Invalid, "Statistics::AcquiredLevelPlayerResourceTypeInvalid" },
            { PlayerResourceType.CurrencyPremium, "Statistics::AcquiredLevelCurrencyPremium" },
            { PlayerResourceType.CurrencySoft, "Statistics::AcquiredLevelCurrencySoft" },
            { PlayerResourceType.Trophy, "Statistics::AcquiredLevelTrophies" },
            { PlayerResourceType.VIP, "Statistics::AcquiredLevelVIP" },
            { PlayerResourceType.VIPTime, "Statistics::AcquiredLevelVIPTime" },
            { PlayerResourceType.XP, "Statistics::AcquiredXP" }
        };
        SAVE_KEY_PLAYER_RESOURCE_SPENT = new Dictionary<PlayerResourceType, string>
        {
            { PlayerResourceType.Invalid, "Statistics::SpentPlayerResourceTypeInvalid" },
            { PlayerResourceType.CurrencyPremium, "Statistics::SpentCurrencyPremium" },
            { PlayerResourceType.CurrencySoft, "Statistics::SpentCurrencySoft" },
            { PlayerResourceType.Trophy, "Statistics::SpentTrophies" },
            { PlayerResourceType.VIP, "Statistics::SpentVIP" },
            { PlayerResourceType.VIPTime, "Statistics::SpentVIPTime" },
            { PlayerResourceType.XP, "Statistics::SpentXP" }
        };
        SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL = new Dictionary<PlayerResourceType, string>
        {
            { PlayerResourceType.Invalid, "Statistics::SpentLevelPlayerResourceTypeInvalid" },
            { PlayerResourceType.CurrencyPremium, "Statistics::SpentLevelCurrencyPremium" },
            { PlayerResourceType.CurrencySoft, "Statistics::SpentLevelCurrencySoft" },
            { PlayerResourceType.Trophy, "Statistics::SpentLevelTrophies" },
            { PlayerResourceType.VIP, "Statistics::SpentLevelVIP" },
            { PlayerResourceType.VIPTime, "Statistics::SpentLevelVIPTime" },
            { PlayerResourceType.XP, "Statistics::SpentLevelXP" }
        };
    } // Statistics
} // Statistics
