/*
 * Polls the server for pending chests and currencies, keeping one PollInfo per PendingItemType
 * sorted by NextPollTime so the front entry is the next one due. setup builds the poll list and
 * dictionaries, and load then starts poll_coroutine. The coroutine sends a fetch for the due type
 * whenever no fetch is in flight and no battle is running. Each fetch result is merged by id into
 * Chests or Currencies, and every held id of a type that gained items is sent back to be consumed.
 * The type is then rescheduled: 30 seconds while RequestCount is positive, otherwise 600.
 * check_for_items raises RequestCount and moves the next poll to now.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

public class PendingItemsManager : IServerDataManager
{
    private const string KEY_BAD_IDS = "bad_ids";
    private const string KEY_CURRENCY_VALUES = "currency_values";
    private const string KEY_PENDING_CHESTS = "pending_chests";
    private const string KEY_PENDING_CURRENCIES = "pending_currencies";
    private const string KEY_PENDING_IDS = "pending_ids";

    /// <summary>
    /// Delays in seconds added to Main.CurrentTime; the shorter one applies while requests are
    /// outstanding.
    /// </summary>
    private const string POLL_COROUTINE_NAME = "poll_coroutine";
    private const float POLL_DELAY_MAX = 600.0f;
    private const float POLL_DELAY_MIN = 30.0f;

    /// <summary>
    /// True from sending a fetch until its reply arrives. The coroutine waits on it, so only one
    /// fetch is outstanding at a time.
    /// </summary>
    private bool m_is_polling = false;
    private List<PollInfo> m_poll_info = new List<PollInfo>();

    public event System.Action<IServerDataManager, bool> on_loaded_event;
    public static event System.Action on_pending_items_added_event;

    public Dictionary<string, PendingChest> Chests { get; private set; }
    public Dictionary<string, PendingCurrency> Currencies { get; private set; }
    public bool IsSetup { get; private set; }
    /// <summary>
    /// Always true, so load depends only on IsSetup.
    /// </summary>
    public bool IsReadyToLoad { get { return true; } }

    /// <summary>
    /// Does nothing for Invalid, or before setup has created poll entries. Example: two calls
    /// before any reply leave RequestCount at 2, which keeps polls at 30 s until the server has
    /// delivered two new items of that type.
    /// </summary>
    public void check_for_items(PendingItemType item_type)
    {
        if (item_type == PendingItemType.Invalid)
        {
            return;
        }

        PollInfo poll_info = get_poll_info(item_type);
        if(poll_info == null)
        {
            return;
        }

        poll_info.RequestCount++;
        set_next_poll_time(poll_info, 0);
    }

    /// <summary>
    /// Types other than Chest and Currency are ignored.
    /// </summary>
    public void consume_all(PendingItemType item_type)
    {
        switch(item_type)
        {
        case PendingItemType.Chest:
            consume_items<PendingChest>(Chests);
            break;

        case PendingItemType.Currency:
            consume_items<PendingCurrency>(Currencies);
            break;

        default:
            break;
        }
    }

    /// <summary>
    /// IsSetup takes the result of start_coroutine; the loaded event is raised with true in either
    /// case.
    /// </summary>
    public void load()
    {
        if (this.IsSetup || !this.IsReadyToLoad)
        {
            return;
        }

        IsSetup = CoroutineManager.Instance.start_coroutine(this, POLL_COROUTINE_NAME, poll_coroutine());
        if (on_loaded_event != null)
        {
            on_loaded_event(this, true);
        }
    }

    /// <summary>
    /// Every non-Invalid type gets an entry that is due immediately. So the first poll happens as
    /// soon as load starts the coroutine and no battle is running.
    /// </summary>
    public void setup()
    {
        if (this.IsSetup)
        {
            return;
        }

        IsSetup = false;

        this.Chests = new Dictionary<string, PendingChest>();
        this.Currencies = new Dictionary<string, PendingCurrency>();

        foreach (PendingItemType pending_type in Enum.GetValues(typeof(PendingItemType)))
        {
            if (pending_type == PendingItemType.Invalid)
            {
                continue;
            }

            PollInfo poll_info = new PollInfo()
            {
                PendingItemType = pending_type,
            };

            m_poll_info.Add(poll_info);
            set_next_poll_time(poll_info, 0);
        }
    }

    /// <summary>
    /// Returns to the pre-setup state. Chests and Currencies become null, so setup must run again
    /// before the manager is used.
    /// </summary>
    public void shutdown()
    {
        if(IsSetup)
        {
            CoroutineManager.Instance.stop_coroutine(this, POLL_COROUTINE_NAME);
        }

        IsSetup = false;

        this.Chests = null;
        this.Currencies = null;
        m_poll_info.Clear();
    }

    /// <summary>
    /// A reply may hold either or both known keys; other keys are skipped. Example: RequestCount 2
    /// with 1 new currency gives max(0, 2 - 1) = 1, so the next currency poll is 30 s away. With 3
    /// new items, max(0, -1) = 0 and the delay is 600 s.
    /// </summary>
    private void add_pending_items(Dictionary<string, object> data)
    {
        int added_count = 0;

        foreach (KeyValuePair<string, object> entry in data)
        {
            string key = entry.Key;
            IDictionary entry_data = entry.Value as IDictionary;
            int count_added = 0;
            PendingItemType pending_type = PendingItemType.Invalid;

            if (KEY_PENDING_CURRENCIES == key)
            {
                pending_type = PendingItemType.Currency;
                count_added = add_pending_items<PendingCurrency>(entry_data, this.Currencies, PendingCurrency.create);
            }
            else if (KEY_PENDING_CHESTS == key)
            {
                pending_type = PendingItemType.Chest;
                count_added = add_pending_items<PendingChest>(entry_data, this.Chests, PendingChest.create);
            }

            if (pending_type == PendingItemType.Invalid)
            {
                continue;
            }

            added_count += count_added;

            // Consume is sent only when something new arrived, but it carries every id held for
            // the type.
            if (count_added > 0)
            {
                consume_all(pending_type);
            }

            // Rescheduling happens for each recognized key, even when nothing was added, and
            // replaces the time set when the fetch was sent.
            PollInfo poll_info = get_poll_info(pending_type);
            poll_info.RequestCount = Mathf.Max(0, poll_info.RequestCount - count_added);
            set_next_poll_time(poll_info, poll_info.RequestCount > 0 ? POLL_DELAY_MIN : POLL_DELAY_MAX);
        }

        // Raised at most once per reply, after all types are merged.
        if (added_count > 0 && on_pending_items_added_event != null)
        {
            on_pending_items_added_event();
        }
    }

    /// <summary>
    /// Ids already held are skipped, and entries for which the factory returns null are dropped. So
    /// the count covers newly stored items only; null data counts as zero.
    /// </summary>
    private int add_pending_items<T>(IDictionary data, Dictionary<string, T> items, Func<string, IDictionary, T> factory) where T : PendingItemBase
    {
        if (data == null)
        {
            return 0;
        }

        int count = 0;

        foreach (DictionaryEntry entry in data)
        {
            string pending_key = entry.Key as string;
            if (items.ContainsKey(pending_key))
            {
                continue;
            }

            T pending_item = factory(pending_key, entry.Value as IDictionary);
            if (pending_item != null)
            {
                items[pending_key] = pending_item;
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Items are not removed here. Only ids that the consume reply lists as bad are removed later.
    /// </summary>
    private void consume_items<T>(Dictionary<string, T> items) where T : PendingItemBase
    {
        List<string> keys = new List<string>(items.Count);
        foreach(KeyValuePair<string, T> pending_item in items)
        {
            keys.Add(pending_item.Key);
        }

        Dictionary<string, object> data = new Dictionary<string, object>
        {
            {KEY_PENDING_IDS, keys }
        };

        // Chests use this same currency consume action and callback, which removes bad ids from
        // both Currencies and Chests.
        RESTfulServerCallManager.send(RESTfulActionType.CurrencyConsumePending, data, this.on_consume_pending_currency_call_finished);
    }

    /// <summary>
    /// Returns null when no entry exists for the type, for example before setup or after shutdown.
    /// </summary>
    private PollInfo get_poll_info(PendingItemType item_type)
    {
        return m_poll_info.Find(x => x.PendingItemType == item_type);
    }

    /// <summary>
    /// The list is re-sorted after every change so the coroutine can read the earliest entry from
    /// the front. List.Sort is not stable, so entries with equal times may change order.
    /// </summary>
    private void set_next_poll_time(PollInfo poll_info, double time)
    {
        poll_info.NextPollTime = Main.CurrentTime + time;

        m_poll_info.Sort((x, y) => x.NextPollTime.CompareTo(y.NextPollTime));
    }

    /// <summary>
    /// First waits for setup to fill the list, then loops until stopped through CoroutineManager.
    /// Unity re-checks each WaitWhile condition every frame.
    /// </summary>
    private IEnumerator poll_coroutine()
    {
        yield return new WaitWhile(
            () => m_poll_info.Count == 0
        );

        while (true)
        {
            yield return new WaitWhile(
                () => m_is_polling || Main.BattleManager.IsInBattle || m_poll_info.first().NextPollTime > Main.CurrentTime
            );

            // Chest and currency fetches share one reply handler, which tells the types apart by
            // the keys in the reply.
            PollInfo poll_info = m_poll_info.first();
            if (poll_info.PendingItemType == PendingItemType.Chest)
            {
                RESTfulServerCallManager.send(RESTfulActionType.ChestGetPendingChests, this.on_get_pending_items_call_finished);
            }
            else if (poll_info.PendingItemType == PendingItemType.Currency)
            {
                RESTfulServerCallManager.send(RESTfulActionType.CurrencyGetPending, this.on_get_pending_items_call_finished);
            }
            else
            {
                // Entries of any other type are dropped without waiting.
                m_poll_info.Remove(poll_info);
                continue;
            }

            // The next time is set when the fetch is sent, so a failed reply still leaves the type
            // scheduled; a successful reply replaces this time.
            set_next_poll_time(poll_info, poll_info.RequestCount > 0 ? POLL_DELAY_MIN : POLL_DELAY_MAX);
            m_is_polling = true;
        }
    }

    /// <summary>
    /// Shared by chest and currency consumes, so each bad id is removed from both dictionaries. A
    /// reply carrying currencies is passed whole to PlayerResourceManager with the IAP source.
    /// </summary>
    private void on_consume_pending_currency_call_finished(GCServerRelay obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(response))
        {
            return;
        }

        List<object> bad_ids;
        if (DictHelper.try_get_object<List<object>>(response.ResponseData, KEY_BAD_IDS, out bad_ids, false))
        {
            for (int i = 0; i < bad_ids.Count; i++)
            {
                Currencies.Remove(bad_ids[i] as string);
                Chests.Remove(bad_ids[i] as string);
            }
        }

        if (response.ResponseData.ContainsKey("currencies"))
        {
            MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(response.ResponseData, PlayerResourceSource.IAP);
        }
    }

    private void on_get_pending_items_call_finished(GCServerRelay obj)
    {
        // Cleared before validation so a failed reply does not stall polling.
        m_is_polling = false;

        RESTfulServerCallBase response = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(response))
        {
            return;
        }

        add_pending_items(response.ResponseData);
    }

    /// <summary>
    /// Scheduling state for one pending item type. RequestCount counts check_for_items calls not
    /// yet matched by newly received items.
    /// </summary>
    private class PollInfo
    {
        public double NextPollTime { get; set; }
        public int RequestCount { get; set; }
        public PendingItemType PendingItemType { get; set; }
    }
}
