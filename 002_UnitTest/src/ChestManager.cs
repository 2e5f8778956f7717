/*
 * Keeps the client's copy of the player's free, quest and ranked chests in step with the server
 * and raises change events when they change. Loading runs in order: setup registers listeners and
 * creates the free-chest and pending lists, load fetches per-arena chest definitions, and a
 * successful parse triggers a fetch of all chests, after which IsSetup turns true and
 * on_loaded_event reports the outcome. Later refreshes come from Update polling shortly before a
 * free or ranked timer ends, from chest-open events and from callers passing chest data. Ranked
 * chests earned in battle wait in a pending list until a caller moves them into an empty slot.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class ChestManager : MonoBehaviourSingleton<ChestManager>, IServerDataManager
{
	/// <summary>
	/// Inspector-set pair linking a chest type to the resource that get_chest_resource_id returns
	/// for it.
	/// </summary>
	[Serializable]
	private class ChestResourceID
	{
		[SerializeField] private ResourceID m_resource_id = null;
		[SerializeField] private ChestType m_chest_type = ChestType.Invalid;
		public ChestType ChestType
		{
			get { return m_chest_type; }
		}
		public ResourceID ResourceID
		{
			get { return m_resource_id; }
		}
	}
	
	/// <summary>
	/// Inspector-set pair linking a quest objective type to the sprite name that get_quest_sprite
	/// returns for it.
	/// </summary>
	[Serializable]
	private class QuestSpriteDefinition
	{
		[SerializeField] private string m_sprite_name = null;
		[SerializeField] private ObjectiveType m_objective_type = ObjectiveType.Invalid;
		public ObjectiveType ObjectiveType
		{
			get { return m_objective_type; }
		}
		public string SpriteName
		{
			get { return m_sprite_name; }
		}
	}
	
	public const int NUM_FREE_CHEST_SLOTS = 2;
	
	public const string KEY_FREE = "free";
	public const string KEY_QUEST = "quest";
	public const string KEY_RANKED = "ranked";
	
	public static event Action on_free_chest_change_event;
	public static event Action<ChestRanked> on_pending_ranked_chest_added_event;
	public static event Action on_quest_chest_change_event;
	public static event Action on_ranked_chest_change_event;
	public event Action<IServerDataManager, bool> on_loaded_event;
	
	private const string KEY_CHESTS = "chests";
	
	[SerializeField] private List<QuestSpriteDefinition> m_quest_sprites = null;
	[SerializeField] private List<ChestResourceID> m_resource_ids_chest = null;
	
	/// <summary>
	/// Chest definitions keyed first by arena, which is the position of that arena's entry in the
	/// chest info response, then by chest type; filled by setup_chest_info.
	/// </summary>
	private Dictionary<int, Dictionary<ChestType, ChestDefinition>> m_definitions = null;
	
	/// <summary>
	/// True while a get-all-chests request sent by refresh_chests is in flight, so neither
	/// refresh_chests nor Update sends a second one until on_chest_get_all_result clears it.
	/// </summary>
	private bool m_is_polling = false;
	
	/// <summary>
	/// Game time at which Update next refreshes all chests; double.MaxValue means no refresh is
	/// scheduled. Chest updates only ever lower it, and Update resets it to MaxValue each time it
	/// fires.
	/// </summary>
	private double m_time_refresh_chests = double.MaxValue;
	
	/// <summary>
	/// Ranked chests awarded but not yet placed in a slot; they count toward NumRankedChests, so
	/// they use up slot capacity before being placed.
	/// </summary>
	private List<ChestRanked> m_pending_ranked_chests = null;

	public float NextFreeChestSecondsRemaining
	{
		get
		{
			// update_free_chests sorts FreeChests by remaining seconds, so this is the locked free
			// chest nearest to unlocking; with none locked, the full free-chest duration is
			// reported.
			var readyFreeChest = FreeChests.FirstOrDefault(x => x.IsLocked);
			return (float)(readyFreeChest == null ? FreeChestDuration : readyFreeChest.UnlockSecondsRemaining);
		}
	}
	
	public double FreeChestDuration { get; private set; }
	
	public int NumFreeChests
	{
		// Counts free chests that are not locked.
		get { return FreeChests.Count(x => !x.IsLocked); }
	}
	
	public bool IsReadyToLoad
	{
		get { return true; }
	}
	
	public bool IsRankedChestSlotsFull
	{
		// Pending chests count as occupying slots, so with 4 slots, 3 placed chests plus 1 pending
		// one already reads as full.
		get { return NumRankedChests == NumRankedChestSlots; }
	}
	
	public bool IsSetup { get; private set; }
	
	public bool IsUnlockingRankedChest
	{
		get { return RankedChests.Any(x => x != null && x.IsUnlocking); }
	}
	
	public int NumPendingRankedChests
	{
		get { return m_pending_ranked_chests.Count; }
	}
	
	public int NumRankedChests
	{
		// RankedChests is null until the first ranked data arrives, so only pending chests count
		// until then.
		get { return NumPendingRankedChests + (RankedChests != null ? RankedChests.Count(x => x != null) : 0); }
	}
	
	public int NumRankedChestSlots { get; private set; }
	
	public ChestQuest QuestChest { get; private set; }
	
	public ChestRanked[] RankedChests { get; private set; }
	
	public double? TimeNextFreeChest
	{
		get
		{
			var f = FreeChests.first();
			return (f != null ? f.TimeUnlock : null);
		}
	}
	
	public List<ChestFree> FreeChests { get; private set; }
	
	/// <summary>
	/// Returns -1 when nothing is pending; otherwise the chest leaves the pending list and its new
	/// slot index is returned.
	/// </summary>
	public int add_pending_ranked_chest_to_slot()
	{
		if (m_pending_ranked_chests.Count == 0)
		{
			return -1;
		}
		
		// This needs RankedChests to hold at least one null entry.
		int slot = System.Array.IndexOf(RankedChests, null);
		RankedChests[slot] = m_pending_ranked_chests.pop();
		return slot;
	}
	
	/// <summary>
	/// Returns null when either the arena or the chest type has no parsed definition.
	/// </summary>
	public ChestDefinition get_chest_definition(int arena, ChestType chest_type)
	{
		Dictionary<ChestType, ChestDefinition> defs = null;
		if (!m_definitions.TryGetValue(arena, out defs))
		{
			return null;
		}
		
		ChestDefinition def = null;
		if (defs.TryGetValue(chest_type, out def))
		{
			return def;
		}
		
		return null;
	}
	
	/// <summary>
	/// Linear search of the inspector list: the first match wins, and null comes back when no entry
	/// has that type.
	/// </summary>
	public ResourceID get_chest_resource_id(ChestType chest_type)
	{
		var cri = m_resource_ids_chest.Find(x => x.ChestType == chest_type);
		return (cri != null ? cri.ResourceID : null);
	}
	
	/// <summary>
	/// Same lookup pattern as get_chest_resource_id, returning null when no sprite is defined for
	/// the objective type.
	/// </summary>
	public string get_quest_sprite(ObjectiveType objective_type)
	{
		var qsd = m_quest_sprites.Find(x => x.ObjectiveType == objective_type);
		return (qsd != null ? qsd.SpriteName : null);
	}
	
	/// <summary>
	/// First step of loading, ignored once set up; the reply goes to on_get_chest_info_result,
	/// which reports failure through on_loaded_event.
	/// </summary>
	public void load()
	{
		if (IsSetup || !IsReadyToLoad)
		{
			return;
		}
		
		RESTfulServerCallManager.send(RESTfulActionType.ChestGetChestInfo, on_get_chest_info_result);
	}
	
	/// <summary>
	/// Must run before load: it registers the battle and chest-open listeners and creates the lists
	/// that the update and listener methods write into. A call while already set up is ignored.
	/// </summary>
	public void setup()
	{
		if (IsSetup)
		{
			return;
		}
		
		add_listeners();
		
		IsSetup = false;
		RankedChests = null;
		FreeChests = new List<ChestFree>(NUM_FREE_CHEST_SLOTS);
		m_pending_ranked_chests = new List<ChestRanked>(NumRankedChestSlots);
	}
	
	/// <summary>
	/// Unregisters listeners and drops every chest collection; IsSetup turns false so a later setup
	/// and load can rebuild them.
	/// </summary>
	public void shutdown()
	{
		remove_listeners();
		
		IsSetup = false;
		RankedChests = null;
		FreeChests = null;
		m_pending_ranked_chests = null;
	}
	
	/// <summary>
	/// The response goes to on_chest_get_all_result.
	/// </summary>
	public void refresh_chests()
	{
		if (m_is_polling)
		{
			return;
		}
		
		m_is_polling = true;
		RESTfulServerCallManager.send(RESTfulActionType.ChestGetAllChests, on_chest_get_all_result);
	}
	
	/// <summary>
	/// Applies chest data obtained elsewhere, with no request and without touching the polling
	/// flag.
	/// </summary>
	public void refresh_chests(IDictionary chests_data)
	{
		update_chests(chests_data);
	}
	
	/// <summary>
	/// Creates the quest chest on first use and raises the quest change event whatever apply_data
	/// returns, unlike update_quest_chests.
	/// </summary>
	public void update_quest(IDictionary data)
	{
		if (data == null)
		{
			return;
		}
		
		if (QuestChest == null)
		{
			QuestChest = new ChestQuest();
		}
		
		QuestChest.apply_data(data);
		
		if (on_quest_chest_change_event != null)
		{
			on_quest_chest_change_event();
		}
	}
	
	/// <summary>
	/// The Conditional attributes drop calls to this method from builds without UNITY_EDITOR or
	/// DEBUG. The server's reply is queued as a pending chest by
	/// on_debug_award_ranked_chest_result.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public void debug_add_ranked_chest(ChestType chest_type)
	{
		if (chest_type == ChestType.Invalid)
		{
			return;
		}
		
		if (NumRankedChests >= NumRankedChestSlots)
		{
			return;
		}
		
		var data = new Dictionary<string, object>();
		
		data["category"] = KEY_RANKED;
		data["type"] = ChestBase.CHEST_TYPE_STRINGS[chest_type];
		// The battle token is built from the current game time.
		data["battle_token"] = string.Format("debug_{0}", Main.CurrentTime);
		
		RESTfulServerCallManager.send(RESTfulActionType.DebugChestAwardChest, data, on_debug_award_ranked_chest_result);
	}
	
	/// <summary>
	/// Raises only the change event matching the chest's concrete type; any other type raises
	/// nothing.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public void debug_on_chest_updated(ChestBase chest)
	{
		if (chest == null)
		{
			return;
		}
		
		if (chest is ChestFree)
		{
			if (on_free_chest_change_event != null)
			{
				on_free_chest_change_event();
			}
		}
		else if (chest is ChestQuest)
		{
			if (on_quest_chest_change_event != null)
			{
				on_quest_chest_change_event();
			}
		}
		else if (chest is ChestRanked)
		{
			if (on_ranked_chest_change_event != null)
			{
				on_ranked_chest_change_event();
			}
		}
	}
	
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void editor_validate()
	{
		for (int i = 0; i < m_resource_ids_chest.Count; ++i)
		{
			if (m_resource_ids_chest[i].ChestType == ChestType.Invalid)
			{
			}
		}
	}

	/// <summary>
	/// Must mirror remove_listeners so shutdown detaches every handler that setup attached.
	/// </summary>
	private void add_listeners()
	{
		BattleManager.on_battle_rewards_available_event += on_battle_rewards_available_listener;
		BattleManager.on_match_making_end_event += on_match_making_end_listener;
		ChestBase.on_chest_open_event += on_chest_open_listener;
	}
	
	private void remove_listeners()
	{
		BattleManager.on_battle_rewards_available_event -= on_battle_rewards_available_listener;
		BattleManager.on_match_making_end_event -= on_match_making_end_listener;
		ChestBase.on_chest_open_event -= on_chest_open_listener;
	}
	
	/// <summary>
	/// The chest is only queued and announced here; it takes a slot only through
	/// add_pending_ranked_chest_to_slot.
	/// </summary>
	private void add_pending_ranked_chest(ChestRanked chest)
	{
		m_pending_ranked_chests.Add(chest);
		
		if (on_pending_ranked_chest_added_event != null)
		{
			on_pending_ranked_chest_added_event(chest);
		}
	}
	
	/// <summary>
	/// Unlike refresh_chests, this neither checks nor sets m_is_polling, though its response still
	/// clears it.
	/// </summary>
	private void get_chests_from_server()
	{
		RESTfulServerCallManager.send(RESTfulActionType.ChestGetAllChests, on_chest_get_all_result);
	}
	
	/// <summary>
	/// Each section is read by its key and passed to its own updater; a section whose value is not
	/// the expected dictionary or list is skipped, leaving that kind of chest unchanged.
	/// </summary>
	private void update_chests(IDictionary chests)
	{
		var free_chests = chests[KEY_FREE] as Dictionary<string, object>;
		if (free_chests != null)
		{
			update_free_chests(free_chests);
		}
		
		var battle_chests = chests[KEY_RANKED] as Dictionary<string, object>;
		if (battle_chests != null)
		{
			update_ranked_chests(battle_chests);
		}
		
		var quest_chests = chests[KEY_QUEST] as List<object>;
		if (quest_chests != null)
		{
			update_quest_chests(quest_chests);
		}
	}
	
	#region Server Callbacks
	
	private void on_debug_award_ranked_chest_result(object obj)
	{
		var data = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(data))
		{
			return;
		}
		
		IDictionary chest_data = null;
		if (!DictHelper.try_get_object(data.ResponseData, "chest", out chest_data))
		{
			return;
		}
		
		var new_chest = update_ranked_chest(chest_data);
		// Only a chest whose slot number is a valid index into the current RankedChests array is
		// queued as pending.
		if (!RankedChests.is_index_valid(new_chest.SlotNumber))
		{
			return;
		}
		
		add_pending_ranked_chest(new_chest);
	}

	/// <summary>
	/// The polling flag is cleared first so a failed reply still allows the next poll. Failures
	/// raise on_loaded_event(false) only during the initial load; once set up, a successful refresh
	/// raises no load event.
	/// </summary>
	private void on_chest_get_all_result(object obj)
	{
		m_is_polling = false;
		
		var data = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(data, KEY_CHESTS))
		{
			if (!IsSetup && on_loaded_event != null)
			{
				on_loaded_event(this, false);
			}
			return;
		}
		
		IDictionary chests = data.ResponseData[KEY_CHESTS] as IDictionary;
		if (chests == null)
		{
			if (!IsSetup && on_loaded_event != null)
			{
				on_loaded_event(this, false);
			}
			return;
		}
		
		update_chests(chests);

		if (IsSetup)
		{
			return;
		}
		
		IsSetup = true;
		if (on_loaded_event != null)
		{
			on_loaded_event(this, true);
		}
	}
	
	/// <summary>
	/// Each list element is one arena's dictionary from chest-type name to definition data, and its
	/// position becomes the arena number, so a list of two dictionaries yields arenas 0 and 1. Any
	/// unknown type name or malformed entry stops the parse with false, leaving m_definitions
	/// partly filled.
	/// </summary>
	private bool setup_chest_info(object obj)
	{
		var response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response, KEY_CHESTS))
		{
			return false;
		}
		
		IList chests = response.ResponseData[KEY_CHESTS] as IList;
		if (chests == null)
		{
			return false;
		}
		m_definitions = new Dictionary<int, Dictionary<ChestType, ChestDefinition>>(chests.Count);
		
		int arena = 0;
		foreach (var arena_data in chests)
		{
			var arena_chests = arena_data as IDictionary;
			if (arena_chests == null)
			{
				return false;
			}
			var defs = new Dictionary<ChestType, ChestDefinition>(arena_chests.Count);
			
			foreach (DictionaryEntry entry in arena_chests)
			{
				string key = entry.Key as string;
				ChestType chest_type = ChestType.Invalid;
				if (string.IsNullOrEmpty(key) || !ChestBase.CHEST_TYPES.TryGetValue(key, out chest_type))
				{
					return false;
				}
				
				IDictionary value = entry.Value as IDictionary;
				if (value == null)
				{
					return false;
				}
				defs[chest_type] = new ChestDefinition(arena, chest_type, value);
				
				// With several arenas, the free definition parsed last sets FreeChestDuration.
				if (chest_type == ChestType.Free)
				{
					FreeChestDuration = defs[chest_type].UnlockDuration;
				}
			}
			
			m_definitions[arena] = defs;
			++arena;
		}
		
		return true;
	}
	
	/// <summary>
	/// Only a successful parse continues to the chest fetch; the final loaded event then comes from
	/// on_chest_get_all_result.
	/// </summary>
	private void on_get_chest_info_result(object obj)
	{
		if (setup_chest_info(obj))
		{
			refresh_chests();
		}
		else if (on_loaded_event != null)
		{
			on_loaded_event(this, false);
		}
	}
	
	/// <summary>
	/// Entries are matched to existing free chests by chest_id so current objects are updated in
	/// place; a new chest is added only if its data applies. Chests that the data does not mention
	/// stay in the list.
	/// </summary>
	private void update_free_chests(Dictionary<string, object> chests)
	{
		foreach (var pair in chests)
		{
			var chest_data = pair.Value as IDictionary;
			if (chest_data == null)
			{
				continue;
			}
			
			var chest_id = chest_data["chest_id"] as string;
			if (string.IsNullOrEmpty(chest_id))
			{
				continue;
			}
			
			bool is_new_chest = false;
			var chest = FreeChests.Find(x => x.ChestID == chest_id);
			if (chest == null)
			{
				chest = new ChestFree();
				is_new_chest = true;
			}
			
			if (chest.apply_data(chest_data) && is_new_chest)
			{
				FreeChests.Add(chest);
			}
		}
		
		// Ascending by remaining seconds, which NextFreeChestSecondsRemaining and
		// TimeNextFreeChest rely on.
		FreeChests.Sort((x, y) => { return x.UnlockSecondsRemaining.CompareTo(y.UnlockSecondsRemaining); });
		if (FreeChests.Count > 0 && FreeChests[0].TimeUnlock.HasValue)
		{
			var tt = FreeChests[0].TimeUnlock.Value - 60.0; // Poll 60 seconds before the timer ends.
			// A poll is scheduled only if that time is more than 60 s from now and earlier than
			// any poll already planned. With the time now 1000, an unlock at 1300 gives 1240,
			// which is kept; an unlock at 1100 gives 1040, not past 1060, so nothing is scheduled.
			if (tt > Main.CurrentTime + 60.0 && tt < m_time_refresh_chests)
			{
				m_time_refresh_chests = tt;
			}
		}
		
		if (on_free_chest_change_event != null)
		{
			on_free_chest_change_event();
		}
	}
	
	/// <summary>
	/// Only the first quest entry is used; with an empty list, or data that fails to apply, the
	/// event is not raised.
	/// </summary>
	private void update_quest_chests(List<object> chests)
	{
		if (chests == null || chests.Count == 0)
		{
			return;
		}
		
		if (QuestChest == null)
		{
			QuestChest = new ChestQuest();
		}
		
		if (!QuestChest.apply_data(chests[0] as IDictionary))
		{
			return;
		}
		
		if (on_quest_chest_change_event != null)
		{
			on_quest_chest_change_event();
		}
	}
	
	private void update_ranked_chests(Dictionary<string, object> chests)
	{
		// The slot count equals the number of entries the server sends, so it can change on any
		// update.
		NumRankedChestSlots = chests.Count;
		// A scratch array means slots absent from the data end up null; chests with missing data
		// or an out-of-range slot number are dropped.
		var battle_chests = new ChestRanked[NumRankedChestSlots];
		
		foreach (var pair in chests)
		{
			var chest_data = pair.Value as Dictionary<string, object>;
			var chest = update_ranked_chest(chest_data);
			if (chest == null)
			{
				continue;
			}
			
			if (!battle_chests.is_index_valid(chest.SlotNumber))
			{
				continue;
			}
			
			battle_chests[chest.SlotNumber] = chest;
		}
		
		// The existing array is kept when its size is unchanged, so code holding the RankedChests
		// reference sees the new contents.
		if (RankedChests == null || RankedChests.Length != NumRankedChestSlots)
		{
			RankedChests = new ChestRanked[NumRankedChestSlots];
		}
		
		for (int i = 0; i < RankedChests.Length; ++i)
		{
			RankedChests[i] = battle_chests[i];
		}
		
		if (on_ranked_chest_change_event != null)
		{
			on_ranked_chest_change_event();
		}
	}
	
	/// <summary>
	/// Reuses the ranked chest with the same chest_id from the current slots so existing references
	/// stay current, and schedules a refresh poll from its timer the same way update_free_chests
	/// does. Returns null when the data is missing or fails to apply.
	/// </summary>
	private ChestRanked update_ranked_chest(IDictionary chest_data)
	{
		if (chest_data == null)
		{
			return null;
		}
		
		var chest_id = chest_data["chest_id"] as string;
		if (string.IsNullOrEmpty(chest_id))
		{
			return null;
		}
		
		var chest = RankedChests != null ? Array.Find(RankedChests, x => x != null && x.ChestID == chest_id) : null;
		if (chest == null)
		{
			chest = new ChestRanked();
		}
		
		if (!chest.apply_data(chest_data))
		{
			return null;
		}
		
		if (chest.TimeUnlock.HasValue)
		{
			var tt = chest.TimeUnlock.Value - 60.0; // Poll 60 seconds before the timer ends.
			if (tt > Main.CurrentTime + 60.0 && tt < m_time_refresh_chests)
			{
				m_time_refresh_chests = tt;
			}
		}
        return chest;
    }
	
	#endregion
    
	#region BattleManager Listeners

	/// <summary>
	/// After a successful match, preloads the widget for the chest type the battle may award, ahead
	/// of the reward itself.
	/// </summary>
	private void on_match_making_end_listener(MatchMakingResult result)
	{
		if (result != MatchMakingResult.Success)
		{
			return;
		}
		
		if (Main.BattleManager.PotentialChestReward == ChestType.Invalid)
		{
			return;
		}
		
		var chest_rid = get_chest_resource_id(Main.BattleManager.PotentialChestReward);
		if (chest_rid != null && chest_rid.IsValid)
		{
			ResourceManager.preload<WidgetChest>(chest_rid);
		}
	}
	
	/// <summary>
	/// A battle chest goes to the pending list, not straight into a slot.
	/// </summary>
	private void on_battle_rewards_available_listener(BattleRewards rewards)
	{
		if (rewards.Chest != null)
		{
			add_pending_ranked_chest(rewards.Chest);
		}
	}
	
	#endregion
	
	#region ChestBase Listeners
	
	/// <summary>
	/// Removes the opened chest locally and raises its change event at once, then re-fetches all
	/// chests from the server.
	/// </summary>
	private void on_chest_open_listener(ChestBase chest, ChestRewardData data)
	{
		if (chest is ChestFree)
		{
			FreeChests.Remove(chest as ChestFree);
			if (on_free_chest_change_event != null)
			{
				on_free_chest_change_event();
			}
		}
		else if (chest is ChestQuest)
		{
			QuestChest = null;
            if (on_quest_chest_change_event != null)
			{
				on_quest_chest_change_event();
			}
		}
		else if (chest is ChestRanked)
		{
			var rc = chest as ChestRanked;
			// Relies on SlotNumber being a valid index into RankedChests.
			RankedChests[rc.SlotNumber] = null;
			if (on_ranked_chest_change_event != null)
			{
				on_ranked_chest_change_event();
			}
		}
		
		get_chests_from_server();
	}
	
	#endregion
    
	#region MonoBehaviour Functions
	
	private void Update()
	{
		// Polls only after setup, with no request in flight, once the scheduled time has been
		// reached.
		if (!IsSetup || m_is_polling || Main.CurrentTime < m_time_refresh_chests)
		{
			return;
		}
		
		// With the schedule cleared before the request, the next poll time comes only from the
		// incoming chest data.
		m_time_refresh_chests = double.MaxValue; // As a precaution.
		
		refresh_chests();
	}
	
	private void Awake()
	{
		// Registers this component as the singleton instance.
		Instance = this;
	}
	
	#endregion
}
