/*
 * Main hub screen showing the player and clan names, the ranked chest slots, an arena preview and
 * debug match controls. The battle button passes through tutorial and chest checks before
 * matchmaking starts. Ranked chest slots are laid out from ChestManager on show and on change
 * events, and a single coroutine flies pending chests into their slots one at a time. Each profile
 * result swaps the arena preview and records the previous and new arena IDs. An arena change then
 * opens ScreenArenas once, either at once or on this screen's next show event if a transition is
 * running.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using System.Linq;

// Screen that lists primary game modes you can play
public class ScreenHome : ScreenBase {
	//====================================
	// Private
	//====================================
	[System.Serializable]
	private class ChestRankedAnimationDefinition {
		// Animations played for the corresponding number of chest slots
		[SerializeField] public AnimationClip[] m_animation_clips_spawn;
	}

	//====================================
	// Variables
	//====================================
	[SerializeField] private float 						m_flyoff_cooldown = 1.5f;
	[SerializeField] private Transform 					m_arena_anchor;
	[SerializeField] private Transform					m_battle_button_flyoff_anchor = null;
	[SerializeField] private UIToggle					m_debug_toggle_match_token = null;
	/// <summary>
	/// Entries are looked up by how many spawn clips they hold, so each entry's clip count should
	/// match one possible slot count.
	/// </summary>
	[SerializeField] private ChestRankedAnimationDefinition[]	m_definitions_chest_ranked_animations;
	[SerializeField] private GameObject					m_display_debug = null;
	[SerializeField] private UIGrid						m_grid_ranked_chests;
	[SerializeField] private UIInput					m_input_force_hand = null;
	[SerializeField] private UIInput					m_input_match_token = null;
	[SerializeField] private UILabel					m_label_clan_name = null;
	[SerializeField] private UILabel					m_label_player_name = null;
	[SerializeField] private GameObject[]				m_multiplayer_locked_content;
	[SerializeField] private GameObject[]				m_multiplayer_content;
	[SerializeField] private float 						m_ranked_chest_spawn_interval = 0.5f;
	[SerializeField] private TweenScale 				m_tween_scale_trophy_count;
	[SerializeField] private WidgetTutorialProgress		m_widget_tutorial_progress;

	/// <summary>
	/// Handle of the running pending-chest coroutine, or null when none runs. The pending-chest
	/// listener checks it to avoid starting a second one.
	/// </summary>
	private Coroutine m_coroutine_pending_chests;
	/// <summary>
	/// Time of the last flyoff in unscaled seconds. Awake sets it to minus the cooldown so the
	/// first click is not throttled.
	/// </summary>
	private float m_last_flyoff_time = -1f;
	private WidgetChestSlotRanked[]						m_ranked_chest_slots;
	/// <summary>
	/// WaitForSeconds built once in Awake from the interval and reused for every pending-chest
	/// step.
	/// </summary>
	private YieldInstruction							m_ranked_chest_spawn_interval_yield;

	private WidgetArenaPreview							m_widget_arena_preview;

	/// <summary>
	/// Arena IDs from the last two profile results, where -1 means none. m_old_arena goes back to
	/// -1 once ScreenArenas has been shown for a change.
	/// </summary>
	private int m_new_arena = -1;
	private int m_old_arena = -1;

	//----------------------------------
	//	MARK: Save
	//----------------------------------
	private const string SHOULD_SHOW_DEBUG_DISPLAY_SAVE_KEY = "ScreenHome::ShouldShowDebugDisplay";
	private const string MATCH_TOKEN_SAVE_KEY = "ScreenHome::MatchToken";

	//====================================
	// Properties
	//====================================
	public static bool ShouldShowDisplayDebug {
		// Reads false outside debug builds whatever value is saved.
		get { return Debug.isDebugBuild && SaveSystem.get_bool(SHOULD_SHOW_DEBUG_DISPLAY_SAVE_KEY, false); }
		set {
			// Saved first, so the getter used below already returns the new value when the live
			// screen's debug panel is updated.
			SaveSystem.set_bool(SHOULD_SHOW_DEBUG_DISPLAY_SAVE_KEY, value);
			if(MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>()) {
				NGUITools.SetActive(MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().m_display_debug, ShouldShowDisplayDebug);
			}
		}
	}

	/// <summary>
	/// Held only in memory. The setter refreshes the multiplayer and locked buttons immediately if
	/// the home screen is active.
	/// </summary>
	private static bool s_should_show_multiplayer_content;
	public static bool ShouldShowMultiplayerContent {
		get { return s_should_show_multiplayer_content; }
		set {
			s_should_show_multiplayer_content = value;
			if(MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>()) {
				MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().refresh_secondary_buttons();
			}
		}
	}
		
	public WidgetChestSlotRanked[] RankedChestSlots {
		get {return m_ranked_chest_slots;}
	}

	//====================================
	// Unity
	//====================================
	protected override void Awake() {
		base.Awake();

		// Cache references
		m_ranked_chest_slots = GameHelperVelrerio.get_sorted_components_in_direct_children<WidgetChestSlotRanked>(m_grid_ranked_chests, true);
		m_ranked_chest_spawn_interval_yield = new WaitForSeconds(m_ranked_chest_spawn_interval);
		// Example: with a 1.5 s cooldown the stored time becomes -1.5, so at unscaled time 0 the
		// difference is already 1.5 and the first click passes.
		m_last_flyoff_time = -m_flyoff_cooldown;
	}
	
	//====================================
	// ScreenHome
	//====================================
	public void on_activity_log_click() {
		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenActivityLog>().show_battles();
	}

	public void on_arena_click() {
		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenArenas>().show();
	}

	public void on_find_match_click() {
		// After multiplayer unlocks, fewer than 10 non-tower cards shows an open-chests hint
		// instead of a battle. Full slots with the warning enabled show a popup instead.
		if(MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>()) {
			
			if(Main.CardManager.InventoryCountNonTower < 10) {

				// Example: last flyoff at 3.0 s and a click at 4.0 s gives 1.0 < 1.5, so the click
				// is dropped with no message.
				if(Time.unscaledTime - m_last_flyoff_time < m_flyoff_cooldown) {
					return;
				}
				Choreography.Options options = new Choreography.Options();
				options.Text = Localization.Get("DESCRIPTION_OPEN_CHESTS");
				options.ChoreographyOrigin = m_battle_button_flyoff_anchor;
				MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffScreenTextUpLarge>(options);
				m_last_flyoff_time = Time.unscaledTime;
				return;
			} else {
				// The popup receives find_battle as its callback, so the match starts only from
				// the popup. The return skips the direct call at the end.
				if(MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull && PopupChestSlotsFull.ShouldShowChestSlotsFullWarning) {
					MonoBehaviourSingleton<PopupManager>.Instance.get<PopupChestSlotsFull>().show(Localization.Get("PHRASE_CHEST_SLOTS_FULL"), Localization.Get("DESCRIPTION_CHEST_SLOTS_FULL"), find_battle);
					return;
				}
			}
		} else {
			// Before the multiplayer tutorial is complete, full chest slots block the battle with
			// a throttled tutorial flyoff. Otherwise the battle starts.
			if(MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull) {
				if(Time.unscaledTime - m_last_flyoff_time < m_flyoff_cooldown) {
					return;
				}
				Choreography.Options options = new Choreography.Options();
				options.Text = Localization.Get("TUTORIAL_DESCRIPTION_CHEST_SLOTS_FULL");
				options.ChoreographyOrigin = m_battle_button_flyoff_anchor;
				MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffScreenTextUpLarge>(options);
				m_last_flyoff_time = Time.unscaledTime;
				return;
			}
		}
		find_battle();
	}

	public void on_training_click() {
		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenTrainingMatches>().show();
	}

    public void on_trophy_count_click() {
		// Toggles the trophy counter. When it turns on, the tween is reset so it plays from the
		// beginning each time.
		bool should_show = !m_tween_scale_trophy_count.gameObject.activeInHierarchy;

		NGUITools.SetActive(m_tween_scale_trophy_count, should_show);
		if(should_show) {
			m_tween_scale_trophy_count.ResetToBeginning();
			m_tween_scale_trophy_count.PlayForward();
		}
    }

	public void on_inbox_click() {
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupInbox>().show();
	}

	public void on_leaderboards_click() {
		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenLeaderboards>().show();
	}

	public void on_player_profile_click() {
		// Input stays disabled until on_get_profile enables it again and opens the profile popup.
		disable_input(this);

		Main.PlayerProfileManager.get_profile(on_get_profile);
	}

	//====================================
	// ScreenBase
	//====================================
	override public bool navigate_backwards() {
		// Returns false in every case. The quit popup opens only while input is enabled.
		if(!InputDisabled) {
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupQuitGame>().show();
		}
		return false;
	}

	//====================================
	// Screen
	//====================================
	override protected void add_listeners() {
		base.add_listeners();

		ChestManager.on_pending_ranked_chest_added_event += on_pending_ranked_chest_added_listener;
		ChestManager.on_ranked_chest_change_event += on_ranked_chest_change_listener;
		Main.PlayerProfileManager.on_display_name_set_event += on_display_name_set_listener;
		// Both the refreshed-profile event and the profile request made on show land in
		// on_get_profile_callback, so the preview and arena tracking update from either source.
		Main.PlayerProfileManager.on_player_profile_refreshed_event += on_get_profile_callback;
		// Used to pick up an arena change that was held back while a screen transition was
		// running.
		on_screen_show_event += on_screen_show_listener;
	}

	override protected void remove_listeners() {
		base.remove_listeners();

		ChestManager.on_pending_ranked_chest_added_event -= on_pending_ranked_chest_added_listener;
		ChestManager.on_ranked_chest_change_event -= on_ranked_chest_change_listener;
		Main.PlayerProfileManager.on_display_name_set_event -= on_display_name_set_listener;
		Main.PlayerProfileManager.on_player_profile_refreshed_event -= on_get_profile_callback;
		on_screen_show_event -= on_screen_show_listener;
	}

	//----------------------------------
	//	MARK: Animations
	//----------------------------------
	override protected void on_dismiss_start() {
		base.on_dismiss_start();

		// Clearing the handle lets the next pending-chest event start a fresh coroutine. The arena
		// preview goes back to its pool, and a new one is made on the next profile result.
		m_coroutine_pending_chests = null;
		pool_arena_preview();
	}

	override protected void on_show_start() {
		base.on_show_start();

		// Tutorial progress is refreshed here with false. The pending-chest coroutine passes true
		// once its chests have landed.
		if (!ShouldShowMultiplayerContent && m_widget_tutorial_progress != null) {
			m_widget_tutorial_progress.refresh(false);
		}

		update_ranked_chests();

		m_label_player_name.text = Main.PlayerProfileManager.LocalProfile.PlayerName;

		// The clan name stays blank until ClanManager is set up and the player has a current clan.
		if (MonoBehaviourSingleton<ClanManager>.Instance.IsSetup && MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan != null) {
			m_label_clan_name.text = MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan.ClanName;
		} else {
			m_label_clan_name.text = string.Empty;
		}

		NGUITools.SetActive(m_display_debug, ShouldShowDisplayDebug);
		NGUITools.SetActive(m_tween_scale_trophy_count, false);
		// Restores the last saved debug match token, which find_battle advances after each debug
		// match.
		m_input_match_token.value = SaveSystem.get_string(MATCH_TOKEN_SAVE_KEY, string.Empty);

		refresh_secondary_buttons();

		// The profile arrives through a callback, and on_get_profile_callback ignores it if this
		// screen is no longer showing.
		Main.PlayerProfileManager.get_profile(on_get_profile_callback);
	}

	private void on_display_name_set_listener(bool success)
	{
		m_label_player_name.text = Main.PlayerProfileManager.LocalProfile.PlayerName;
	}

	//----------------------------------
	//	MARK: Ranked chest UI callbacks
	//----------------------------------
	private void on_pending_ranked_chest_added_listener(ChestRanked chest)
	{
		// Only one pending-chest coroutine starts from here. Chests added while it runs are picked
		// up by its loop, which rechecks the pending count on each step.
		if(m_coroutine_pending_chests == null)
		{
			m_coroutine_pending_chests = StartCoroutine(pending_chest_coroutine());
		}
	}

	private void on_ranked_chest_change_listener() {
		update_ranked_chests();
	}
	
	//----------------------------------
	//	MARK: Profile UI callbacks
	//----------------------------------
	private void on_get_profile(PlayerProfile profile) {
		enable_input(this);

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().show(profile);
	}

	private void on_screen_show_listener(ScreenBase screen) {
		// Reacts only to this screen's own show event, to run an arena change that was held back
		// by a transition.
		if (screen == this) 
		{
			try_show_arena_change();
		}
	}

	private void on_get_profile_callback(PlayerProfile arg_profile) {
		if(!IsShowing) {
			return;
		}

		if(arg_profile == null) {
			return;
		}
			
		// The preview is replaced only when the profile's arena is found and has a resource ID.
		// Otherwise the old preview and the arena IDs stay as they were.
		Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ID == arg_profile.ArenaID);
		if(arena == null) {
			return;
		}

		// Swap preview.
		ResourceID resourceID = ResourceRecords.Instance.get_resource_id(arena.ArenaPreviewResourcePath);
		if(resourceID == null)
		{
			return;
		}

		// The previous preview returns to its pool before the new one is created under the arena
		// anchor.
		pool_arena_preview();
		m_widget_arena_preview = ResourceManager.create<WidgetArenaPreview>(resourceID, m_arena_anchor, reset_transform:false);
		m_widget_arena_preview.gameObject.SetActive(true);

        // Shifts the arena history. Example: a first result with ArenaID 3 gives old -1 and new 3,
        // so no change screen opens; a later result with 4 gives old 3 and new 4.
        m_old_arena = m_new_arena;
        m_new_arena = arg_profile.ArenaID;
		
        // During a screen transition the change is deferred, and on_screen_show_listener retries
        // it when this screen's show event fires.
        if(!MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning) {
            try_show_arena_change();
        } 
	}

    private void try_show_arena_change() {
        // Example: old 3 and new 4 with TutorialArenas completed opens ScreenArenas(3, 4) and
        // resets old to -1 so it opens only once. Without that tutorial, old stays set and a later
        // show event can retry until the next profile result shifts it.
        if(m_old_arena != -1 && m_old_arena != m_new_arena) 
		{
			if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialArenas>())
			{
				MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenArenas>().show(m_old_arena, m_new_arena);
				m_old_arena = -1;
			}
        }
    }
		
	private void pool_arena_preview() {
		if (m_widget_arena_preview != null) {
			m_widget_arena_preview.return_to_pool();
			m_widget_arena_preview = null;
		}
	}

	private void refresh_secondary_buttons() {
		NGUITools.SetActive(m_multiplayer_content, ShouldShowMultiplayerContent);
		NGUITools.SetActive(m_multiplayer_locked_content, (!ShouldShowMultiplayerContent));
	}

	//----------------------------------
	//	MARK: Find Battle
	//----------------------------------
	private void find_battle() {
		dismiss();
		// The token and forced hand are read only in debug builds, and release builds pass null
		// for both. The token is used only while the debug toggle is on, and is trimmed and
		// lowercased first.
		string token = (Debug.isDebugBuild && m_debug_toggle_match_token.value) ? m_input_match_token.value.Trim().ToLower() : null;
		string input_hand_string = Debug.isDebugBuild ? m_input_force_hand.value : null;
		Main.BattleManager.find_battle(token, false, -1, input_hand_string);

		// In debug mode, increment the match token if it's an int so that users don't have to retype the same token over and over again.
		if (Debug.isDebugBuild && m_debug_toggle_match_token.value)
		{
			// Trailing digits are incremented in the saved token. Example: "match42" matches "42"
			// at index 5 and is saved as "match43". A token with no trailing digits, or with
			// digits too large for TryParse, is saved unchanged.
			Match match = Regex.Match(token, @"(\d+)$");
			int int_match = 0;
			if (match.Success && int.TryParse(match.Value, out int_match))
			{
				int_match++; // Increment since we want the next token, not this one.
				token = token.Substring(0, match.Index) + int_match;
			}
			SaveSystem.set_string(MATCH_TOKEN_SAVE_KEY, token);
			Main.save();
		}
	}

	//----------------------------------
	//	MARK: Ranked chest UI
	//----------------------------------
	private void update_ranked_chests()
	{
		int num_ranked_chest_slots = MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChestSlots;

		// Picks the definition whose clip count equals the slot count. Example: 4 slots selects
		// the 4-clip definition, and slot i gets its clip i. With no match, the slots keep the
		// clips they already have.
		ChestRankedAnimationDefinition animation_definition = System.Array.Find(m_definitions_chest_ranked_animations, x => x.m_animation_clips_spawn.Length == num_ranked_chest_slots);

		// Update chest icons and animations
		for(int slot_index = 0; slot_index < m_ranked_chest_slots.Length; ++slot_index)
		{
			WidgetChestSlotRanked chest_slot_ranked = m_ranked_chest_slots[slot_index];

			// Slots past the unlocked count are hidden but still populated, with null where
			// ChestManager has no chest at that index.
			bool should_chest_slot_be_active = slot_index < num_ranked_chest_slots;
			NGUITools.SetActive(chest_slot_ranked, should_chest_slot_be_active);
			if(should_chest_slot_be_active && animation_definition != null)
			{
				// Assign animation
				chest_slot_ranked.AnimationClipChestSpawn = animation_definition.m_animation_clips_spawn[slot_index];
			}

			chest_slot_ranked.populate(MonoBehaviourSingleton<ChestManager>.Instance.RankedChests.is_index_valid(slot_index) ? MonoBehaviourSingleton<ChestManager>.Instance.RankedChests[slot_index] : null);
		}

		// Reposition grid
		m_grid_ranked_chests.Reposition();

		// Trigger chest fly in animations for any pending remote chests.
		if(MonoBehaviourSingleton<ChestManager>.Instance.NumPendingRankedChests > 0)
		{
			m_coroutine_pending_chests = StartCoroutine(pending_chest_coroutine());
		}
	}

	private IEnumerator pending_chest_coroutine()
	{
		for(; MonoBehaviourSingleton<ChestManager>.Instance.NumPendingRankedChests > 0;)
		{
			// Flyoff next pending chest
			int slot_index = MonoBehaviourSingleton<ChestManager>.Instance.add_pending_ranked_chest_to_slot();
			if(!m_ranked_chest_slots.is_index_valid(slot_index))
			{
				continue;
			}
			WidgetChestSlotRanked slot = m_ranked_chest_slots[slot_index];
			ChestRanked chest = MonoBehaviourSingleton<ChestManager>.Instance.RankedChests[slot_index];
			slot.populate(chest, was_pending:true);

			// One chest lands per interval, spaced by the cached wait.
			yield return m_ranked_chest_spawn_interval_yield;
		}

		// After the last pending chest, tutorial progress is refreshed with true while multiplayer
		// content is hidden. The handle is then cleared so a new coroutine can start.
		if (!ShouldShowMultiplayerContent && m_widget_tutorial_progress != null) {
			m_widget_tutorial_progress.refresh(true);
		}

		m_coroutine_pending_chests = null;
	}
}
