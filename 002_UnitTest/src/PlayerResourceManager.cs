/*
 * Keeps the player's resources and level in step with the server and offers local checks and
 * changes on them. Awake indexes the serialized resource list by type. load sends two server
 * calls, and their callbacks share a counter so on_loaded_event reports true only after both
 * succeed, or false on the first failure. Every server response flows through apply_data, which
 * matches sections to resources by server id and passes XP sections to process_level_data to
 * update PlayerLevel and raise the level events. Exchanges and quotes are sent as server calls and
 * answer the caller's callback with two change records or two nulls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerResourceManager : MonoBehaviourSingleton<PlayerResourceManager>, IServerDataManager
{
	/// <summary>
	/// Raised by the init callbacks with this manager and the outcome; once one has reported, later
	/// callbacks of the same load raise nothing.
	/// </summary>
	public event Action<IServerDataManager, bool> on_loaded_event;
	public static event Action on_player_level_updated_event;
	public static event Action<PlayerUpgradingData> on_player_level_up_event;
	public static event Action on_player_level_up_finished_event;
	
	public const string KEY_CURRENCIES = "currencies";
	private const string KEY_CARD_ID = "card_id";
	private const string KEY_EVENT_TYPE = "event_type";
	private const string KEY_EXCHANGE = "exchange";
	private const string KEY_EXCHANGE_COST = "exchange_cost";
	private const string KEY_EXCHANGE_FROM = "exchange_from";
	private const string KEY_EXCHANGE_TO = "exchange_to";
	private const string KEY_EXCHANGED = "exchanged";
	private const string KEY_FOR_NEXT_LEVEL_XP = "for_next_level_xp";
	private const string KEY_INCREMENTAL_XP = "incremental_xp";
	private const string KEY_ITEM_COST = "item_cost";
	private const string KEY_LEVEL = "level";
	private const string KEY_LEVELING = "leveling";
	private const string KEY_LEVEL_UP_DATA = "level_up_data";
	private const string KEY_RANKING = "ranking";
	private const string KEY_RECEIVE_AMOUNT = "receive_amount";
	private const string KEY_RECEIVED = "received";
	
	/// <summary>
	/// Only these sources add an event_type field to exchange requests; any other source sends
	/// none.
	/// </summary>
	private static readonly Dictionary<PlayerResourceSource, string> EXCHANGE_TYPES = new Dictionary<PlayerResourceSource, string>()
	{
		{ PlayerResourceSource.CardPurchase, "card_purchase" },
		{ PlayerResourceSource.CardUpgrade, "card_upgrade" }
	};
	
	public bool IsSetup { get; private set; }
	public int PlayerLevel { get; private set; }
	public bool IsReadyToLoad { get { return true; } }
	
	/// <summary>
	/// Set in the inspector; Awake copies it into m_resource_map, and the server id lookups scan it
	/// in list order.
	/// </summary>
	[SerializeField] private List<PlayerResource> m_resources;
	/// <summary>
	/// Lookups use the dictionary indexer, so a type absent from m_resources throws
	/// KeyNotFoundException rather than returning a default.
	/// </summary>
	private Dictionary<PlayerResourceType, PlayerResource> m_resource_map = new Dictionary<PlayerResourceType, PlayerResource>();
	/// <summary>
	/// Initial server calls still awaited: load sets 2, each success takes one away, a failure
	/// zeroes it, and callbacks arriving at zero return at once.
	/// </summary>
	private int m_num_oustanding_init_calls;

	// Interface =========================================

	public void load()
	{
		// IsReadyToLoad is always true, so only a finished load blocks another call here.
		if (IsSetup || !IsReadyToLoad)
			return;
		
		// Must be set before either request goes out, since each result callback reads and lowers
		// it.
		m_num_oustanding_init_calls = 2;
		RESTfulServerCallManager.send(RESTfulActionType.CurrencyGetAll, on_currency_get_all_result);
		RESTfulServerCallManager.send(RESTfulActionType.ProfileGetLevel, on_get_level_result);
	}

	public void setup()
	{
		if (IsSetup)
			return;

		 IsSetup = false;
		 // Routes currency updates reported by PlayerResource back through apply_data; shutdown
		 // removes the same handler.
		 PlayerResource.on_currency_update_finished_event += on_currency_update_finished_listener;
	}
	
	public void shutdown()
	{
		IsSetup = false;
		PlayerResource.on_currency_update_finished_event -= on_currency_update_finished_listener;
	}

	[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_reset_all()
	{
		foreach (var kvp in m_resource_map)
		{
		}
	}
	
	[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_reset(PlayerResourceType resource_type)
	{
		foreach (var kvp in m_resource_map)
		{
			if (kvp.Value.PlayerResourceType == resource_type)
			{
				return;
			}
		}
	}
	
	/// <summary>
	/// Calls are kept only when DEBUG or UNITY_EDITOR is defined. Sets an absolute amount by
	/// emptying the resource and then adding; with an amount of 0 the add is skipped and the
	/// resource stays empty.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
	public void debug_set_amount(PlayerResourceType resource_type, int amount, PlayerResourceSource source)
	{
		remove_all(resource_type, source);
		add_amount(resource_type, amount, source);
	}
	
	[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_change_trophies(int amount)
	{
		// Goes straight to change_amount, so unlike add_amount and remove_amount it accepts
		// negative amounts and skips the has_amount check.
		m_resource_map[PlayerResourceType.Trophy].change_amount(amount, PlayerResourceSource.DebugMenu);
	}
	
	/// <summary>
	/// Applies the entries in list order through the single-entry overload, which skips null
	/// entries.
	/// </summary>
	public void add_amount(List<PlayerResourceChangeData> list, PlayerResourceSource source)
	{
		list.ForEach(x => { add_amount(x, source); });
	}

	public void add_amount(PlayerResourceChangeData data, PlayerResourceSource source)
	{
		if (data == null)
			return;
		
		add_amount(data.PlayerResourceType, data.Amount, source);
	}
	
	/// <summary>
	/// Only adds: zero, negative deltas and the Invalid type return silently, so removals have to
	/// go through remove_amount.
	/// </summary>
	public void add_amount(PlayerResourceType resource_type, int delta, PlayerResourceSource source)
	{
		if (delta == 0)
			return;
		
		if (resource_type == PlayerResourceType.Invalid)
			return;
		
		if (delta < 0)
			return;
		
		m_resource_map[resource_type].change_amount(delta, source);
	}
	
	/// <summary>
	/// Only the currencies, leveling and ranking sections are used. For each of them, every
	/// eligible resource is updated from the ranking section when that holds its server id,
	/// otherwise from the section being walked. Ranking values therefore win whatever section is
	/// current: a resource id present in both currencies and ranking gets the ranking value on both
	/// passes.
	/// </summary>
	public void apply_data(IDictionary data, PlayerResourceSource source)
	{
		foreach (DictionaryEntry entry in data)
		{
			string server_resource_id = entry.Key as string;
			if (server_resource_id == null ||
				(server_resource_id != KEY_CURRENCIES &&
				server_resource_id != KEY_LEVELING &&
				server_resource_id != KEY_RANKING))
			{
				continue;
			}
			
			IDictionary ranking_section = data[KEY_RANKING] as IDictionary;
			
			IDictionary section = entry.Value as IDictionary;
			foreach (PlayerResource resource in m_resources)
			{
				// Only types ordered at or before BEGIN_IMMEDIATE_CHANGE take values from server
				// sections, and resources without a server id cannot be matched.
				if ((int)(resource.PlayerResourceType) > (int)(PlayerResourceType.BEGIN_IMMEDIATE_CHANGE) ||
					string.IsNullOrEmpty(resource.ServerID))
				{
					continue;
				}

				if (ranking_section != null && ranking_section.Contains(resource.ServerID))
				{
					resource.apply_data(ranking_section[resource.ServerID], source);
				}
				else if (section.Contains(resource.ServerID))
				{
					resource.apply_data(section[resource.ServerID], source);
				}
				else
				{
					continue;
				}

				// if this resource is xp then grab what we need to convert xp -> level
				if (resource.PlayerResourceType == PlayerResourceType.XP)
				{
					// Level data is read from the section being walked, so PlayerLevel changes
					// only when that section carries both level and for_next_level_xp.
					process_level_data(resource, section);
				}
			}
		}
	}
	
	/// <summary>
	/// There is no partial removal: the change happens only when the resource's has_amount accepts
	/// the whole delta. Zero, negative, Invalid or insufficient requests return false and change
	/// nothing.
	/// </summary>
	public bool remove_amount(PlayerResourceType resource_type, int delta, PlayerResourceSource source)
	{
		if (delta == 0)
			return false;
		
		if (resource_type == PlayerResourceType.Invalid)
			return false;
		
		if (delta < 0)
			return false;

		if (m_resource_map[resource_type].has_amount(delta))
		{
			m_resource_map[resource_type].change_amount(-delta, source);
			return true;
		}
		
		return false;
	}
	
	public bool remove_amount(PlayerResourceChangeData data, PlayerResourceSource source)
	{
		if (data == null)
			return false;
		
		return remove_amount(data.PlayerResourceType, data.Amount, source);
	}
	
	/// <summary>
	/// Removes whatever is held now; with nothing held this returns false, because remove_amount
	/// rejects a zero delta.
	/// </summary>
	public bool remove_all(PlayerResourceType resource_type, PlayerResourceSource source)
	{
		return remove_amount(resource_type, get_amount(resource_type), source);
	}
	
	public bool has_amount(PlayerResourceChangeData data)
	{
		if (data == null)
			return false;
		
		return has_amount(data.PlayerResourceType, data.Amount);
	}

	public bool has_amount(PlayerResourceType resource_type, int quantity)
	{
		if (resource_type == PlayerResourceType.Invalid)
			return false;
			
		return m_resource_map[resource_type].has_amount(quantity);
	}
	
	public int get_amount(PlayerResourceType resource_type)
	{
		if (resource_type == PlayerResourceType.Invalid)
			return 0;
		return m_resource_map[resource_type].Amount;
	}
	
	/// <summary>
	/// Asks the server to carry out an exchange from from_type into desired_total. item_cost
	/// carries desired_total.Amount, so an Amount of 50 sends item_cost 50 and that type's server
	/// id as exchange_to. Invalid input answers the callback with two nulls at once and sends
	/// nothing.
	/// </summary>
	public void exchange_currency(PlayerResourceType from_type, PlayerResourceChangeData desired_total, PlayerResourceSource source, Action<PlayerResourceChangeData, PlayerResourceChangeData> callback, string card_id = null)
	{
		// request came in invalid
		if (from_type == PlayerResourceType.Invalid ||
			desired_total == null ||
			desired_total.PlayerResourceType == PlayerResourceType.Invalid ||
			desired_total.Amount <= 0)
		{
			if (callback != null)
			{
				callback.Invoke(null, null);
			}
			return;
		}
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		// Sent as a string. The quote request built by get_currency_conversion differs only by
		// "false" here and by leaving out event_type and card_id.
		data[KEY_EXCHANGE] = "true";
		data[KEY_EXCHANGE_FROM] = get_server_id(from_type);
		data[KEY_EXCHANGE_TO] = get_server_id(desired_total.PlayerResourceType);
		data[KEY_ITEM_COST] = desired_total.Amount;

		string event_type = null;
		if (EXCHANGE_TYPES.TryGetValue(source, out event_type))
		{
			data[KEY_EVENT_TYPE] = event_type;
		}

		if (!string.IsNullOrEmpty(card_id))
		{
			data[KEY_CARD_ID] = card_id;
		}

		// The lambda captures callback so the shared result handler can answer this particular
		// caller.
		RESTfulServerCallManager.send(RESTfulActionType.CurrencyExchange, data, (x) => { on_currency_exchange_result(x, callback); });
	}

	/// <summary>
	/// Quote counterpart of exchange_currency: the same validation and fields with exchange set to
	/// "false", and its result handler changes no local amounts.
	/// </summary>
	public void get_currency_conversion(PlayerResourceType from_type, PlayerResourceChangeData desired_total, Action<PlayerResourceChangeData, PlayerResourceChangeData> callback)
	{
		// request came in invalid
		if (from_type == PlayerResourceType.Invalid ||
			desired_total == null ||
			desired_total.PlayerResourceType == PlayerResourceType.Invalid ||
			desired_total.Amount <= 0)
		{
			if (callback != null)
			{
				callback.Invoke(null, null);
			}
			return;
		}
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[KEY_EXCHANGE] = "false";
		data[KEY_EXCHANGE_FROM] = get_server_id(from_type);
		data[KEY_EXCHANGE_TO] = get_server_id(desired_total.PlayerResourceType);
		data[KEY_ITEM_COST] = desired_total.Amount;
		
		RESTfulServerCallManager.send(RESTfulActionType.CurrencyExchange, data, (x) => { on_get_currency_exchange_result(x, callback); });
	}

	public int get_threshold(PlayerResourceType resource_type)
	{
		if (resource_type == PlayerResourceType.Invalid)
			return 0;
		return m_resource_map[resource_type].Threshold;
	}

	/// <summary>
	/// Linear scan in which the first match wins if two resources share a server id; null, empty or
	/// unknown ids give Invalid.
	/// </summary>
	public PlayerResourceType get_player_resource_type_from_server_id(string id)
	{
		if (string.IsNullOrEmpty(id))
			return PlayerResourceType.Invalid;
		
		foreach (PlayerResource resource in m_resources)
		{
			if (resource.ServerID == id)
				return resource.PlayerResourceType;
		}
		return PlayerResourceType.Invalid;
	}
	
	public string get_server_id(PlayerResourceType resource_type)
	{
		if (resource_type == PlayerResourceType.Invalid)
			return null;
		return m_resource_map[resource_type].ServerID;
	}

	public PlayerResourceType get_player_resource_type(string player_resource_string)
	{
		try
		{
			// Case-insensitive parse of the enum name; any exception, such as for null or an
			// unknown name, falls through to Invalid.
			return (PlayerResourceType)Enum.Parse(typeof(PlayerResourceType), player_resource_string, true);
		}
		catch (Exception)
		{
		}
		return PlayerResourceType.Invalid;
	}

	public void complete_level_up()
	{
		// A valid response is applied with source LevelUp before on_player_level_up_finished_event
		// fires; an invalid response raises nothing.
		RESTfulServerCallManager.send(RESTfulActionType.ProfileLevelUp, (obj) => { on_level_up_finished(obj); });
	}
	
	// Helper functions =========================================
	
	private PlayerResourceChangeData get_change_data(IDictionary data)
	{
		// Builds a record from the first entry, in enumeration order, whose key is a known server
		// id, converting its value with Convert.ToInt32; later entries are ignored. For example,
		// {unknown: 5, known id: 12} yields that type with 12, while null, empty or all-unknown
		// input gives null.
		if (data == null || data.Count == 0)
		{
			return null;
		}
		
		foreach(DictionaryEntry entry in data)
		{
			// get player resource - skip if invalid
			PlayerResourceType key = get_player_resource_type_from_server_id(entry.Key as string);
			if (key == PlayerResourceType.Invalid)
			{
				continue;
			}
			
			// get amount
			int value = Convert.ToInt32(entry.Value);
			
			// create change data
			return new PlayerResourceChangeData(key, value);
		}
		
		return null;
	}
	
	/// <summary>
	/// Sets PlayerLevel and the XP resource's Threshold and raises on_player_level_updated_event.
	/// If a non-empty level_up_data with its own level follows, it then overwrites PlayerLevel with
	/// that level and raises the level-up event.
	/// </summary>
	private void process_level_data(PlayerResource resource, object obj)
	{
		// check if we have regular level data
		IDictionary level_data = obj as IDictionary;
		if (level_data == null ||
			!DictHelper.contains_all_keys(level_data, KEY_LEVEL, KEY_FOR_NEXT_LEVEL_XP))
		{
			return;
		}

		// regular level data
		PlayerLevel = Convert.ToInt32(level_data[KEY_LEVEL]);
		resource.Threshold = Convert.ToInt32(level_data[KEY_FOR_NEXT_LEVEL_XP]);

		if (on_player_level_updated_event != null)
		{
			on_player_level_updated_event();
		}

		// check if the player leveled up
		if (!level_data.Contains(KEY_LEVEL_UP_DATA))
			return;
		
		IDictionary level_up_data = level_data[KEY_LEVEL_UP_DATA] as IDictionary;
		if (level_up_data == null || level_up_data.Count == 0 || !level_up_data.Contains(KEY_LEVEL))
			return;
		
		// we leveled up!
		PlayerLevel = Convert.ToInt32(level_up_data[KEY_LEVEL]);

		if (on_player_level_up_event != null)
		{
			// Receives the whole level dictionary, from which PlayerUpgradingData reads the old
			// values at the top level and the new ones from level_up_data.
			on_player_level_up_event(new PlayerUpgradingData(level_data));
		}
	}
	
	// Callbacks =========================================
	
	private void on_init_call_failed()
	{
		// Zeroing the counter makes the other pending init callback a no-op, so failure is
		// reported at most once per load.
		if (m_num_oustanding_init_calls <= 0)
			return;
		
		m_num_oustanding_init_calls = 0;
		
		if (on_loaded_event != null)
		{	
			on_loaded_event(this, false);
		}
	}

	private void on_init_call_succeeded()
	{
		if (m_num_oustanding_init_calls <= 0)
			return;
		
		// Example: load sets 2. The first success leaves 1 and returns. The second reaches 0, sets
		// IsSetup and raises on_loaded_event(this, true).
		m_num_oustanding_init_calls--;
		if (m_num_oustanding_init_calls > 0)
			return;
		
		IsSetup = true;
		
		if (on_loaded_event != null)
		{	
			on_loaded_event(this, true);
		}
	}

	private void on_level_up_finished(object obj)
	{
		var response_data = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response_data, KEY_LEVELING))
		{
			return;
		}
		
		apply_data(response_data.ResponseData, PlayerResourceSource.LevelUp);

		if (PlayerResourceManager.on_player_level_up_finished_event != null)
		{
			PlayerResourceManager.on_player_level_up_finished_event();
		}
	}
	
	private void on_currency_get_all_result(object obj)
	{
		var response_data = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response_data, KEY_CURRENCIES))
		{
			on_init_call_failed();
			return;
		}
		
		apply_data(response_data.ResponseData, PlayerResourceSource.Setup);
		on_init_call_succeeded();
	}
	
	/// <summary>
	/// Local balances are applied before the reply is parsed, so they update even when the
	/// exchanged or received parts fail and the caller gets nulls. On success the exchanged record
	/// is passed first and the received record second.
	/// </summary>
	private void on_currency_exchange_result(GCServerRelay obj, Action<PlayerResourceChangeData, PlayerResourceChangeData> callback)
	{
		var response_data = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response_data, KEY_EXCHANGED, KEY_RECEIVED, KEY_CURRENCIES))
		{
			if (callback != null)
			{
				callback.Invoke(null, null);
			}
			return;
		}
		
		apply_data(response_data.ResponseData, PlayerResourceSource.CurrencyExchange);
		
		IDictionary exchanged;
		if (!DictHelper.try_get_object<IDictionary>(response_data.ResponseData, KEY_EXCHANGED, out exchanged, true))
		{
			if (callback != null)
			{
				callback.Invoke(null, null);
			}
			return;
		}

		IDictionary received;
		if (!DictHelper.try_get_object<IDictionary>(response_data.ResponseData, KEY_RECEIVED, out received, true))
		{
			if (callback != null)
			{
				callback.Invoke(null, null);
			}
			return;
		}

		PlayerResourceChangeData price = get_change_data(exchanged);
		PlayerResourceChangeData cost = get_change_data(received);

		if (price == null || cost == null)
		{
			if (callback != null)
			{
				callback.Invoke(null, null);
			}
			return;
		}
		
		if (callback != null)
		{
			callback.Invoke(price, cost);
		}
	}

	/// <summary>
	/// Applies nothing locally. The callback gets the exchange_cost record first and the
	/// receive_amount record second, or two nulls if either is missing or holds no known server id.
	/// </summary>
	private void on_get_currency_exchange_result(GCServerRelay obj, Action<PlayerResourceChangeData, PlayerResourceChangeData> callback)
	{
		var response_data = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response_data, KEY_EXCHANGE_COST, KEY_RECEIVE_AMOUNT))
		{
			if (callback != null)
			{
				callback.Invoke(null, null);
			}
			return;
		}
		
		IDictionary exchanging;
		if (!DictHelper.try_get_object<IDictionary>(response_data.ResponseData, KEY_EXCHANGE_COST, out exchanging, true))
		{
			if (callback != null)
			{
				callback.Invoke(null, null);
			}
			return;
		}
		
		IDictionary received;
		if (!DictHelper.try_get_object<IDictionary>(response_data.ResponseData, KEY_RECEIVE_AMOUNT, out received, true))
		{
			if (callback != null)
			{
				callback.Invoke(null, null);
			}
			return;
		}
		
		PlayerResourceChangeData cost = get_change_data(exchanging);
		PlayerResourceChangeData price = get_change_data(received);
		
		if (price == null || cost == null)
		{
			if (callback != null)
			{
				callback.Invoke(null, null);
			}
			return;
		}
		
		if (callback != null)
		{
			callback.Invoke(cost, price);
		}
	}

	private void on_get_level_result(object obj)
	{
		var response_data = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response_data, KEY_LEVELING))
		{
			on_init_call_failed();
			return;
		}

		apply_data(response_data.ResponseData, PlayerResourceSource.Setup);
		on_init_call_succeeded();
	}
	
	/// <summary>
	/// Subscribed in setup; forwards each update's data and source unchanged into apply_data.
	/// </summary>
	private void on_currency_update_finished_listener(IDictionary data, PlayerResourceSource source)
	{
		apply_data(data, source);
	}
	
	// MonoBehaviourSingleton ============================
	
	private void Awake()
	{
		// The instance is set first, then m_resources is indexed by type. A later entry with the
		// same type replaces the earlier one in the map, while the server id scans still see both.
		MonoBehaviourSingleton<PlayerResourceManager>.Instance = this;
		
		for (int i = 0; i < m_resources.Count; i++)
		{
			m_resource_map[m_resources[i].PlayerResourceType] = m_resources[i];
		}
	}
}
