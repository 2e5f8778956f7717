using System;
using System.Collections;
using System.Collections.Generic;

/// \brief chest model. base class for all chests
public abstract class ChestBase
{
    public static event Action<ChestBase, ChestRewardData> on_chest_open_event;

    public const string GAME_OBJECT_NAME = "Chest";
    public const string KEY_ARENA = "arena";
    public const string KEY_CARD_INVENTORY = "card_inventory";
    public const string KEY_CATEGORY = "category";
    public const string KEY_CHEST = "chest";
    public const string KEY_CHEST_ID = "chest_id";
    public const string KEY_INDEX = "index";
    public const string KEY_ITEMS = "items";
    public const string KEY_TIMER = "timer";
    public const string KEY_TYPE = "type";
    private const string KEY_DISPLAY_AT = "display_at";
    private const string KEY_OPENS_AT = "opens_at";
    private const string SLOT_PREFIX = "slot";

    /// <summary>
    /// The chest tier.  Constant, maps to a server string and display name.
    /// </summary>
    public static readonly Dictionary<string, ChestType> CHEST_TYPES = new Dictionary<string, ChestType>
    {
        {"free", ChestType.Free},
        {"quest", ChestType.Quest},
        {"silver", ChestType.Silver},
        {"silver+", ChestType.SilverPlus},
        {"gold", ChestType.Gold},
        {"gold+", ChestType.GoldPlus},
        {"giant", ChestType.Giant},
        {"giant+", ChestType.GiantPlus},
        {"mythic", ChestType.Mythic},
        {"mythic+", ChestType.MythicPlus},
        {"diamond", ChestType.Diamond},
        {"diamond+", ChestType.DiamondPlus},
        {"tutorial_1", ChestType.Tutorial01},
        {"tutorial_2", ChestType.Tutorial02},
        {"tutorial_3", ChestType.Tutorial03},
        {"tutorial_4", ChestType.Tutorial04},
        {"tutorial_5", ChestType.Tutorial05},
        {"tutorial_6", ChestType.Tutorial06}
    };

    public static readonly Dictionary<ChestType, string> CHEST_TYPE_STRINGS = DictHelper.transpose(CHEST_TYPES);

    protected double? m_time_unlock_device;
    protected double? m_time_unlock_server;    // !!!Do not touch this except in open, apply data, and debug functions.

    public int Arena { get; private set; }
    public string Category { get; private set; }
    public string ChestID { get; private set; }
    public ChestType ChestType { get; private set; }
    public string ChestTypeServerString { get; private set; }
    public ChestDefinition Definition { get; private set; }
    public string Index { get; private set; }
    public bool IsTimerSkipped { get; private set; }
    public int SlotNumber { get; private set; }
    public string Type { get; private set; }

    /// <summary>
    /// Will always have a server locked time.  If the server locked time is &lt; 0, then it is locked from absolute zero, i.e. forever.
    /// </summary>
    public virtual bool IsLocked { get { return !m_time_unlock_server.HasValue || UnlockSecondsRemaining > 0; } }
    public string DisplayName { get { return Definition.DisplayName; } }

    /// <summary>
    /// Indicates if the chest is currently unlocking (i.e: A player is in the process of opening this)
    /// </summary>
    public bool IsUnlocking { get { return m_time_unlock_server.HasValue && UnlockSecondsRemaining > 0; } }
    public double? TimeUnlock
    {
        get
        {
            if (!m_time_unlock_server.HasValue)
            {
                return null;
            }

            var time_device = m_time_unlock_device.HasValue ? m_time_unlock_device.Value : 0;
            var time_server = m_time_unlock_server.Value;
            // The later of the device and server times wins, so a device estimate can only push
            // the unlock later, never sooner.
            return Math.Max(time_device, time_server);
        }
    }
    public double UnlockSecondsRemaining
    {
        get
        {
            var time_ulock = TimeUnlock;
            // With no unlock time, the chest's full unlock duration is reported. Example: unlock
            // at 1000 with the current time at 940 leaves 60 seconds.
            return time_ulock.HasValue ? time_ulock.Value - Main.CurrentTime : Definition.UnlockDuration;
        }
    }

    // convenience getters
    public bool IsLargeChest
    {
        get
        {
            switch (ChestType)
            {
                case ChestType.Giant:
                case ChestType.GiantPlus:
                case ChestType.Mythic:
                case ChestType.MythicPlus:
                case ChestType.Diamond:
                case ChestType.DiamondPlus:
                    return true;

                default:
                    return false;
            }
        }
    }

    public bool IsTutorialChest
    {
        get
        {
            switch (ChestType)
            {
                case ChestType.Tutorial01:
                case ChestType.Tutorial02:
                case ChestType.Tutorial03:
                case ChestType.Tutorial04:
                case ChestType.Tutorial05:
                case ChestType.Tutorial06:
                    return true;

                default:
                    return false;
            }
        }
    }

    #region Call Server
    /// \brief  applies Data which creates a chest. The data is received from the server on GetPlayerData. It builds a new model.

    /// <param name='data'>`IDictionary, required` : The  data to apply</param>

    /// <returns>bool</returns>
    ///  \sa RequestChestGetList
    public virtual bool apply_data(IDictionary data)
    {
        // Every listed key must be present even where its value is later ignored; otherwise
        // nothing is applied.
        if ((data == null) || !DictHelper.contains_all_keys(data, KEY_ARENA, KEY_CATEGORY, KEY_CHEST_ID, KEY_DISPLAY_AT, KEY_OPENS_AT, KEY_TYPE))
        {
            return false;
        }

        var chest_id = data[KEY_CHEST_ID] as string;
        if (string.IsNullOrEmpty(chest_id))
        {
            return false;
        }
        else if (string.IsNullOrEmpty(ChestID))
        {
            ChestID = chest_id;
        }
        else if (ChestID != chest_id)
        {
            return false;
        }

        // chest tier (i.e: silver/gold/legendary)
        ChestTypeServerString = data[KEY_TYPE] as string;

		// If the type key is empty, the type is read from "chests" instead.
		if (string.IsNullOrEmpty(ChestTypeServerString))
		{
			ChestTypeServerString = data["chests"] as string;
		}

        if (string.IsNullOrEmpty(ChestTypeServerString))
        {
            return false;
        }

        ChestType chest_type;
        if (!CHEST_TYPES.TryGetValue(ChestTypeServerString, out chest_type))
        {
            return false;
        }

        ChestType = chest_type;

        // category (i.e: battle/unspecific)
        Category = data[KEY_CATEGORY] as string;

        // type
        Type = data[KEY_TYPE] as string;

        // timer				
        double temp_unlock_time = 0;
        // The unlock time is read from display_at, even though opens_at is also required.
        if (!DictHelper.try_get_double(data, KEY_DISPLAY_AT, out temp_unlock_time, false))
        {
            return false;
        }

        // A negative time clears the server unlock, which keeps the chest locked until new data
        // arrives.
        if (temp_unlock_time >= 0d)
        {
            m_time_unlock_server = temp_unlock_time;
        }
        else
        {
            m_time_unlock_server = null;
        }

        // arena 
        Arena = Convert.ToInt32(data[KEY_ARENA]);

        // chest definition
        Definition = MonoBehaviourSingleton<ChestManager>.Instance.get_chest_definition(Arena, ChestType);
        // ChestType, Category and the timer are already overwritten when this check fails, so a
        // false result can leave the chest partly updated.
        if (Definition == null)
        {
            return false;
        }


        // slot
        string temp_index = null;
        if (DictHelper.try_get_object(data, KEY_INDEX, out temp_index, false))
        {
            // The slot number is read from the index after the "slot" prefix; for example "slot2"
            // gives 2.
            SlotNumber = Convert.ToInt32(temp_index.Substring(SLOT_PREFIX.Length));
            Index = temp_index;
        }
        return true;
    }

    /// \brief  This method opens a Chest and send it to server

    /// <param name='time_skipped'>`bool, required` : describes chest timer.On  a result of true time has been skipped</param>
    public void open(bool time_skipped)
    {
        // Recorded before the request so the result handler and listeners can see whether the
        // timer was skipped.
        IsTimerSkipped = time_skipped;

        var dict_data = get_chest_data();
        RESTfulServerCallManager.send(RESTfulActionType.ChestAwardItems, dict_data, on_chest_award_items_finished);
    }

    /// <summary>
    /// Mainly for debug purposes.  Changes the server lock time for the chest.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
    public void debug_set_unlock_seconds_remaining(double time)
    {
        var dict_data = new Dictionary<string, object>();
        dict_data[KEY_CHEST_ID] = ChestID;
        dict_data[KEY_CATEGORY] = Category;
        dict_data[KEY_TIMER] = time;
        RESTfulServerCallManager.send(RESTfulActionType.DebugChestSetTimer, dict_data, on_debug_set_unlock_seconds_remaining_result);
    }

    /// <summary>
    /// Generic data for actions pertaining to this chest.
    /// </summary>
    protected virtual Dictionary<string, object> get_chest_data()
    {
        var dict_data = new Dictionary<string, object>();
        dict_data.Add(KEY_CHEST_ID, ChestID);
        dict_data.Add(KEY_CATEGORY, Category);
        dict_data.Add(KEY_TYPE, ChestTypeServerString);
        return dict_data;
    }


    /// \brief  This method data response for ChestAwardItems.  Checks for inventory and currency updates, then fires off reward event.
    private void on_chest_award_items_finished(object obj)
    {
        var response = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(response, "currencies", KEY_CARD_INVENTORY, KEY_ITEMS))
        {
            return;
        }

        // Currencies are applied before the card inventory, so they are kept even if the inventory
        // part is missing.
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(response.ResponseData, PlayerResourceSource.Chest);

        var card_inventory = response.ResponseData[KEY_CARD_INVENTORY] as Dictionary<string, object>;
        // Without a card inventory dictionary the open event never fires.
        if (card_inventory == null)
        {
            return;
        }

        Main.CardManager.apply_inventory_data(card_inventory, Definition, false);

        var data = new ChestRewardData(ChestType, response.ResponseData[KEY_ITEMS] as Dictionary<string, object>);
        if (on_chest_open_event != null)
        {
            on_chest_open_event(this, data);
        }
    }

    /// \brief  This method dedbug response for ChestSetTimer.
    private void on_debug_set_unlock_seconds_remaining_result(object obj)
    {
        var response = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(response))
        {
            return;
        }

        IDictionary data = null;
        if (!DictHelper.try_get_object(response.ResponseData, KEY_CHEST, out data, true))
        {
            return;
        }

        // The server's reply to a timer change is applied as fresh chest data.
        apply_data(data);
    }
    #endregion
}

/// \brief ChestDefinition will handle and apply data provided from Json 
/// for all types of chest

public class ChestDefinition
{
    private const string KEY_PREMIUM_MAX = "premium_max";
    private const string KEY_PREMIUM_MIN = "premium_min";
    private const string KEY_SOFT_MAX = "soft_max";
    private const string KEY_SOFT_MIN = "soft_min";
    private const string KEY_TIMER = "timer";
    private const string KEY_DISPLAY_TIMER = "display_timer";
    private const string KEY_TOTAL_CARDS = "total_cards";

    private static readonly Dictionary<CardRarity, string> KEYS_CARD_MIN_TOTALS = new Dictionary<CardRarity, string>
	{
		{ CardRarity.Rare, "rare_min_total" },
		{ CardRarity.Epic, "epic_min_total" },
		{ CardRarity.Legendary, "legendary_min_total" }
	};
    private Dictionary<CardRarity, int> m_card_totals_min;


    public int Arena { get; private set; }
    public ChestType ChestType { get; private set; }
    public int CurrencyPremiumMax { get; private set; }
    public int CurrencyPremiumMin { get; private set; }
    public int CurrencySoftMax { get; private set; }
    public int CurrencySoftMin { get; private set; }
    public int TotalCards { get; private set; }
    public float UnlockDuration { get; private set; }

    public bool IsTutorialChest
    {
        get
        {
            switch (ChestType)
            {
                case ChestType.Tutorial01:
                case ChestType.Tutorial02:
                case ChestType.Tutorial03:
                case ChestType.Tutorial04:
                case ChestType.Tutorial05:
                case ChestType.Tutorial06:
                    return true;

                default:
                    return false;
            }
        }
    }

    public string DisplayName { get { return StringDefinitions.DISPLAY_NAMES_CHEST[ChestType]; } }

    /// \brief  Consstructor, build a ChestDefinition from data.

    /// <param name='arena'>`int, required` : arena number</param>
    /// <param name='chest_type'>`ChestType, required` : chest type</param>
    /// <param name='data'>`IDictionary, required` : data to apply</param>
    public ChestDefinition(int arena, ChestType chest_type, IDictionary data)
    {
        m_card_totals_min = new Dictionary<CardRarity, int>();
        if ((data == null) || !DictHelper.contains_all_keys(data, KEY_PREMIUM_MAX, KEY_PREMIUM_MIN, KEY_SOFT_MAX, KEY_SOFT_MIN, KEY_TIMER, KEY_TOTAL_CARDS))
        {
            // With keys missing, the definition keeps zero values and the default arena and type.
            return;
        }

        Arena = arena;
        ChestType = chest_type;

        CurrencyPremiumMax = Convert.ToInt32(data[KEY_PREMIUM_MAX]);
        CurrencyPremiumMin = Convert.ToInt32(data[KEY_PREMIUM_MIN]);
        CurrencySoftMax = Convert.ToInt32(data[KEY_SOFT_MAX]);
        CurrencySoftMin = Convert.ToInt32(data[KEY_SOFT_MIN]);
        TotalCards = Convert.ToInt32(data[KEY_TOTAL_CARDS]);
        // Tutorial chests take their unlock time from the shared tutorial timer rather than the
        // server's display_timer, which is not among the required keys.
        UnlockDuration = IsTutorialChest ? ABVariables.TUTORIAL_CHEST_TIMERS.Value : Convert.ToSingle(data[KEY_DISPLAY_TIMER]);

        // Minimum totals are optional per rarity; absent ones read as 0 through
        // get_card_total_min.
        foreach (var kv in KEYS_CARD_MIN_TOTALS)
        {
            if (data.Contains(kv.Value))
            {
                m_card_totals_min[kv.Key] = Convert.ToInt32(data[kv.Value]);
            }
        }
    }

    /// \brief  Get the total of a given rarity for this chest

    /// <param name='card_rarity'>`enum, required` : rarity ie: common, epic, legendary, rare.</param>
    /// <returns>
    /// `int`: the total for a rarity type
    /// </returns>
    public int get_card_total_min(CardRarity card_rarity)
    {
        int total = 0;
        if (m_card_totals_min.TryGetValue(card_rarity, out total))
        {
            return total;
        }

        return 0;
    }
}

/// \brief ChestFree
public class ChestFree : ChestBase
{
}
