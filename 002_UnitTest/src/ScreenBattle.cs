/*
 * Runs the battle screen's user interface. It turns pointer input, card widget events and battle
 * events into card and unit selection, delayed move, attack and card previews, and card plays,
 * moves and attacks sent to the Battle. While the screen is shown, add_listeners subscribes to
 * static events on Battle, units, cards, input and the mulligan widget, and remove_listeners
 * unsubscribes them. Selection lives in SelectedCard and SelectedUnit, which only select_card and
 * select_unit change. These two methods call each other to keep the local tower unit paired with
 * the tower card. The screen also drives turn banners, end-turn button states, low-time warnings
 * with a looping sound, enemy card and mana coin displays, mulligan hand-off and the outro. A
 * battle must be assigned through show(Battle) before the base show runs, because most methods
 * read m_battle without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScreenBattle : ScreenWorldBase
{
	//Constants
	private const int ANIMATION_CLIP_INDEX_TURN_BANNER_NORMAL = 0;
	private const int ANIMATION_CLIP_INDEX_TURN_BANNER_LONG = 1;

	/// <summary>
	/// This key is read and written through SaveSystem, so the count of confirm-end-turn popups
	/// shown persists between battles and sessions, and the limit in on_end_turn_click applies
	/// across them.
	/// </summary>
	private const string END_TURN_EARLY_POPUP_COUNT_SAVE_KEY = "ScreenBattle::EndTurnEarlyPopupCount";

	/// <summary>
	/// Seconds after a board release during which a second release on the same tile is ignored. For
	/// example, a release at realtime 5.0 blocks a repeat on that tile until 6.0.
	/// </summary>
	private const float BOARD_INPUT_DELAY = 1f;
	/// <summary>
	/// Used only by the non-instant path of cancel_board_hover, so a preview stays visible for a
	/// quarter second while the pointer drags to the next tile.
	/// </summary>
	private const float PREVIEW_CLEAR_DELAY = 0.25f;
	private const float SOUND_LOOP_DELAY = 1f;

	/// <summary>
	/// These waits are cached once as statics and reused on every yield, instead of being allocated
	/// each time the arrow or sound loop runs.
	/// </summary>
	private static readonly WaitForSeconds END_TURN_ARROW_WAIT = new WaitForSeconds(10f);
	private static readonly WaitForSeconds SOUND_LOOP_WAIT = new WaitForSeconds(ScreenBattle.SOUND_LOOP_DELAY);

	//Events
	public static event Action<WidgetCardBase> on_card_deselect_event = null;
	public static event Action<WidgetCardBase, IntVector2> on_card_drag_event = null;
	public static event Action<WidgetCardBase> on_card_select_event = null;
	public static event Action on_round_counter_click_event = null;
	public static event Action on_turn_tweens_complete_event = null;
	public static event Action<WorldObjectUnit, IntVector2> on_unit_board_release_event = null;
	public static event Action<WidgetCardBase> on_unit_card_dismiss_event = null;
	public static event Action<WidgetCardBase> on_unit_card_show_event = null;
	public static event Action on_unit_deselect_event = null;
	public static event Action<WorldObjectUnit, IntVector2> on_unit_drag_event = null;
	public static event Action<WorldObjectUnit> on_unit_select_event = null;

	//Serialize Fields
	[SerializeField] Transform m_debug_card_parent = null;
	[SerializeField] GameObject m_display_disconnected = null;
	[SerializeField] GameObject m_display_end_turn_arrow = null;
	[SerializeField] GameObject m_display_end_turn_available = null;
	[SerializeField] GameObject m_display_end_turn_enemy_turn = null;
	[SerializeField] GameObject m_display_end_turn_ready = null;
	[SerializeField] GameObject m_display_end_turn_unavailable = null;
	[SerializeField] GameObject m_display_enemy_turn = null;
	[SerializeField] GameObject m_display_exit = null;
	[SerializeField] GameObject m_display_header = null;
	[SerializeField] GameObject m_display_local_emote = null;
	/// <summary>
	/// These arrays are toggled as a group in show_turn_coroutine, when exactly one turn or exactly
	/// two turns remain of the ten-round count.
	/// </summary>
	[SerializeField] GameObject[] m_display_local_one_turn_left = null;
	[SerializeField] GameObject m_display_local_turn = null;
	[SerializeField] GameObject[] m_display_local_two_turns_left = null;
	[SerializeField] GameObject m_display_opponent_disconnect = null;
	[SerializeField] GameObject m_display_opponent_reconnect = null;
	[SerializeField] GameObject m_display_round = null;
	[SerializeField] GameObject m_display_skip = null;
	[SerializeField] GameObject m_display_surrender = null;
	[SerializeField] GameObject m_display_timer = null;
	[SerializeField] GameObject m_display_turn_time_low = null;
	[SerializeField] WidgetEmoteSlot m_emote_slot_enemy = null;
	[SerializeField] WidgetEmoteSlot m_emote_slot_local = null;
	[SerializeField] Transform m_enemy_played_card_anchor = null;
	[SerializeField] Transform m_enemy_played_card_parent = null;
	[SerializeField] UIGrid m_grid_status_effects = null;
	[SerializeField] UIGrid m_grid_abilities = null;
	/// <summary>
	/// These objects are hidden in on_show_start. They are shown again after the first turn banner
	/// starts, or when the mulligan times out.
	/// </summary>
	[SerializeField] GameObject[] m_hide_from_mulligan_objects = null;
	[SerializeField] UILabel m_label_round = null;
	[SerializeField] WidgetMulligan m_mulligan = null;
	[SerializeField] Transform m_object_card_drag = null;
	[SerializeField] PlayMusicData m_play_music_battle = null;
	[SerializeField] PlaySoundData m_play_sound_cheer_awww = null;
	[SerializeField] PlaySoundData m_play_sound_cheer_big = null;
	[SerializeField] PlaySoundData m_play_sound_cheer_boo = null;
	[SerializeField] PlaySoundData m_play_sound_cheer_gasp = null;
	[SerializeField] PlaySoundData m_play_sound_cheer_small = null;
	[SerializeField] PlaySoundData m_play_sound_card_play_error = null;
	[SerializeField] PlaySoundData m_play_sound_card_played = null;
	[SerializeField] PlaySoundData m_play_sound_end_turn = null;
	[SerializeField] PlaySoundData m_play_sound_timed_out = null;
	[SerializeField] PlaySoundData m_play_sound_one_turn_left = null;
	[SerializeField] PlaySoundData m_play_sound_local_turn = null;
	[SerializeField] PlaySoundData m_play_sound_battle_begin = null;
	[SerializeField] PlaySoundData m_play_sound_mana_coin_played = null;
	[SerializeField] PlaySoundData m_play_sound_timer_low = null;
	[SerializeField] PlaySoundData m_play_sound_timer_low_interval = null;
	/// <summary>
	/// Awake wraps this value once in m_wait_outro_delay, so changing the field after Awake does
	/// not change the outro wait.
	/// </summary>
	[SerializeField] float m_outro_delay = 0f;
	[SerializeField] ParticleSystem m_particle_system_card_play = null;
	[SerializeField] WidgetHand m_player_hand = null;
	/// <summary>
	/// Both thresholds are in seconds and are compared with m_seconds using &lt;=. The critical
	/// sound only plays inside the loop that runs while time is at or below the low threshold.
	/// </summary>
	[SerializeField] float m_turn_time_threshold_critical = 0f;
	[SerializeField] float m_turn_time_threshold_low = 0f;
	[SerializeField] UITweener[] m_tweens_outro = null;
	[SerializeField] UITweener[] m_tweens_turn_time_critical = null;
	[SerializeField] UITweener[] m_tweens_turn_time_critical_looping = null;
	[SerializeField] UITweener[] m_tweens_turn_time_low = null;
	[SerializeField] Transform m_unit_card_anchor = null;
	[SerializeField] Transform m_widget_card_name_parent = null;
	[SerializeField] Transform m_widget_parent = null;
	[SerializeField] Transform m_widget_preview_parent = null;

	[Header("Cheering")]
	[SerializeField] float m_cheer_big_damage_threshold = 0.3f;
	[SerializeField] int m_cheer_big_local_mana_spawn_threshold = 5;
	[SerializeField] int m_cheer_big_enemy_mana_kill_threshold = 5;
	[SerializeField] int m_cheer_boo_local_mana_kill_threshold = 3;
	[SerializeField] int m_cheer_gasp_enemy_mana_spawn_threshold = 5;
	[SerializeField] float m_cheer_gasp_local_damage_threshold = 0.2f;
	[SerializeField] float m_cheer_small_damage_threshold = 0.1f;
	[SerializeField] int m_cheer_small_enemy_mana_kill_threshold = 4;

	[Header("Mana Coin")]
	[SerializeField] float m_delay_mana_coin_effect_enemy = 2f;
	[SerializeField] float m_delay_mana_coin_effect_local = 2f;

	[Header("Emote")]
	[SerializeField] float m_emote_show_duration = 0.5f;

	[Header("End Turn Tutorial Popup")]
	[SerializeField] int m_end_turn_early_popup_limit = 10;

	[Header("Preview")]
	[SerializeField] float m_extended_preview_range = 1f;
	[SerializeField] float m_played_card_show_duration = 0.5f;
	/// <summary>
	/// Scale that expanded cards shrink back to; m_scale_card_expanded_info is the scale they
	/// expand to.
	/// </summary>
	[SerializeField] Vector3 m_scale_card = new Vector3(0.37f, 0.37f, 1f);

	[Header("Info")]
	[SerializeField] Vector3 m_scale_card_expanded_info = Vector3.one;

	//Properties
	public WidgetCardBase SelectedCard { get; private set; }
	public WorldObjectUnit SelectedUnit { get; private set; }
	public WidgetBattlePlayerMana WidgetMana { get; private set; }

	/// <summary>
	/// True only in round 0 of TutorialBattle01 when the tutorial-improvements flag is on. It
	/// chooses the long banner clips below.
	/// </summary>
	public bool ShouldShowLongTurnBanner
	{
		get
		{
			return ABVariables.TUTORIAL_IMPROVEMENTS.Value && MonoBehaviourSingleton<TutorialManager>.Instance.CurrentTutorial is TutorialBattle01 && m_battle.Round == 0;
		}
	}
	public AnimationClip AnimationClipEnemyTurn
	{
		get
		{
			return ShouldShowLongTurnBanner ? m_animation_clip_enemy_turn_long : m_animation_clip_enemy_turn;
		}
	}
	public AnimationClip AnimationClipLocalTurn
	{
		get
		{
			return ShouldShowLongTurnBanner ? m_animation_clip_local_turn_long : m_animation_clip_local_turn;
		}
	}
	/// <summary>
	/// Reads default to 0 when nothing is saved yet. The private setter writes straight through to
	/// SaveSystem on every increment.
	/// </summary>
	public int EndTurnEarlyPopupCount
	{
		get { return SaveSystem.get_int(ScreenBattle.END_TURN_EARLY_POPUP_COUNT_SAVE_KEY, 0); }
		private set { SaveSystem.set_int(ScreenBattle.END_TURN_EARLY_POPUP_COUNT_SAVE_KEY, value); }
	}
	public bool IsDraggingCard { get { return m_is_dragging_card; } }
	public WidgetMulligan Mulligan { get { return m_mulligan; } }
	public WidgetHand PlayerHand { get { return m_player_hand; } }
	public Transform TransformEndTurnReady { get { return m_display_end_turn_ready.transform; } }
	public Transform TransformRound { get { return m_transform_round; } }

	//Member Variables
	Animation m_animation_enemy_turn = null;
	Animation m_animation_local_turn = null;
	AnimationClip m_animation_clip_enemy_turn = null;
	AnimationClip m_animation_clip_enemy_turn_long = null;
	AnimationClip m_animation_clip_local_turn = null;
	AnimationClip m_animation_clip_local_turn_long = null;
	Battle m_battle = null;
	Coroutine m_coroutine_board_hover = null;
	Coroutine m_coroutine_end_turn_arrow = null;
	Coroutine m_coroutine_unit_long_press = null;
	Coroutine m_coroutine_mulligan_time_out = null;
	Coroutine m_coroutine_turn_ending_sound_timer = null;
	WidgetCardExternalBase m_debug_selected_card = null;
	UITweener[] m_display_local_turn_tweens = null;
	UITweener[] m_display_enemy_turn_tweens = null;
	/// <summary>
	/// Both maps are keyed by unit InstanceID, so each unit has at most one preview widget and at
	/// most one info widget. The initial capacity of 35 only presizes the maps.
	/// </summary>
	Dictionary<int, WidgetBoardPreview> m_widgets_preview = new Dictionary<int, WidgetBoardPreview>(35);
	Dictionary<int, WidgetBoardUnitInfo> m_widgets_unit_info = new Dictionary<int, WidgetBoardUnitInfo>(35);
	/// <summary>
	/// m_selected_tile is the tile under the pointer. m_hovered_tile is the tile a pending or shown
	/// preview was requested for. m_previous_target_tile is the last released tile, which is used
	/// to drop repeat releases within BOARD_INPUT_DELAY.
	/// </summary>
	IntVector2 m_hovered_tile = null;
	bool m_is_dragging_card = false;
	bool m_is_end_turn_hidden = false;
	bool m_is_turn_time_critical = false;
	bool m_is_turn_time_low = false;
	WidgetCardBase m_played_card = null;
	string m_preview_id = null;
	/// <summary>
	/// Built in on_show_start from ABVariables.BATTLES_PREVIEW_DELAY, so each battle picks up the
	/// current value.
	/// </summary>
	WaitForSeconds m_preview_request_delay = null;
	IntVector2 m_previous_target_tile = null;
	Transform m_transform_round = null;
	IntVector2 m_selected_tile = null;
	WidgetCardBase m_selected_unit_card = null;
	Transform m_selected_unit_card_shrink_target = null;
	/// <summary>
	/// Realtime at which a card was selected, or 0 when none is selected. on_input_changed_listener
	/// ignores a board release within UIManager.LongPressDelay of this time.
	/// </summary>
	float m_time_card_selected = 0f;
	float m_time_next_allowed_input = 0f;
	UITweener m_tween_grid_abilities = null;
	UITweener m_tween_grid_status_effects = null;
	UITweener[] m_tweens_opponent_disconnect = null;
	UITweener[] m_tweens_opponent_reconnect = null;
	WaitForSeconds m_wait_outro_delay = null;
	WidgetCardName m_widget_card_name_selected = null;
	WidgetCardAbility[] m_widgets_card_ability = null;
	WidgetStatusEffect[] m_widgets_status_effect = null;

	//Static Methods
	static void restart_battle_tutorial_01()
	{
		MonoBehaviourSingleton<TutorialManager>.Instance.reset_tutorial<TutorialBattleIntro>();
		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenTrainingIntro>().show();
	}

	//Public Methods
	public override bool navigate_backwards()
	{
		if (m_battle != null && !m_battle.AllowResign)
		{
			return false;
		}

		//Disable input when mulliganing
		if (NGUITools.GetActive(m_mulligan))
		{
			return false;
		}

		if (base.navigate_backwards())
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSurrender>().show();
		}

		return false;
	}

	/// <summary>
	/// Calls to this method are kept only where DEBUG or UNITY_EDITOR is defined. It does nothing
	/// unless it is the local player's turn.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_select_card(CardReferenceBase card)
	{
		if (card == null || !m_battle.IsLocalPlayerTurn)
		{
			return;
		}

		// Only one debug card exists at a time. The previous one goes back to its pool before a
		// new one is created under m_debug_card_parent.
		if (m_debug_selected_card != null)
		{
			m_debug_selected_card.return_to_pool();
		}

		m_debug_selected_card = WidgetCardExternalBase.create(card, m_debug_card_parent);
		if (m_debug_selected_card != null)
		{
			select_card(m_debug_selected_card);
		}
	}

	/// <summary>
	/// The fields are cleared before the grids tween out, so a second call returns at the top. The
	/// card shrinks toward the unit's transform and returns itself to the pool when the shrink
	/// finishes. Each visible info grid is deactivated after the delay that play_tween returns.
	/// </summary>
	public void dismiss_unit_card()
	{
		if (m_selected_unit_card == null)
		{
			return;
		}

		// A local copy is kept because m_selected_unit_card is nulled before the dismiss event
		// fires.
		WidgetCardBase selected_card = m_selected_unit_card;
		m_selected_unit_card.shrink(m_scale_card, m_selected_unit_card_shrink_target, CardExpandSource.LongPressUnit, (WidgetCardBase x) => x.return_to_pool());
		m_selected_unit_card = null;
		m_selected_unit_card_shrink_target = null;
		if (m_grid_abilities.gameObject.activeSelf)
		{
			float delay = UIHelper.play_tween(m_tween_grid_abilities, false, false);
			GameHelper.wait_to_call(this, () => NGUITools.SetActive(m_grid_abilities, false), delay);
		}
		if (m_grid_status_effects.gameObject.activeSelf)
		{
			float delay = UIHelper.play_tween(m_tween_grid_status_effects, false, false);
			GameHelper.wait_to_call(this, () => NGUITools.SetActive(m_grid_status_effects, false), delay);
		}

		if (on_unit_card_dismiss_event != null)
		{
			on_unit_card_dismiss_event(selected_card);
		}
	}

	/// <summary>
	/// Clears any card and unit selection first. Once m_battle.NumEmotesSent reaches 30, a flyoff
	/// error is shown instead of the popup. Otherwise the emote popup is toggled.
	/// </summary>
	public void on_emote_click()
	{
		select_card(null);
		select_unit(null);
		if (m_battle.NumEmotesSent >= 30)
		{
			show_error_message(PlayerActionError.EmoteLimitReached, null);
			return;
		}
		PopupBattleEmotes panel = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupBattleEmotes>();
		if (panel.IsShowing)
		{
			panel.dismiss();
		}
		else
		{
			panel.show(m_battle);
		}
	}
	/// <summary>
	/// The confirm popup appears only when the local player can still act, the battle is neither a
	/// tutorial nor under a forced move, and the popup count is under the limit. The count rises
	/// before the popup shows; with a limit of 10, the eleventh early end turn skips the popup.
	/// end_turn is the confirm callback.
	/// </summary>
	public void on_end_turn_click()
	{
		bool is_in_real_battle = !(m_battle is BattleTutorial || m_battle.ForcedMove != null);
		if (local_player_has_remaining_actions() && is_in_real_battle && EndTurnEarlyPopupCount < m_end_turn_early_popup_limit)
		{
			++EndTurnEarlyPopupCount;
			string title = Localization.Get("TITLE_END_TURN");
			string message = Localization.Get("DESCRIPTION_CONFIRM_END_TURN");
			string yes = Localization.Get("LABEL_END_TURN");
			string no = Localization.Get("LABEL_KEEP_PLAYING");
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmation>().show(title, message, yes, no, end_turn);
		}
		else
		{
			end_turn();
		}
	}
	public void on_round_counter_click()
	{
		if (on_round_counter_click_event != null)
		{
			on_round_counter_click_event();
		}
	}
	public void on_exit_click()
	{
		Main.BattleManager.resign_battle();
	}
	public void on_skip_click()
	{
		if (m_battle != null && m_battle.AllowSkip)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSkipTutorial>().show();
		}
	}
	public void on_surrender_click()
	{
		if (m_battle == null || m_battle.AllowResign)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSurrender>().show();
		}
	}

	/// <summary>
	/// A null battle is still stored, but the screen is not shown.
	/// </summary>
	public void show(Battle battle)
	{
		m_battle = battle;
		if (m_battle == null)
		{
			return;
		}
		show();
	}

	//ScreenWorldBase Methods
	protected override void fetch_seconds()
	{
		m_seconds = m_battle.TurnSecondsRemaining;
	}

	//ScreenBase Methods
	protected override void on_show_start()
	{
		base.on_show_start();
		// Keeps the device screen awake for the whole battle. on_dismiss_start restores the system
		// setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		m_preview_request_delay = new WaitForSeconds(ABVariables.BATTLES_PREVIEW_DELAY.Value);
		m_is_turn_time_critical = false;
		m_is_turn_time_low = false;
		// End-turn elements start hidden in TutorialBattle01 with improvements on.
		// refresh_end_turn_button reveals them when a forced EndTurn move arrives.
		m_is_end_turn_hidden = ABVariables.TUTORIAL_IMPROVEMENTS.Value && BattleTutorial.is_battle_tutorial<TutorialBattle01>(m_battle);
		bool is_exitable = m_battle.AllowExit;
		bool is_skippable = m_battle.AllowSkip;
		// The emote button and the timer display share this flag, so both are hidden in tutorials
		// when tutorial improvements are on.
		bool display_local_emote = !(ABVariables.TUTORIAL_IMPROVEMENTS.Value && m_battle is BattleTutorial);

		NGUITools.SetActive(m_debug_card_parent, Debug.isDebugBuild);
		NGUITools.SetActive(m_display_enemy_turn, false);
		NGUITools.SetActive(m_display_local_emote, display_local_emote);
		NGUITools.SetActive(m_display_timer, display_local_emote);
		NGUITools.SetActive(m_display_round, false);	//Always hidden on load; show on turn begin.
		NGUITools.SetActive(m_display_header, false);	//Always hidden on load; show on turn begin.
		NGUITools.SetActive(m_display_local_turn, false);
		NGUITools.SetActive(m_display_opponent_disconnect, false);
		NGUITools.SetActive(m_display_opponent_reconnect, false);
		// Surrender is offered only when neither exit nor skip is offered and the battle allows
		// resigning, so at most one of the three buttons is active.
		NGUITools.SetActive(m_display_surrender, !is_exitable && !is_skippable && m_battle.AllowResign);
		NGUITools.SetActive(m_display_exit, is_exitable);
		NGUITools.SetActive(m_display_skip, is_skippable);
		NGUITools.SetActive(m_grid_abilities, false);
		NGUITools.SetActive(m_grid_status_effects, false);

		UIHelper.reset_tweens(m_tweens_outro, false);

		m_player_hand.setup();
		m_player_hand.show_tower_card(false);

		for (int i = 0; i < m_hide_from_mulligan_objects.Length; ++i)
		{
			m_hide_from_mulligan_objects[i].SetActive(false);
		}

		refresh_end_turn_button();

		// Creates info widgets for units already on the board, such as in a reconnected battle,
		// since on_unit_spawn_listener only covers units spawned later.
		foreach (var pair in m_battle.UnitManager.SpawnedUnits)
		{
			show_unit_info(pair.Value);
		}

		set_is_dragging_card(false, null);
		show_turn_time_low_warning(false, false);

		// A negative TurnSecondsRemaining means no turn timer, so the label is hidden rather than
		// started.
		if (m_battle.TurnSecondsRemaining >= 0.0)
		{
			start_timer();
		}
		else
		{
			NGUITools.SetActive(m_label_timer, false);
		}

		if (m_battle.IsReconnectedBattle)
		{
			MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_battle);
		}

		// Readiness is reported through GameHelper.wait_to_call after every widget above is set
		// up. on_battle_player_ready_listener then fills the hand.
		GameHelper.wait_to_call(this, m_battle.player_ready);
	}
	/// <summary>
	/// Releases everything the screen holds for this battle: pooled cards go back to their pools,
	/// the hand shuts down, and the unit info widgets are returned and the map is emptied.
	/// </summary>
	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		m_battle = null;
		m_coroutine_board_hover = null;
		m_coroutine_end_turn_arrow = null;
		m_coroutine_unit_long_press = null;
		SelectedUnit = null;
		m_hovered_tile = null;
		m_selected_tile = null;
		m_previous_target_tile = null;

		if (m_debug_selected_card != null)
		{
			m_debug_selected_card.return_to_pool();
			m_debug_selected_card = null;
		}
		if (m_selected_unit_card)
		{
			m_selected_unit_card.return_to_pool();
			m_selected_unit_card = null;
			m_selected_unit_card_shrink_target = null;
		}
		if (m_played_card)
		{
			m_played_card.return_to_pool();
			m_played_card = null;
		}

		m_player_hand.shutdown();

		// If m_preview_id is null, the id check in clear_preview still matches, so board and world
		// previews are cleared either way.
		clear_preview(m_preview_id);
		foreach (var pair in m_widgets_unit_info)
		{
			pair.Value.return_to_pool();
		}
		m_widgets_unit_info.Clear();

		m_emote_slot_enemy.populate(null);
		m_emote_slot_local.populate(null);
	}

	/// <summary>
	/// Starts the looping warning sound once remaining seconds reach the low threshold.
	/// start_turn_ending_sound_timer ignores repeat calls while a loop is running.
	/// </summary>
	protected override void on_timer_changed()
	{
		bool is_time_low = m_seconds <= m_turn_time_threshold_low;
		if (is_time_low)
		{
			start_turn_ending_sound_timer();
		}
	}

	protected void start_turn_ending_sound_timer()
	{
		//Do not play another turn-end sound loop if one is already playing.
		if (m_coroutine_turn_ending_sound_timer != null)
		{
			return;
		}

		m_coroutine_turn_ending_sound_timer = StartCoroutine(turn_ending_sound_timer_coroutine());
	}

	protected void stop_turn_ending_sound_timer()
	{
		if (m_coroutine_turn_ending_sound_timer == null)
		{
			return;
		}

		StopCoroutine(m_coroutine_turn_ending_sound_timer);
		m_coroutine_turn_ending_sound_timer = null;
	}

	/// <summary>
	/// Rechecks the time every SOUND_LOOP_DELAY seconds. With low at 10 and critical at 5, 8
	/// seconds left plays only the interval sound, and 4 seconds left plays both. When the time is
	/// no longer low, show_turn_time_low_warning(false, false) stops this coroutine through
	/// stop_turn_ending_sound_timer.
	/// </summary>
	IEnumerator turn_ending_sound_timer_coroutine()
	{
		bool is_time_low = m_seconds <= m_turn_time_threshold_low;
		while (is_time_low)
		{
			is_time_low = m_seconds <= m_turn_time_threshold_low;
			bool is_time_critical = m_seconds <= m_turn_time_threshold_critical;

			if (is_time_critical)
			{
				MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_timer_low);
			}
			if (is_time_low)
			{
				MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_timer_low_interval);
			}

			show_turn_time_low_warning(is_time_low, is_time_critical);
			yield return ScreenBattle.SOUND_LOOP_WAIT;
		}

		m_coroutine_turn_ending_sound_timer = null;
	}

	/// <summary>
	/// The events are static and outlive this screen. Each subscription here has a matching removal
	/// in remove_listeners, and both lists must stay in step when a handler is added.
	/// </summary>
	protected override void add_listeners()
	{
		base.add_listeners();

		Battle.on_battle_card_play_event += on_battle_card_play_listener;
		Battle.on_battle_card_play_error_event += on_battle_card_play_error_listener;
		Battle.on_battle_connect_event += on_battle_connect_listener;
		Battle.on_battle_debug_clearing_all_units_event += on_battle_debug_clearing_all_units_listener;
		Battle.on_battle_debug_set_round_event += on_battle_debug_set_round_listener;
		Battle.on_battle_emote_event += on_battle_emote_listener;
		Battle.on_battle_opponent_reconnect_event += on_battle_opponent_reconnect_listener;
		Battle.on_battle_player_ready_event += on_battle_player_ready_listener;
		Battle.on_battle_preview_event += on_battle_preview_listener;
		Battle.on_battle_round_begin_event += on_battle_round_begin_listener;
		Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
		Battle.on_battle_turn_end_event += on_battle_turn_end_listener;
		Battle.on_battle_turn_end_pause_event += on_battle_turn_end_pause_listener;
		Battle.on_battle_over_event += on_battle_over_listener;
		Battle.on_battle_quit_event += on_battle_quit_listener;
		Battle.on_battle_mulligan_phase_begin_event += on_battle_mulligan_phase_begin_listener;
		Battle.on_battle_mulligan_phase_complete_event += on_battle_mulligan_phase_complete_listener;
		Battle.on_battle_mulligan_phase_time_out_event += on_battle_mulligan_phase_time_out_listener;
		Battle.on_battle_server_unavailable_event += on_battle_server_unavailable_listener;
		Battle.on_battle_unit_attack_error_event += on_battle_unit_attack_error_listener;
		Battle.on_battle_unit_move_error_event += on_battle_unit_move_error_listener;

		BattlePlayer.on_battle_player_mana_coin_used_event += on_battle_player_mana_coin_used_listener;

		BattleEventBase.on_battle_event_preview_event += on_battle_event_preview_listener;

		BattleTutorial.on_battle_tutorial_force_move_event += on_battle_tutorial_force_move_listener;

		CardActionPlay.on_card_play_begin_event += on_card_play_begin_listener;

		InputHandler.on_input_changed_event += on_input_changed_listener;

		UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
		UnitActionBase.on_unit_action_queue_event += on_unit_action_queue_listener;

		UnitBase.on_unit_spawn_event += on_unit_spawn_listener;

		WidgetCardBase.on_card_drag_event += on_card_drag_listener;
		WidgetCardBase.on_card_drag_release_event += on_card_drag_release_listener;
		WidgetCardBase.on_card_play_action_response_event += on_card_play_action_response_event;
		WidgetCardBase.on_card_press_long_event += on_card_press_long_listener;
		WidgetCardBase.on_card_press_event += on_card_press_listener;

		WidgetMulligan.on_mulligan_dismiss_event += on_mulligan_dismiss_listener;
		WidgetMulligan.on_mulligan_timer_critical_event += on_mulligan_timer_critical_listener;
	}
	protected override void remove_listeners()
	{
		base.remove_listeners();

		Battle.on_battle_card_play_event -= on_battle_card_play_listener;
		Battle.on_battle_card_play_error_event -= on_battle_card_play_error_listener;
		Battle.on_battle_connect_event -= on_battle_connect_listener;
		Battle.on_battle_debug_clearing_all_units_event -= on_battle_debug_clearing_all_units_listener;
		Battle.on_battle_debug_set_round_event -= on_battle_debug_set_round_listener;
		Battle.on_battle_emote_event -= on_battle_emote_listener;
		Battle.on_battle_opponent_reconnect_event -= on_battle_opponent_reconnect_listener;
		Battle.on_battle_player_ready_event -= on_battle_player_ready_listener;
		Battle.on_battle_preview_event -= on_battle_preview_listener;
		Battle.on_battle_round_begin_event -= on_battle_round_begin_listener;
		Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
		Battle.on_battle_turn_end_pause_event -= on_battle_turn_end_pause_listener;
		Battle.on_battle_turn_end_event -= on_battle_turn_end_listener;
		Battle.on_battle_over_event -= on_battle_over_listener;
		Battle.on_battle_quit_event -= on_battle_quit_listener;
		Battle.on_battle_mulligan_phase_begin_event -= on_battle_mulligan_phase_begin_listener;
		Battle.on_battle_mulligan_phase_complete_event -= on_battle_mulligan_phase_complete_listener;
		Battle.on_battle_mulligan_phase_time_out_event -= on_battle_mulligan_phase_time_out_listener;
		Battle.on_battle_server_unavailable_event -= on_battle_server_unavailable_listener;
		Battle.on_battle_unit_attack_error_event -= on_battle_unit_attack_error_listener;
		Battle.on_battle_unit_move_error_event -= on_battle_unit_move_error_listener;

		BattlePlayer.on_battle_player_mana_coin_used_event -= on_battle_player_mana_coin_used_listener;

		BattleEventBase.on_battle_event_preview_event -= on_battle_event_preview_listener;

		BattleTutorial.on_battle_tutorial_force_move_event -= on_battle_tutorial_force_move_listener;

		CardActionPlay.on_card_play_begin_event -= on_card_play_begin_listener;

		InputHandler.on_input_changed_event -= on_input_changed_listener;

		UnitActionBase.on_unit_action_begin_event -= on_unit_action_begin_listener;
		UnitActionBase.on_unit_action_queue_event -= on_unit_action_queue_listener;

		UnitBase.on_unit_spawn_event -= on_unit_spawn_listener;

		WidgetCardBase.on_card_drag_event -= on_card_drag_listener;
		WidgetCardBase.on_card_drag_release_event -= on_card_drag_release_listener;
		WidgetCardBase.on_card_play_action_response_event -= on_card_play_action_response_event;
		WidgetCardBase.on_card_press_long_event -= on_card_press_long_listener;
		WidgetCardBase.on_card_press_event -= on_card_press_listener;

		WidgetMulligan.on_mulligan_dismiss_event -= on_mulligan_dismiss_listener;
		WidgetMulligan.on_mulligan_timer_critical_event -= on_mulligan_timer_critical_listener;
	}

	//MonoBehaviourSingleton Methods
	protected override void Awake()
	{
		base.Awake();

		m_transform_round = m_label_round.transform;
		WidgetMana = GetComponentInChildren<WidgetBattlePlayerMana>(true);
		m_display_enemy_turn_tweens = m_display_enemy_turn.GetComponents<UITweener>();
		m_display_local_turn_tweens = m_display_local_turn.GetComponents<UITweener>();
		m_tweens_opponent_disconnect = m_display_opponent_disconnect.GetComponents<UITweener>();
		m_tweens_opponent_reconnect = m_display_opponent_reconnect.GetComponents<UITweener>();
		m_tween_grid_abilities = m_grid_abilities.GetComponent<UITweener>();
		m_tween_grid_status_effects = m_grid_status_effects.GetComponent<UITweener>();
		m_widgets_card_ability = m_grid_abilities.GetComponentsInChildren<WidgetCardAbility>();
		m_widgets_status_effect = m_grid_status_effects.GetComponentsInChildren<WidgetStatusEffect>();
		m_wait_outro_delay = new WaitForSeconds(m_outro_delay);

		m_animation_local_turn = m_display_local_turn.GetComponentInChildren<Animation>();
		int animation_clip_index = 0;
		// Animation enumerates its AnimationStates, so the order of clips on the component decides
		// which clip counts as normal and which as long.
		foreach (AnimationState as_local_turn in m_animation_local_turn)
		{
			switch (animation_clip_index)
			{
				case ScreenBattle.ANIMATION_CLIP_INDEX_TURN_BANNER_NORMAL:
					m_animation_clip_local_turn = as_local_turn.clip;
					break;
				case ScreenBattle.ANIMATION_CLIP_INDEX_TURN_BANNER_LONG:
					m_animation_clip_local_turn_long = as_local_turn.clip;
					break;
			}
			++animation_clip_index;
		}
		m_animation_enemy_turn = m_display_enemy_turn.GetComponentInChildren<Animation>();
		animation_clip_index = 0;
		foreach (AnimationState as_enemy_turn in m_animation_enemy_turn)
		{
			switch (animation_clip_index)
			{
				case ScreenBattle.ANIMATION_CLIP_INDEX_TURN_BANNER_NORMAL:
					m_animation_clip_enemy_turn = as_enemy_turn.clip;
					break;
				case ScreenBattle.ANIMATION_CLIP_INDEX_TURN_BANNER_LONG:
					m_animation_clip_enemy_turn_long = as_enemy_turn.clip;
					break;
			}
			++animation_clip_index;
		}
	}

	//Private Methods
	void cancel_board_hover(bool instant)
	{
		if (m_coroutine_board_hover != null)
		{
			StopCoroutine(m_coroutine_board_hover);
			m_coroutine_board_hover = null;
		}

		m_battle.cancel_preview();

		if (instant)
		{
			clear_preview(m_preview_id);
		}
		else
		{
			// The id is captured at this moment. If a newer preview arrives within the delay,
			// m_preview_id no longer matches, and the delayed clear leaves the newer preview in
			// place.
			string preview_id = m_preview_id;
			GameHelper.wait_to_call(this, () => clear_preview(preview_id), ScreenBattle.PREVIEW_CLEAR_DELAY);
		}
	}
	/// <summary>
	/// Stops a pending long press. A card that already started expanding is dismissed; a card that
	/// finished expanding stays until release.
	/// </summary>
	void cancel_unit_long_press()
	{
		if (m_coroutine_unit_long_press != null)
		{
			StopCoroutine(m_coroutine_unit_long_press);
			m_coroutine_unit_long_press = null;
		}

		if (m_selected_unit_card != null && m_selected_unit_card.IsExpanding)
		{
			dismiss_unit_card();
		}
	}
	/// <summary>
	/// Removes board and world previews and returns every preview widget to its pool. It acts only
	/// when the id matches the current preview, and null matches null.
	/// </summary>
	void clear_preview(string preview_id)
	{
		//When round begins, app may clear preview due to delayed Action resolution before we do from a Tile click.
		if (m_preview_id != preview_id)
		{
			return;
		}
		m_preview_id = null;
		MonoBehaviourSingleton<BoardManager>.Instance.clear_preview();
		MonoBehaviourSingleton<WorldObjectManager>.Instance.clear_preview();
		foreach (var pair in m_widgets_preview)
		{
			pair.Value.return_to_pool();
		}
		m_widgets_preview.Clear();
	}
	/// <summary>
	/// The end-turn sound plays even when no battle is set. The timer stops before the battle ends
	/// the turn, and the button is then refreshed to its new state.
	/// </summary>
	void end_turn()
	{
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_end_turn);
		if (m_battle != null)
		{
			stop_timer();
			m_battle.end_turn();
			refresh_end_turn_button();
		}
	}
	/// <summary>
	/// Uses a delayed clear so the old preview stays visible while the pointer crosses into the
	/// next tile. Drag events reach listeners only while a card or unit is selected.
	/// </summary>
	void handle_board_drag(IntVector2 board_position)
	{
		cancel_board_hover(false);
		cancel_unit_long_press();

		if (SelectedCard == null && SelectedUnit == null)
		{
			return;
		}

		on_board_press_or_drag(board_position);
	}
	/// <summary>
	/// Previews are requested when a card is selected, or when a unit is selected and a different
	/// tile is pressed. Unit selection runs when no card is selected, or when the selected unit's
	/// own tile is pressed. With a local unit selected, pressing an enemy starts a preview and
	/// keeps the selection.
	/// </summary>
	void handle_board_press(IntVector2 board_position)
	{
		cancel_board_hover(true);
		cancel_unit_long_press();
		dismiss_unit_card();

		if (m_battle == null || board_position == null)
		{
			return;
		}

		//Query preview only if potentially using ability/card
		if (SelectedCard != null || (SelectedUnit != null && SelectedUnit.BoardPosition != board_position))
		{
			m_coroutine_board_hover = StartCoroutine(board_hover_coroutine());
		}

		if (SelectedCard == null || (SelectedUnit != null && SelectedUnit.BoardPosition == board_position))
		{
			handle_board_press_unit(board_position);
		}

		on_board_press_or_drag(board_position);
	}
	/// <summary>
	/// Tapping the selected unit again deselects it. The long-press timer starts for any unit found
	/// on the tile, even one just deselected or refused by the forced-move check.
	/// </summary>
	void handle_board_press_unit(IntVector2 board_position)
	{
		//Selecting a unit from Board
		UnitBase unit = m_battle.UnitManager.get_unit(board_position);
		if (unit == null)
		{
			return;
		}
		//Do not select enemy units if local unit selected
		if (SelectedUnit != null &&
			SelectedUnit.OwnerType == BattlePlayerType.Local &&
			unit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
		{
			return;
		}
		WorldObjectUnit world_object_unit = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(unit);
		//Tap to deselect unit
		select_unit(world_object_unit == SelectedUnit ? null : world_object_unit);

		//Set long press action
		if (world_object_unit != null)
		{
			m_coroutine_unit_long_press = StartCoroutine(unit_long_press_coroutine(world_object_unit));
		}
	}
	/// <summary>
	/// A release first closes an expanded unit card and does nothing else. Releasing off the board
	/// drops both selections. Otherwise the release plays the selected card, or moves or attacks
	/// with the selected unit.
	/// </summary>
	void handle_board_release(IntVector2 board_position)
	{
		cancel_board_hover(true);
		cancel_unit_long_press();

		//Dismiss expanded card on mouse/finger release
		if (m_selected_unit_card != null)
		{
			dismiss_unit_card();
			return;
		}

		//Board consumes release when dragging
		if (board_position == null)
		{
			if (SelectedUnit != null)
			{
				select_unit(null);
			}
			if (SelectedCard != null)
			{
				select_card(null);
			}
			return;
		}

		//Do not play card on same tile as selected unit
		IntVector2 boardpos_selected_unit = SelectedUnit != null ? SelectedUnit.BoardPosition : null;

		if (SelectedCard != null)
		{
			if (boardpos_selected_unit == board_position)
			{
				return;
			}
			handle_board_release_card(board_position);
		}
		else if (SelectedUnit != null)
		{
			handle_board_release_unit(board_position);
		}
		m_previous_target_tile = board_position;

		// The window only restarts after it has expired, so repeated releases do not push it
		// further. A release at 5.0 sets 6.0, and a release at 5.5 leaves it at 6.0.
		if (m_time_next_allowed_input < Time.realtimeSinceStartup)
		{
			m_time_next_allowed_input = Time.realtimeSinceStartup + ScreenBattle.BOARD_INPUT_DELAY;
		}
	}
	/// <summary>
	/// Returns Invalid for a repeat on the same tile inside the input window, or while the card is
	/// still playing. The card name label is dismissed only on success, but the card is always
	/// deselected after a play attempt.
	/// </summary>
	PlayerActionError handle_board_release_card(IntVector2 board_position)
	{
		if (m_previous_target_tile == board_position && Time.realtimeSinceStartup < m_time_next_allowed_input)
		{
			return PlayerActionError.Invalid;
		}

		PlayerActionError error = PlayerActionError.Invalid;

		//Cards will resolve action after coroutine finishes
		if (!SelectedCard.IsPlaying)
		{
			error = SelectedCard.play_card(board_position, SelectedCard == m_debug_selected_card);
			if (error == PlayerActionError.None && m_widget_card_name_selected != null)
			{
				m_widget_card_name_selected.dismiss(true);
				m_widget_card_name_selected = null;
			}
			select_card(null);
		}

		return error;
	}
	/// <summary>
	/// The release event fires before any guard, so listeners see every release, repeats included.
	/// </summary>
	PlayerActionError handle_board_release_unit(IntVector2 board_position)
	{
		if (on_unit_board_release_event != null)
		{
			on_unit_board_release_event(SelectedUnit, board_position);
		}

		if (m_previous_target_tile == board_position && Time.realtimeSinceStartup < m_time_next_allowed_input)
		{
			return PlayerActionError.Invalid;
		}

		//Look for enemy unit for attacking
		if (m_battle == null || SelectedUnit == null || SelectedUnit.OwnerType != BattlePlayerType.Local)
		{
			return PlayerActionError.Invalid;
		}

		PlayerActionError error = PlayerActionError.Invalid;
		UnitBase target_unit = m_battle.UnitManager.get_unit(board_position);

		// An empty tile means a move, and an InvalidTile result drops the selection. An enemy tile
		// means an attack. A tile holding a local unit leaves the result Invalid, with no action
		// sent.
		if (target_unit == null)
		{
			error = m_battle.move_unit(SelectedUnit.Unit, board_position, false);

			if (error == PlayerActionError.InvalidTile)
			{
				select_unit(null);
			}
		}
		else if (target_unit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
		{
			error = m_battle.attack_unit(SelectedUnit.Unit, target_unit, false);
		}
		return error;
	}
	/// <summary>
	/// Holds the current tile while the pointer stays near a tile that has an active preview. With
	/// a range of 1, a point 0.8 units away gives 0.64, which is at most 1, so the tile is kept.
	/// </summary>
	bool is_in_extended_preview_range(Vector2 screen_position)
	{
		//Only works for board preview(attack/move), for now
		if (m_selected_tile != null && m_preview_id != null)
		{
			Vector3? board_position = MonoBehaviourSingleton<BoardManager>.Instance.screen_to_world(screen_position);

			if (board_position != null)
			{
				Vector3 selected_position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(m_selected_tile);
				if (Vector3.SqrMagnitude(selected_position - board_position.Value) <= m_extended_preview_range * m_extended_preview_range)
				{
					return true;
				}
			}
		}
		return false;
	}
	bool is_local_tower_unit(WorldObjectUnit unit)
	{
		return unit != null && unit.Unit.UnitType == UnitType.Tower && unit.OwnerType == BattlePlayerType.Local;
	}
	bool is_tower_card(WidgetCardBase card)
	{
		return card != null && card is WidgetCardTower;
	}
	void on_board_press_or_drag(IntVector2 board_position)
	{
		if (SelectedUnit != null)
		{
			if (on_unit_drag_event != null)
			{
				on_unit_drag_event(SelectedUnit, board_position);
			}
		}
		else if (SelectedCard != null && on_card_drag_event != null)
		{
			on_card_drag_event(SelectedCard, board_position);
		}
	}
	/// <summary>
	/// Checks the tower card, then each hand card, then each local unit for any remaining action.
	/// Each check short-circuits once one succeeds.
	/// </summary>
	bool local_player_has_remaining_actions()
	{
		BattlePlayer local = m_battle.get_player(BattlePlayerType.Local);

		//Find unit with remaining actions
		bool has_remaining_actions = local.can_cast_card(local.TowerCard) == PlayerActionError.None;
		has_remaining_actions = has_remaining_actions || local.Hand.Any(x => local.can_cast_card(x) == PlayerActionError.None);

		//Find units with remaining actions
		has_remaining_actions = has_remaining_actions || m_battle.UnitManager.SpawnedUnits.Any(x => x.Value.Owner.BattlePlayerType == BattlePlayerType.Local && x.Value.has_remaining_actions(false));

		return has_remaining_actions;
	}
	/// <summary>
	/// Shows at most one of four end-turn displays: available (local turn with actions left), ready
	/// (local turn with no actions left), enemy turn, or unavailable (local turn already over). All
	/// are hidden while the battle state is at or before Playing, or while the tutorial hides them.
	/// </summary>
	void refresh_end_turn_button()
	{
		//Hide End Turn arrow until determined if necessary
		NGUITools.SetActive(m_display_end_turn_arrow, false);
		if (m_coroutine_end_turn_arrow != null)
		{
			StopCoroutine(m_coroutine_end_turn_arrow);
			m_coroutine_end_turn_arrow = null;
		}

		//Show hidden End Turn elements if scripted as the only action
		if (m_is_end_turn_hidden && m_battle.ForcedMove != null && m_battle.ForcedMove.MoveType == ForcedMoveType.EndTurn)
		{
			NGUITools.SetActive(m_display_round, true);
			m_is_end_turn_hidden = false;
		}

		// The BattleState comparison relies on the enum's declared order.
		bool is_turn_over = m_battle.BattleState <= BattleState.Playing;

		//Keep all elements hidden during mulligan phase
		if (is_turn_over || m_is_end_turn_hidden)
		{
			NGUITools.SetActive(m_display_end_turn_available, false);
			NGUITools.SetActive(m_display_end_turn_enemy_turn, false);
			NGUITools.SetActive(m_display_end_turn_ready, false);
			NGUITools.SetActive(m_display_end_turn_unavailable, false);

			return;
		}

		//Validate button states
		bool is_enemy_turn = m_battle.PlayerActive.BattlePlayerType == BattlePlayerType.Enemy;
		is_turn_over = m_battle.IsTurnOver;

		//Determine if any actions are available
		bool has_remaining_actions = false;
		// Under a forced move, actions remain unless the forced move is EndTurn, so the ready
		// display then points the player at the button.
		if (m_battle.ForcedMove != null)
		{
			has_remaining_actions = m_battle.ForcedMove.MoveType != ForcedMoveType.EndTurn;
		}
		else if (!is_enemy_turn && !is_turn_over)
		{
			has_remaining_actions = local_player_has_remaining_actions();
		}

		NGUITools.SetActive(m_display_end_turn_available, !is_enemy_turn && !is_turn_over && has_remaining_actions);
		NGUITools.SetActive(m_display_end_turn_enemy_turn, is_enemy_turn);
		NGUITools.SetActive(m_display_end_turn_ready, !is_enemy_turn && !is_turn_over && !has_remaining_actions);
		NGUITools.SetActive(m_display_end_turn_unavailable, !is_enemy_turn && is_turn_over);

		// A pending arrow timer was stopped above, so each refresh that shows the ready display
		// restarts the 10 second wait.
		if (m_display_end_turn_ready.activeSelf)
		{
			m_coroutine_end_turn_arrow = StartCoroutine(show_end_turn_arrow_coroutine());
		}
	}
	/// <summary>
	/// Without a forced move, any card may be selected. A forced mana coin move allows only the
	/// mana coin widget. A forced card play allows only the card whose reference matches, or a
	/// non-external card when the forced move names no card. Any other forced move blocks card
	/// selection.
	/// </summary>
	bool is_selection_allowed(WidgetCardBase card)
	{
		if (m_battle.ForcedMove == null)
		{
			return true;
		}
		if (m_battle.ForcedMove.MoveType == ForcedMoveType.ManaCoin)
		{
			return card is WidgetCardManaCoin;
		}
		if (m_battle.ForcedMove.MoveType != ForcedMoveType.CardPlay)
		{
			return false;
		}
		CardReferenceBase forced_card = m_battle.ForcedMove.Card;
		WidgetCardExternalBase card_external = card as WidgetCardExternalBase;
		if (card_external == null)
		{
			return forced_card == null;
		}
		return forced_card == card_external.CardReference;
	}
	/// <summary>
	/// ignore_forced_move lets moves driven by the screen or battle bypass the tutorial rules.
	/// Otherwise a forced mana coin move blocks every unit, and other forced moves allow only their
	/// unit. A null unit, which means deselection, passes only when the forced move names no unit.
	/// </summary>
	bool is_selection_allowed(WorldObjectUnit unit, bool ignore_forced_move = false)
	{
		ForcedMove forced_move = m_battle.ForcedMove;
		if (forced_move == null || ignore_forced_move)
		{
			return true;
		}
		if (forced_move.MoveType == ForcedMoveType.ManaCoin)
		{
			return false;
		}
		UnitBase unit_forced = forced_move.Unit;
		if (unit == null)
		{
			return unit_forced == null;
		}
		return unit_forced == unit.Unit;
	}
	/// <summary>
	/// Selecting the card that is already selected deselects it, since it is cleared and then not
	/// set again. Selecting the tower card while the local tower unit is not selected selects the
	/// tower unit instead. select_unit then calls back with m_player_hand.TowerCard, and that call
	/// sets SelectedCard because SelectedUnit is already the tower.
	/// </summary>
	void select_card(WidgetCardBase card)
	{
		if (card != null && !is_selection_allowed(card))
		{
			return;
		}

		// Any new selection or deselection resets the repeat-release guard, so the next release on
		// any tile is accepted.
		m_previous_target_tile = null;
		m_time_next_allowed_input = 0f;
		WidgetCardBase previous_selected = SelectedCard;

		if (SelectedCard != null)
		{
			SelectedCard = null;
			m_time_card_selected = 0f;
			if (m_widget_card_name_selected != null)
			{
				m_widget_card_name_selected.dismiss(false);
				m_widget_card_name_selected = null;
			}

			if (m_debug_selected_card != null && previous_selected == m_debug_selected_card)
			{
				m_debug_selected_card.return_to_pool();
				m_debug_selected_card = null;
			}

			// The tower card and the local tower unit are kept paired, so dropping the tower card
			// also drops the tower unit.
			if (is_tower_card(previous_selected) && is_local_tower_unit(SelectedUnit))
			{
				select_unit(null, true);
			}
			if (on_card_deselect_event != null)
			{
				on_card_deselect_event(previous_selected);
			}
		}
		if (card != null && card != previous_selected)
		{
			// Any non-tower card clears the unit selection, since a card and an ordinary unit are
			// never selected together.
			if (!(card is WidgetCardTower))
			{
				select_unit(null, true);
			}
			else if (!is_local_tower_unit(SelectedUnit))
			{
				select_unit(MonoBehaviourSingleton<WorldObjectManager>.Instance.get_tower(BattlePlayerType.Local), true);
				return;
			}

			SelectedCard = card;
			m_time_card_selected = Time.realtimeSinceStartup;

			if (card is WidgetCardExternalBase)
			{
				m_widget_card_name_selected = UIPrefabReferences.instantiate<WidgetCardName>(false, m_widget_card_name_parent, true);
				if (m_widget_card_name_selected != null)
				{
					m_widget_card_name_selected.show(card as WidgetCardExternalBase);
				}
			}

			if (on_card_select_event != null)
			{
				on_card_select_event(SelectedCard);
			}
		}
	}
	/// <summary>
	/// SelectedUnit is assigned before the nested select_card calls, so they see the new unit, and
	/// a repeat select_unit for that unit returns at the first check. Selecting the local tower
	/// also selects the tower card, and selecting any other unit clears the card.
	/// </summary>
	void select_unit(WorldObjectUnit unit, bool ignore_forced_move = false)
	{
		if (SelectedUnit == unit)
		{
			return;
		}
		if (!is_selection_allowed(unit, ignore_forced_move))
		{
			return;
		}

		WorldObjectUnit previous_selected_unit = SelectedUnit;
		SelectedUnit = unit;
		m_previous_target_tile = null;
		m_time_next_allowed_input = 0f;

		if (previous_selected_unit != null)
		{
			previous_selected_unit.select(false);
		}
		if (unit != null)
		{
			unit.select(true);

			bool allow_same_owner = is_tower_card(SelectedCard);
			if (!is_local_tower_unit(unit))
			{
				select_card(null);
			}
			else if (!allow_same_owner)
			{
				select_card(m_player_hand.TowerCard);
			}

			// For towers, the flyoff warns when the tower card was already used. For other units,
			// it warns when no actions remain. Both use the selected unit's tile for placement.
			allow_same_owner = allow_same_owner || unit.Unit.UnitType == UnitType.Tower;
			if (allow_same_owner)
			{
				if (!unit.Unit.Owner.CanPlayTowerCard)
				{
					show_error_message(PlayerActionError.TowerAlreadyUsed, SelectedUnit.BoardPosition);
				}
			}
			else if (!SelectedUnit.Unit.has_remaining_actions(true))
			{
				show_error_message(PlayerActionError.NoActionsRemaining, SelectedUnit.BoardPosition);
			}

			if (on_unit_select_event != null)
			{
				on_unit_select_event(unit);
			}
		}
		else
		{
			//Deselecting unit and previously selected tower card
			if (is_local_tower_unit(previous_selected_unit) && is_tower_card(SelectedCard))
			{
				select_card(null);
			}

			if (on_unit_deselect_event != null)
			{
				on_unit_deselect_event();
			}
		}
	}
	/// <summary>
	/// Does nothing when the state is unchanged. Starting a drag reparents the drag object under
	/// the card, and stopping moves it back under the preview parent.
	/// </summary>
	public void set_is_dragging_card(bool value, WidgetCardBase card)
	{
		if (m_is_dragging_card == value)
		{
			return;
		}

		m_is_dragging_card = value;
		if (value)
		{
			attach_card_drag_object(card);
		}
		else
		{
			detatch_card_drag_object();
		}
	}
	/// <summary>
	/// None and Invalid stay silent. The flyoff is placed at the tile's screen position minus the
	/// widget parent's screen position, or at the parent's origin when no tile transform is
	/// returned.
	/// </summary>
	void show_error_message(PlayerActionError error, IntVector2 board_position)
	{
		if (error == PlayerActionError.None || error == PlayerActionError.Invalid)
		{
			return;
		}

		Vector3 local_position = Vector3.zero;
		Transform tile_transform = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(board_position);
		if (tile_transform != null)
		{
			local_position = GameHelperVelrerio.screen_position(tile_transform) - GameHelperVelrerio.screen_position(m_widget_parent);
		}

		MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUp>(StringDefinitions.ERRORS_PLAYER_ACTION[error], m_widget_parent, local_position, 0f);
	}
	/// <summary>
	/// Waits 10 seconds, then shows the arrow only if it is still the local player's turn and the
	/// turn is not over. The field is cleared on both exits, so refresh_end_turn_button can start a
	/// new one.
	/// </summary>
	IEnumerator show_end_turn_arrow_coroutine()
	{
		yield return END_TURN_ARROW_WAIT;

		//Do not show if local player is not able to end the turn
		bool is_enemy_turn = m_battle.PlayerActive.BattlePlayerType == BattlePlayerType.Enemy;
		bool is_turn_over = m_battle.IsTurnOver;
		if (is_enemy_turn || is_turn_over)
		{
			m_coroutine_end_turn_arrow = null;
			yield break;
		}

		NGUITools.SetActive(m_display_end_turn_arrow, true);
		m_coroutine_end_turn_arrow = null;
	}
	/// <summary>
	/// Waits for the final outro tween's delay plus duration, then the configured outro delay,
	/// before opening the outcome screen with this battle and winner and dismissing this screen.
	/// </summary>
	IEnumerator show_outro_coroutine(BattlePlayer winner)
	{
		//Do not move into battle outcome until final tween plays
		UITweener final_tween = UIHelper.play_tweens(m_tweens_outro, true);
		if (final_tween != null)
		{
			yield return new WaitForSeconds(final_tween.delay + final_tween.duration);
		}

		yield return m_wait_outro_delay;

		//Go to outcome screen and quit out of this screen
		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattleOutro>().show(m_battle, winner);
		dismiss();
	}
	/// <summary>
	/// m_played_card acts as a one-slot lock, so enemy cards display one at a time. If the widget
	/// cannot be created, the play resolves at once. The card shows for the larger of the battle
	/// minimum and the field; a minimum of 1.2 against 0.5 gives 1.2 seconds.
	/// </summary>
	IEnumerator show_played_card_coroutine(CardActionPlay card)
	{
		//Disallow card animation playback until previous card has finished animating away.
		if (m_played_card != null)
		{
			yield return new WaitUntil(() => m_played_card == null);
		}

		m_played_card = WidgetCardExternalBase.create(card.CardReference, m_enemy_played_card_parent);
		if (m_played_card == null)
		{
			card.resolve();
			yield break;
		}

		m_played_card.Position = m_enemy_played_card_parent.position;
		m_played_card.expand(m_scale_card_expanded_info, m_enemy_played_card_anchor, CardExpandSource.CardPlay, null);

		float show_duration = Mathf.Max(m_battle.MinCardShowDuration, m_played_card_show_duration);
		yield return new WaitForSeconds(show_duration);

		Coroutine shrink_coroutine = m_played_card.shrink(m_scale_card, MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(card.Position), CardExpandSource.CardPlay,
			(WidgetCardBase x) => x.return_to_pool());
		
		// Outside tutorials, the play resolves while the shrink tween is still running. The pooled
		// widget returns itself when its shrink completes.
		if (m_battle is BattleTutorial)
		{
			//Wait for tween to complete
			yield return shrink_coroutine;
		}

		m_played_card = null;
		card.resolve();
	}
	/// <summary>
	/// Uses the same one-slot lock as played cards. Its widget is built from the heal amount and
	/// shrinks back to the enemy parent, not to a tile. The heal effect runs after
	/// m_delay_mana_coin_effect_enemy.
	/// </summary>
	IEnumerator show_played_mana_coin_coroutine(ManaCoinUseData data)
	{
		//Disallow card animation playback until previous card has finished animating away.
		if (m_played_card != null)
		{
			yield return new WaitUntil(() => m_played_card == null);
		}

		m_played_card = WidgetCardManaCoin.create(data.HealAction.HealAmount, m_enemy_played_card_parent);
		//Cannot show CardVisual for mana coin, determine which effect to play via mana card's CardDefinition AssetInfo
		CardDefinitionBase mana_card = m_played_card.CardDefinition;

		if (m_played_card == null)
		{
			yield break;
		}

		m_played_card.Position = m_enemy_played_card_parent.position;
		m_played_card.expand(m_scale_card_expanded_info, m_enemy_played_card_anchor, CardExpandSource.CardPlay, null);

		float show_duration = Mathf.Max(m_battle.MinCardShowDuration, m_played_card_show_duration);
		yield return new WaitForSeconds(show_duration);

		Coroutine shrink_coroutine = m_played_card.shrink(m_scale_card, m_enemy_played_card_parent, CardExpandSource.CardPlay,
			(WidgetCardBase x) => x.return_to_pool());

		if (m_battle is BattleTutorial)
		{
			//Wait for tween to complete
			yield return shrink_coroutine;
		}

		m_played_card = null;

		yield return new WaitForSeconds(m_delay_mana_coin_effect_enemy);

		show_mana_coin_heal_effect(mana_card, BattlePlayerType.Enemy, data);
	}
	/// <summary>Show individual preview widget</summary>
	void show_preview_widget(UnitBase unit_preview, UnitActionBase unit_action)
	{
		if (unit_preview == null)
		{
			return;
		}

		//Pull real unit for current health perspective
		UnitBase unit = m_battle.UnitManager.get_unit(unit_preview.InstanceID);

		WidgetBoardPreview widget = null;
		if (!m_widgets_preview.TryGetValue(unit_preview.InstanceID, out widget))
		{
			widget = UIPrefabReferences.instantiate<WidgetBoardPreview>(m_widget_preview_parent);
			widget.populate(unit_preview, unit);

			m_widgets_preview[unit_preview.InstanceID] = widget;
		}

		widget.refresh(unit_action);
	}
	/// <summary>Show card visuals when unit long-pressed on board</summary>
	void show_unit_card(WorldObjectUnit world_object_unit)
	{
		dismiss_unit_card();

		if (world_object_unit.Unit.UnitType == UnitType.Tower && (BattleTutorial.is_battle_tutorial<TutorialBattle01>(m_battle) || BattleTutorial.is_battle_tutorial<TutorialBattle02>(m_battle)))
		{
			return;
		}

		CardReferenceBase reference = Main.CardManager.get_card_reference(world_object_unit.Unit.CardID, world_object_unit.Unit.Level);
		m_selected_unit_card = WidgetCardExternalBase.create(reference, m_unit_card_anchor);
		m_selected_unit_card_shrink_target = world_object_unit.Transform;
		if (m_selected_unit_card == null)
		{
			return;
		}

		//Store reference to unit before long-press coroutine finishes
		UnitBase unit = world_object_unit.Unit;

		//Disallow card input
		m_selected_unit_card.ColliderEnabled = false;
		m_selected_unit_card.Position = world_object_unit.ScreenPosition;
		m_selected_unit_card.expand(m_scale_card_expanded_info, m_unit_card_anchor, CardExpandSource.LongPressUnit, (WidgetCardBase x) => show_unit_card_info_boxes(unit));

		if (on_unit_card_show_event != null)
		{
			on_unit_card_show_event(m_selected_unit_card);
		}
	}
	/// <summary>
	/// Every widget slot is populated, and slots past the unit's count receive null or
	/// StatusEffectType.Invalid. With 2 abilities and 4 ability widgets, slots 2 and 3 get null. A
	/// grid with no entries stays hidden.
	/// </summary>
	void show_unit_card_info_boxes(UnitBase unit)
	{
		if (unit == null)
		{
			NGUITools.SetActive(m_grid_abilities, false);
			NGUITools.SetActive(m_grid_status_effects, false);
			return;
		}

		//Abilities
		if (unit.Abilities.Count > 0)
		{
			NGUITools.SetActive(m_grid_abilities, true);
			for (int i = 0; i < m_widgets_card_ability.Length; ++i)
			{
				CardAbilityBase ability = unit.Abilities.is_index_valid(i) ? unit.Abilities[i].CardAbilityBase : null;
				WidgetCardAbility widget = m_widgets_card_ability[i];
				widget.populate(ability);
			}
			m_grid_abilities.Reposition();
			UIHelper.play_tween(m_tween_grid_abilities, true, true);
		}
		else
		{
			NGUITools.SetActive(m_grid_abilities, false);
		}

		//Status Effects
		if (unit.StatusEffects.Count > 0)
		{
			NGUITools.SetActive(m_grid_status_effects, true);
			for (int j = 0; j < m_widgets_status_effect.Length; ++j)
			{
				StatusEffectType status_effect = unit.StatusEffects.is_index_valid(j) ? unit.StatusEffects[j] : StatusEffectType.Invalid;
				WidgetStatusEffect widget = m_widgets_status_effect[j];
				widget.populate(status_effect);
			}
			m_grid_status_effects.Reposition();
			UIHelper.play_tween(m_tween_grid_status_effects, true, true);
		}
		else
		{
			NGUITools.SetActive(m_grid_status_effects, false);
		}
	}
	/// <summary>
	/// Reuses the existing widget for a unit that already has one. Otherwise the widget type
	/// depends on whether the unit is a tower and which player owns it. The widget is repopulated
	/// in both cases.
	/// </summary>
	void show_unit_info(UnitBase unit)
	{
		//Replace reference if prefab already exists for unit
		WidgetBoardUnitInfo widget = null;
		if (m_widgets_unit_info.ContainsKey(unit.InstanceID))
		{
			widget = m_widgets_unit_info[unit.InstanceID];
		}
		else
		{
			if (unit.UnitType != UnitType.Tower)
			{
				widget = UIPrefabReferences.instantiate<WidgetBoardUnitInfo>(m_widget_parent);
			}
			else if (unit.Owner.BattlePlayerType == BattlePlayerType.Local)
			{
				widget = UIPrefabReferences.instantiate<WidgetBoardTowerLocalInfo>(m_widget_parent);
			}
			else
			{
				widget = UIPrefabReferences.instantiate<WidgetBoardTowerEnemyInfo>(m_widget_parent);
			}

			m_widgets_unit_info[unit.InstanceID] = widget;
		}
		
		widget.populate(unit);
	}
	/// <summary>
	/// Waits the preview delay and then checks again, so a tile the pointer only passed over gets
	/// no request. The preview uses the same play, move or attack calls as a release, with the
	/// final argument true instead of false.
	/// </summary>
	IEnumerator board_hover_coroutine()
	{
		//Only potentially valid for move or attack actions
		if (m_hovered_tile == null || m_hovered_tile == m_previous_target_tile)
		{
			m_coroutine_board_hover = null;
			yield break;
		}
		yield return m_preview_request_delay;

		//Invalidate when dragging past by high velocity
		if (m_hovered_tile == null || m_hovered_tile == m_previous_target_tile)
		{
			m_coroutine_board_hover = null;
			yield break;
		}

		if (SelectedCard != null)
		{
			SelectedCard.preview_play_card(m_hovered_tile, m_debug_selected_card == SelectedCard);
		}
		else if (SelectedUnit != null)
		{
			UnitBase unit = m_battle.UnitManager.get_unit(m_hovered_tile);
			if (unit == null)
			{
				m_battle.move_unit(SelectedUnit.Unit, m_hovered_tile, true);
			}
			else if (unit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
			{
				m_battle.attack_unit(SelectedUnit.Unit, unit, true);
			}
		}

		m_coroutine_board_hover = null;
	}
	/// <summary>
	/// Shows the unit's card if the press lasts UIManager.LongPressDelay. cancel_unit_long_press
	/// stops this coroutine when the pointer is released or dragged first.
	/// </summary>
	IEnumerator unit_long_press_coroutine(WorldObjectUnit unit)
	{
		if (unit == null)
		{
			m_coroutine_unit_long_press = null;
			yield break;
		}
		yield return new WaitForSeconds(UIManager.LongPressDelay);
		show_unit_card(unit);
		m_coroutine_unit_long_press = null;
	}

	/// <summary>
	/// After a successful play, the card selection is cleared and the end-turn button is refreshed
	/// to match the player's remaining actions.
	/// </summary>
	void on_battle_card_play_listener(Battle battle, CardActionPlay play_action)
	{
		select_card(null);
		refresh_end_turn_button();
	}
	void on_battle_card_play_error_listener(CardReferenceBase card, IntVector2 board_position, PlayerActionError error)
	{
		select_card(null);
		if (error != PlayerActionError.None)
		{
			MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_card_play_error);
			show_error_message(error, board_position);
		}
	}
	/// <summary>
	/// On reconnect, the timer label shows again only when the battle has a turn timer, meaning
	/// seconds are not negative.
	/// </summary>
	void on_battle_connect_listener(Battle battle)
	{
		NGUITools.SetActive(m_display_disconnected, false);
		NGUITools.SetActive(m_label_timer, m_battle.TurnSecondsRemaining >= 0);
	}
	/// <summary>
	/// Keys are collected first and removed afterwards, because a Dictionary cannot change while it
	/// is enumerated. Tower info widgets are kept.
	/// </summary>
	void on_battle_debug_clearing_all_units_listener(Battle battle)
	{
		select_unit(null, true);
		List<int> units_to_remove = new List<int>(m_widgets_unit_info.Count);
		foreach (var pair in m_widgets_unit_info)
		{
			if (pair.Value is WidgetBoardTowerLocalInfo || pair.Value is WidgetBoardTowerEnemyInfo)
			{
				continue;
			}
			units_to_remove.Add(pair.Key);
		}
		for (int i = 0; i < units_to_remove.Count; ++i)
		{
			int unit_id = units_to_remove[i];
			m_widgets_unit_info[unit_id].return_to_pool();
			m_widgets_unit_info.Remove(unit_id);
		}
	}
	void on_battle_debug_set_round_listener(Battle battle)
	{
		// Round is zero-based here, so Round 0 is shown as round 1.
		m_label_round.text = Localization.Format("PHRASE_ROUND_COUNT", m_battle.Round + 1);
	}
	/// <summary>
	/// When a mulligan is shown, on_mulligan_dismiss_listener fills the hand instead. Tutorials
	/// never show the tower card from this path.
	/// </summary>
	void on_battle_player_ready_listener()
	{
		//Prevent player from dragging cards while waiting for opponent
		//Mulligan phase will handle this in mulligan
		if (m_battle.ShouldShowMulligan)
		{
			return;
		}

		m_player_hand.populate(m_battle);
		if (!(m_battle is BattleTutorial))
		{
			m_player_hand.show_tower_card(true);
		}
	}
	/// <summary>
	/// A new preview id replaces the old one, and the old preview is cleared first.
	/// </summary>
	void on_battle_preview_listener(string preview_id)
	{
		if (m_preview_id != null)
		{
			clear_preview(m_preview_id);
		}
		m_preview_id = preview_id;
	}
	void on_battle_round_begin_listener(Battle battle)
	{
		m_label_round.text = Localization.Format("PHRASE_ROUND_COUNT", m_battle.Round + 1);
	}
	/// <summary>
	/// Ignored while the screen is inactive. The mulligan's waiting flag is reset only when no
	/// mulligan timeout coroutine is running.
	/// </summary>
	void on_battle_turn_begin_listener(Battle battle)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		if (m_coroutine_mulligan_time_out == null)
		{
			m_mulligan.IsWaitingForOpponent = false;
		}

		if (m_battle.TurnSecondsRemaining >= 0.0)
		{
			start_timer();
		}
		else
		{
			NGUITools.SetActive(m_label_timer, false);
		}

		StartCoroutine(show_turn_coroutine(battle));
		show_turn_time_low_warning(false, false);
	}
	void on_battle_tutorial_force_move_listener(ForcedMove forced_move, TutorialIndicatorType indicator_type)
	{
		refresh_end_turn_button();
	}
	/// <summary>
	/// Waits for the mulligan to close before showing the banner. With ten rounds, Round 8 leaves 2
	/// turns and shows the two-turns display; Round 9 leaves 1 and also plays the last-turn sound.
	/// The screen holds for the longer of the final tween's end and the banner clip length.
	/// </summary>
	IEnumerator show_turn_coroutine(Battle battle)
	{
		//Delay until mulligan animation finishes
		while (NGUITools.GetActive(m_mulligan))
		{
			yield return null;
		}

		bool is_enemy_turn = m_battle.PlayerActive.BattlePlayerType == BattlePlayerType.Enemy;
		int turns_remaining = 10 - battle.Round;

		//Tweens
		NGUITools.SetActive(m_display_enemy_turn, is_enemy_turn);
		NGUITools.SetActive(m_display_local_turn, !is_enemy_turn);
		NGUITools.SetActive(m_display_local_two_turns_left, turns_remaining == 2);
		NGUITools.SetActive(m_display_local_one_turn_left, turns_remaining == 1);
		NGUITools.SetActive(m_display_turn_time_low, false);
		NGUITools.SetActive(m_display_disconnected, false);	//Automatically reconnects on turn swap
		NGUITools.SetActive(m_display_round, !m_is_end_turn_hidden);
		NGUITools.SetActive(m_display_header, true);
		
		if (is_enemy_turn)
		{
			// The enemy-turn banner reuses the end-turn sound.
			MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_end_turn);
		}
		else
		{
			MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_local_turn);
		}
		if (turns_remaining == 1)
		{
			MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_one_turn_left);
		}

		//Show player health display after initial turn transition animation
		for (int i = 0; i < m_hide_from_mulligan_objects.Length; ++i)
		{
			m_hide_from_mulligan_objects[i].SetActive(true);
		}

		UITweener final_tween = null;
		//Use animation
		Animation animation = null;
		AnimationClip animation_clip = null;
		if (is_enemy_turn)
		{
			animation = m_animation_enemy_turn;
			animation_clip = AnimationClipEnemyTurn;
			final_tween = UIHelper.play_tweens(m_display_enemy_turn_tweens, true);
		}
		else
		{
			animation = m_animation_local_turn;
			animation_clip = AnimationClipLocalTurn;
			final_tween = UIHelper.play_tweens(m_display_local_turn_tweens, true);
		}

		//Use tweens to keep screen locked in place until timer completes
		float wait = 0f;
		if (final_tween != null)
		{
			wait = final_tween.delay + final_tween.duration;
		}
		if (animation != null && animation_clip != null)
		{
			animation.Play(animation_clip.name);
			wait = Mathf.Max(wait, animation_clip.length);
		}

		yield return new WaitForSeconds(wait);

		//Action may call to refresh end turn button while turn display is shown
		NGUITools.SetActive(m_display_enemy_turn, false);
		NGUITools.SetActive(m_display_local_turn, false);
		refresh_end_turn_button();

		//Show disconnect bubble, if applicable
		if (!m_battle.IsOpponentConnected && is_enemy_turn)
		{
			NGUITools.SetActive(m_display_opponent_disconnect, true);

			//Wait for reconnect animation/
			final_tween = UIHelper.play_tweens(m_tweens_opponent_disconnect, true);
			if (final_tween != null)
			{
				yield return new WaitForSeconds(final_tween.delay + final_tween.duration);
			}

			NGUITools.SetActive(m_display_opponent_disconnect, false);
		}

		//Allow card input
		if (on_turn_tweens_complete_event != null)
		{
			on_turn_tweens_complete_event();
		}
	}

	/// <summary>
	/// Each warning's display and tweens change only when its state flips, so repeated calls from
	/// the sound loop do not restart the tweens. Clearing both warnings also stops the sound loop.
	/// </summary>
	void show_turn_time_low_warning(bool show_low, bool show_critical)
	{
		//Do not continue playing effect if already showing
		if (show_low != m_is_turn_time_low)
		{
			m_is_turn_time_low = show_low;

			NGUITools.SetActive(m_display_turn_time_low, show_low);
			UIHelper.play_tweens(m_tweens_turn_time_low, show_low);
		}

		//Do not continue playing effect if already showing
		if (show_critical != m_is_turn_time_critical)
		{
			m_is_turn_time_critical = show_critical;

			UIHelper.play_tweens(m_tweens_turn_time_critical, show_critical);
			if (show_critical)
			{
				UIHelper.play_tweens(m_tweens_turn_time_critical_looping, true, true);
			}
			else
			{
				UIHelper.reset_tweens(m_tweens_turn_time_critical_looping);
			}
		}

		//Stop turn end sound timer
		if (!show_low && !show_critical)
		{
			stop_turn_ending_sound_timer();
		}
	}

	/// <summary>
	/// The timer stops at the pause. The selection and button cleanup wait for the turn end event.
	/// </summary>
	void on_battle_turn_end_pause_listener(Battle battle)
	{
		stop_timer();
	}
	/// <summary>
	/// Drops the expanded unit card, the preview and both selections. It refreshes the button,
	/// closes an open end-turn confirmation, and plays the timeout sound when the turn ended on
	/// time-out.
	/// </summary>
	void on_battle_turn_end_listener(Battle battle, bool is_timeout, int local_mana_remaining)
	{
		dismiss_unit_card();
		if (m_preview_id != null)
		{
			clear_preview(m_preview_id);
		}

		select_card(null);
		select_unit(null, true);
		refresh_end_turn_button();
		MonoBehaviourSingleton<PopupManager>.Instance.dismiss_if_active<PopupConfirmation>();

		if (is_timeout)
		{
			MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_timed_out);
		}
	}
	/// <summary>
	/// Input is disabled first, then every in-battle indicator is dismissed. When exiting, the
	/// screen goes straight to the home screen; otherwise the outro coroutine runs.
	/// </summary>
	void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
	{
		disable_input(this);

		//Dismiss in-battle indicators immediately
		if (m_debug_selected_card != null)
		{
			m_debug_selected_card.return_to_pool();
			m_debug_selected_card = null;
		}
		if (m_preview_id != null)
		{
			clear_preview(m_preview_id);
		}
		select_card(null);
		select_unit(null, true);
		dismiss_unit_card();
		set_is_dragging_card(false, null);
		m_mulligan.dismiss();
		show_turn_time_low_warning(false, false);

		if (is_exiting)
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show();
			dismiss();
		}
		else
		{
			StartCoroutine(show_outro_coroutine(winner));
		}
	}
	/// <summary>
	/// TutorialBattle01 offers a retry that restarts the tutorial. Other battles return home, and
	/// battle errors and debug disconnects mark PopupRejoinGame as pending.
	/// </summary>
	void on_battle_quit_listener(Battle battle, BattleQuitSource source)
	{
		dismiss();

		//Return to Home screen immediately if tutorial displays battle intro again next time
		if (BattleTutorial.is_battle_tutorial<TutorialBattle01>(m_battle))
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(Localization.Get("TITLE_ERROR"), Localization.Get("ERROR_BATTLE_TUTORIAL_CONNECTION"), Localization.Get("LABEL_RETRY"), restart_battle_tutorial_01);
		}
		else
		{
			if (source == BattleQuitSource.BattleError || source == BattleQuitSource.DebugDisconnect)
			{
				PopupRejoinGame.Pending = true;
			}
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show();
		}
	}
	/// <summary>
	/// On the local player's turn, plays resolve at once. Enemy plays are shown first, and
	/// show_played_card_coroutine resolves them afterwards.
	/// </summary>
	void on_card_play_begin_listener(CardActionPlay card)
	{
		//Resolve immediately if local player
		if (m_battle.IsLocalPlayerTurn)
		{
			card.resolve();
		}
		//Display card visual for enemy player's card.
		else
		{
			StartCoroutine(show_played_card_coroutine(card));
		}
	}
	/// <summary>
	/// Used when a play succeeds without a drag. The drag object is moved to the last pointer point
	/// converted to world space, so the play particles appear there.
	/// </summary>
	void attach_card_drag_object(Vector3 screen_position)
	{
		m_object_card_drag.localRotation = Quaternion.identity;
		m_object_card_drag.localScale = Vector3.one;
		m_object_card_drag.position = screen_position;
	}
	void attach_card_drag_object(WidgetCardBase card)
	{
		UIHelper.reparent(m_object_card_drag, card.Transform);
		m_object_card_drag.localPosition = Vector3.zero;
		m_object_card_drag.localRotation = Quaternion.identity;
		m_object_card_drag.localScale = Vector3.one;
	}
	void detatch_card_drag_object()
	{
		UIHelper.reparent(m_object_card_drag, m_widget_preview_parent);
	}
	/// <summary>
	/// Like the other card handlers, this one ignores input while hidden, disabled or mulliganing.
	/// A drag selects the card if needed and attaches the drag object to it.
	/// </summary>
	void on_card_drag_listener(WidgetCardBase card)
	{
		if (!IsShowing || InputDisabled || NGUITools.GetActive(m_mulligan))
		{
			return;
		}

		if (SelectedCard != card)
		{
			select_card(card);
		}
		set_is_dragging_card(true, card);
	}
	/// <summary>
	/// A card still playing keeps the drag object attached until on_card_play_action_response_event
	/// ends the drag. Only its name label is dismissed here. The selection is cleared either way.
	/// </summary>
	void on_card_drag_release_listener(WidgetCardBase card)
	{
		if (!IsShowing || InputDisabled || NGUITools.GetActive(m_mulligan))
		{
			return;
		}

		//Allow force to stop dragging card manually on battle conclusion
		if (!card.IsPlaying)
		{
			set_is_dragging_card(false, card);
		}
		else if (m_widget_card_name_selected != null)
		{
			m_widget_card_name_selected.dismiss(true);
			m_widget_card_name_selected = null;
		}

		select_card(null);
	}
	/// <summary>
	/// The played sound plays for every response, including errors. On success, the particles play
	/// at the drag object, which is placed at the pointer first if no drag was active. Dragging
	/// ends in all cases.
	/// </summary>
	void on_card_play_action_response_event(WidgetCardBase card, PlayerActionError error)
	{
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_card_played);
		if (error == PlayerActionError.None)
		{
			if (!m_is_dragging_card)
			{
				attach_card_drag_object(UIManager.Camera2D.ScreenToWorldPoint(UICamera.lastEventPosition));
			}
			m_particle_system_card_play.Play(true);
		}
		set_is_dragging_card(false, card);
	}
	/// <summary>
	/// A long press selects the card if it is not already selected and expands it at the unit card
	/// anchor.
	/// </summary>
	void on_card_press_long_listener(WidgetCardBase card)
	{
		if (!IsShowing || InputDisabled || NGUITools.GetActive(m_mulligan))
		{
			return;
		}

		if (SelectedCard != card)
		{
			select_card(card);
		}
		card.expand(m_scale_card_expanded_info, m_unit_card_anchor, CardExpandSource.LongPressCard, null);
	}
	/// <summary>
	/// Only releases matter. An expanded card shrinks back in place, and otherwise the tap toggles
	/// selection through select_card, unless the card is playing.
	/// </summary>
	void on_card_press_listener(WidgetCardBase card, bool is_pressed)
	{
		if (!IsShowing || InputDisabled || NGUITools.GetActive(m_mulligan))
		{
			return;
		}

		if (!is_pressed)
		{
			if (card.IsExpanded)
			{
				card.shrink(m_scale_card, null, CardExpandSource.LongPressCard, null);
			}
			else if (!card.IsPlaying)
			{
				select_card(card);
			}
		}
	}
	/// <summary>
	/// Turns raw input state changes into board presses, holds, drags and releases. When input is
	/// blocked, or the pointer is over UI without a card drag, the preview is cleared and the tile
	/// state is reset. A drag that leaves the board is reported with a null tile.
	/// </summary>
	void on_input_changed_listener(InputState previous, InputState current)
	{
		if (!IsShowing || InputDisabled || NGUITools.GetActive(m_mulligan) || (UICamera.isOverUI && !IsDraggingCard))
		{
			cancel_board_hover(true);
			if (current == InputState.Drag && m_selected_tile != null)
			{
				on_board_press_or_drag(null);
			}

			m_hovered_tile = null;
			m_selected_tile = null;
			return;
		}

		//Prevent immediate selection of tile if player tapped-selected a card very quickly
		if (current == InputState.Release && Time.realtimeSinceStartup < m_time_card_selected + UIManager.LongPressDelay)
		{
			cancel_unit_long_press();
			cancel_board_hover(true);
			return;
		}

		Vector2 position = UICamera.lastEventPosition;
		IntVector2 previous_selected_tile = m_selected_tile;
		if (!is_in_extended_preview_range(position))
		{
			m_selected_tile = MonoBehaviourSingleton<BoardManager>.Instance.screen_to_board(position);
		}

		// Moving to a new tile invalidates the hovered tile, so a hold or drag on the new tile
		// requests a fresh preview.
		if (m_selected_tile != previous_selected_tile)
		{
			m_hovered_tile = null;
		}

		if (current == InputState.NewTouch)
		{
			handle_board_press(m_selected_tile);
		}
		else if (current == InputState.Release)
		{
			handle_board_release(m_selected_tile);
			m_selected_tile = null;
		}
		else if (current == InputState.Hold)
		{
			//Dragging already handles pre-tapping
			if (m_hovered_tile == null)
			{
				m_hovered_tile = m_selected_tile;

				if (m_coroutine_board_hover == null)
				{
					m_coroutine_board_hover = StartCoroutine(board_hover_coroutine());
				}
			}
		}
		else if (current == InputState.Drag)
		{
			// Dragging clears the quick-tap timestamp, so a later release is always handled.
			m_time_card_selected = 0f;

			if (m_preview_id == null)
			{
				m_hovered_tile = null;
			}
			if (m_selected_tile != previous_selected_tile)
			{
				handle_board_drag(m_selected_tile);
			}
		}
	}
	void on_mulligan_timer_critical_listener()
	{
		show_turn_time_low_warning(true, true);
	}
	/// <summary>
	/// An enemy unit that was selected for inspection is deselected when it starts an action. Die,
	/// spawn and taunt actions then go to their own handlers.
	/// </summary>
	void on_unit_action_begin_listener(UnitActionBase action)
	{
		//Do not display enemy unit's card if previously selected
		if (SelectedUnit != null && action.Unit == SelectedUnit.Unit && action.Unit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
		{
			select_unit(null, true);
		}

		if (action is UnitActionDie)
		{
			on_unit_begin_die(action as UnitActionDie);
		}
		else if (action is UnitActionSpawn)
		{
			on_unit_begin_spawn(action as UnitActionSpawn);
		}
		else if (action is UnitActionTaunt)
		{
			on_unit_begin_taunt(action as UnitActionTaunt);
		}
	}
	/// <summary>
	/// Chooses crowd reactions by action type. Deaths and spawns compare the unit card's ManaCost
	/// with the thresholds. Damage uses DamageIntensity first: 0.35 against a big threshold of 0.3
	/// gives the big cheer whoever was hit. Enemy critical strikes, and local critical strikes that
	/// fail, get their own sounds.
	/// </summary>
	void play_sound(UnitActionBase action)
	{
		//Unit death - kill sound
		CardDefinitionUnit card_def_unit = Main.CardManager.get_definition_external(action.Unit.CardID) as CardDefinitionUnit;
		if (action is UnitActionDie)
		{
			//Enemy unit died
			if (action.Unit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
			{
				//Tower death - win condition
				if (action.Unit.UnitType == UnitType.Tower)
				{
					MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_big);
				}
				//Cards with certain mana cost - serious threat
				else if (card_def_unit.ManaCost >= m_cheer_big_enemy_mana_kill_threshold)
				{
					MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_big);
				}
				//Cards with certain mana cost - minor threat
				else if (card_def_unit.ManaCost >= m_cheer_small_enemy_mana_kill_threshold)
				{
					MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_small);
				}
			}
			//Local unit died
			else
			{
				//Tower death - lose
				if (action.Unit.UnitType == UnitType.Tower)
				{
					MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_awww);
				}
				//Cards with certain mana cost - big sad
				else if (card_def_unit.ManaCost >= m_cheer_boo_local_mana_kill_threshold)
				{
					MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_boo);
				}
				//Any unit - normal sad
				else
				{
					MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_awww);
				}
			}
		}
		//Unit spawn
		if (action is UnitActionSpawn)
		{
			//Local Spawn - only cheer for big cards
			if (action.Unit.Owner.BattlePlayerType == BattlePlayerType.Local)
			{
				if (card_def_unit.ManaCost >= m_cheer_big_local_mana_spawn_threshold)
				{
					MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_big);
				}
			}
			//Enemy Spawn - only gasp for big cards
			else
			{
				if (card_def_unit.ManaCost >= m_cheer_gasp_enemy_mana_spawn_threshold)
				{
					MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_gasp);
				}
			}
		}
		//Health loss - Gasp for tower danger
		BattleEventDamage damage_event = action as BattleEventDamage;
		if (damage_event != null)
		{
			if (damage_event.DamageIntensity >= m_cheer_big_damage_threshold)
			{
				MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_big);
			}
			else if (damage_event.DamageIntensity >= m_cheer_small_damage_threshold)
			{
				MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_small);
			}
			else if (damage_event.Unit.Owner.BattlePlayerType == BattlePlayerType.Enemy && damage_event.Unit.CurrentHP > 0)
			{
				MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_small);
			}
			//Unit or tower health drop
			else if (damage_event.PerformerUnit != null && damage_event.PerformerUnit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
			{
				//Tower damaged by enemy
				if (action.Unit.UnitType == UnitType.Tower)
				{
					MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_boo);
				}
				//Unit crosses threshold for danger
				else if (damage_event.Unit.HpPercentage <= m_cheer_gasp_local_damage_threshold &&
					damage_event.HpBeforePercentage > m_cheer_gasp_local_damage_threshold)
				{
					MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_gasp);
				}
			}
		}
		UnitActionCriticalStrike critical_strike = action as UnitActionCriticalStrike;
		if (critical_strike != null)
		{
			//Critical strike bad
			if (critical_strike.Unit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
			{
				MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_gasp);
			}
			//Critical strike fail
			else if (!critical_strike.Success)
			{
				MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_cheer_awww);
			}
		}
	}

	/// <summary>
	/// A taunt-foiled attack shows its flyoff on the attacker's tile; other errors show on the
	/// target's tile.
	/// </summary>
	void on_battle_unit_attack_error_listener(UnitBase attacker, UnitBase target, PlayerActionError error)
	{
		if (error == PlayerActionError.None || attacker == null || target == null)
		{
			return;
		}

		IntVector2 error_position = error == PlayerActionError.AttackFoiledByTaunt ? attacker.BoardPosition : target.BoardPosition;

		show_error_message(error, error_position);
	}
	void on_battle_unit_move_error_listener(UnitBase unit, IntVector2 board_position, PlayerActionError error)
	{
		if (error == PlayerActionError.None || board_position == null)
		{
			return;
		}

		show_error_message(error, board_position);
	}
	/// <summary>
	/// The selection is dropped as soon as a queued action leaves the selected unit with no
	/// actions. On the local turn, the end-turn button is refreshed after each queued action.
	/// </summary>
	void on_unit_action_queue_listener(UnitActionBase action)
	{
		UnitBase unit = action.Unit;

		//Deselect unit automatically at moment of no more actions remaining
		//Unit may be deselected from first begin events
		if (SelectedUnit != null && SelectedUnit.Unit == unit && !action.Unit.has_remaining_actions(true))
		{
			select_unit(null, true);
		}

		if (m_battle.IsLocalPlayerTurn)
		{
			refresh_end_turn_button();
		}
	}
	/// <summary>
	/// Deselects a dying selected unit. Its info widget is removed from the map before it returns
	/// to its pool.
	/// </summary>
	void on_unit_begin_die(UnitActionDie action)
	{
		if (SelectedUnit != null && SelectedUnit.Unit == action.Unit)
		{
			select_unit(null, true);
		}

		WidgetBoardUnitInfo widget = null;
		if (m_widgets_unit_info.TryGetValue(action.Unit.InstanceID, out widget))
		{
			//May dismiss in OnDestroy
			m_widgets_unit_info.Remove(action.Unit.InstanceID);
			widget.return_to_pool();
		}
	}
	/// <summary>
	/// On the local turn, a spawned unit becomes selected if nothing else is, so its targeting
	/// indicator shows.
	/// </summary>
	void on_unit_begin_spawn(UnitActionSpawn action)
	{
		//Select spawned unit automatically to display targetting indicator for local player's turn
		if (SelectedUnit != null || !m_battle.IsLocalPlayerTurn)
		{
			return;
		}

		WorldObjectUnit spawned_unit = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(action.Unit);
		if (spawned_unit == null)
		{
			return;
		}

		select_unit(spawned_unit, true);
	}
	void on_unit_begin_taunt(UnitActionTaunt action)
	{
		// Shows the taunt flyoff at the attacker's position, and only when the taunt was triggered
		// by an attack.
		if (action.IsTriggeredByAttack)
		{
			//Just animation, can use event from attacker instead of defender gaining status effect
			show_error_message(PlayerActionError.AttackFoiledByTaunt, action.AttackerPosition);
		}
	}
	void on_unit_spawn_listener(UnitBase unit)
	{
		show_unit_info(unit);
	}

	/// <summary>
	/// Each emote shows in the slot of the player who sent it for m_emote_show_duration.
	/// </summary>
	void on_battle_emote_listener(BattlePlayer player, string emote_id)
	{
		WidgetEmoteSlot slot = player.BattlePlayerType == BattlePlayerType.Enemy ? m_emote_slot_enemy : m_emote_slot_local;
		EmoteBase emote = MonoBehaviourSingleton<EmoteManager>.Instance.get_emote(emote_id);
		slot.show(emote, m_emote_show_duration);
	}

	/// <summary>
	/// Only previewable unit actions with a unit get widgets. When an action's target is
	/// probabilistic, every spawned unit owned by the same player as the acting unit gets a widget,
	/// since any of them may be hit.
	/// </summary>
	void on_battle_event_preview_listener(BattleEventBase battle_event)
	{
		UnitActionBase battle_action = battle_event as UnitActionBase;
		if (battle_action == null)
		{
			return;
		}

		//Only preview strikes, attacks, etc., actions that are probability to occur
		if (!WidgetBoardPreview.is_previewable(battle_action))
		{
			return;
		}

		//Cannot visualize if not unit is present
		UnitBase unit = battle_action.Unit;
		if (unit == null)
		{
			return;
		}

		//Check if Action has multiple targets
		BattleEventTargeted multiple_target_action = battle_action as BattleEventTargeted;
		//Board preview references are of unit
		if (multiple_target_action != null && multiple_target_action.IsTargetProbabalistic)
		{
			//Each unit of requested owner may be a target.
			foreach (var kvp in m_battle.UnitManager.SpawnedUnits)
			{
				if (kvp.Value.Owner == unit.Owner)
				{
					show_preview_widget(kvp.Value, multiple_target_action);
				}
			}
		}
		else
		{
			show_preview_widget(unit, battle_action);
		}
	}

	/// <summary>
	/// Opens the mulligan with the battle's timeout.
	/// </summary>
	void on_battle_mulligan_phase_begin_listener(double time_out)
	{
		m_mulligan.show(m_battle);
		m_mulligan.set_timeout(time_out);
	}
	/// <summary>
	/// Clears low-time warnings left from the mulligan timer before the cards move to the hand.
	/// </summary>
	void on_battle_mulligan_phase_complete_listener(List<string> cards_mulliganed)
	{
		show_turn_time_low_warning(false, false);

		m_mulligan.mulligan_to_hand(false);
	}
	/// <summary>
	/// If the mulligan box is open, its hide animation runs before the hidden objects return. If it
	/// is already closed, they are shown at once.
	/// </summary>
	void on_battle_mulligan_phase_time_out_listener()
	{
		//Coroutine to delay hiding the mulligan display.
		if (NGUITools.GetActive(m_mulligan))
		{
			m_coroutine_mulligan_time_out = StartCoroutine(mulligan_time_out_coroutine());
		}
		else
		{
			for (int i = 0; i < m_hide_from_mulligan_objects.Length; ++i)
			{
				m_hide_from_mulligan_objects[i].SetActive(true);
			}
		}
	}
	/// <summary>
	/// Waits for the mulligan's time-out animation, then clears warnings, restores the hidden
	/// objects and finishes the time-out. Clearing the field lets on_battle_turn_begin_listener
	/// reset the mulligan's waiting flag again.
	/// </summary>
	IEnumerator mulligan_time_out_coroutine()
	{
		//Wait for Mulligan box hide animation
		yield return m_mulligan.on_time_out_begin();

		//Hide remaining warnings behind Mulligan box
		show_turn_time_low_warning(false, false);

		//Show player health display after Mulligan box hides animation
		for (int i = 0; i < m_hide_from_mulligan_objects.Length; ++i)
		{
			m_hide_from_mulligan_objects[i].SetActive(true);
		}

		m_mulligan.on_time_out_end();
		m_coroutine_mulligan_time_out = null;
	}

	/// <summary>
	/// Swaps the disconnect bubble for the reconnect bubble and hides it after its final tween
	/// ends, or after 1 second if there is no tween.
	/// </summary>
	void on_battle_opponent_reconnect_listener()
	{
		NGUITools.SetActive(m_display_opponent_disconnect, false);
		NGUITools.SetActive(m_display_opponent_reconnect, true);
		UITweener final_tween = UIHelper.play_tweens(m_tweens_opponent_reconnect, true);
		float disable_display_delay = final_tween != null ? final_tween.delay + final_tween.duration : 1f;
		
		GameHelper.wait_to_call(this, () => NGUITools.SetActive(m_display_opponent_reconnect, false), disable_display_delay);
	}

	/// <summary>
	/// Shows the disconnected display and hides the timer label until on_battle_connect_listener
	/// restores it.
	/// </summary>
	void on_battle_server_unavailable_listener(Battle battle)
	{
		NGUITools.SetActive(m_display_disconnected, true);
		NGUITools.SetActive(m_label_timer, false);
	}
	/// <summary>
	/// A local coin plays particles at the pointer or drag object and ends any drag. Its heal
	/// effect is scheduled after the local delay, with the mana card definition captured now. An
	/// enemy coin is shown first through show_played_mana_coin_coroutine.
	/// </summary>
	void on_battle_player_mana_coin_used_listener(BattlePlayer player, ManaCoinUseData data)
	{
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_mana_coin_played);
		if (player.BattlePlayerType == BattlePlayerType.Local)
		{
			if (!m_is_dragging_card)
			{
				attach_card_drag_object(UIManager.Camera2D.ScreenToWorldPoint(UICamera.lastEventPosition));
			}
			m_particle_system_card_play.Play(true);
			set_is_dragging_card(false, null);
			refresh_end_turn_button();
			//Copy reference for Action played later + Mana has share one CardDefinition
			CardDefinitionBase mana_card = m_player_hand.ManaCard.CardDefinition;
			GameHelper.wait_to_call(this, () => show_mana_coin_heal_effect(mana_card, BattlePlayerType.Local, data), m_delay_mana_coin_effect_local);
		}
		else
		{
			StartCoroutine(show_played_mana_coin_coroutine(data));
		}
	}
	/// <summary>
	/// Queues the heal action and starts event playback, then spawns the mana card's play effect at
	/// the heal position for the given player.
	/// </summary>
	void show_mana_coin_heal_effect(CardDefinitionBase mana_card, BattlePlayerType player_type, ManaCoinUseData data)
	{
		//Play effect immediately and start Action playback queue delayed
		m_battle.ActionManager.enqueue_event(data.HealAction, true);
		m_battle.ActionManager.begin_events();
		MonoBehaviourSingleton<CardVisualsManager>.Instance.spawn_visual_effect(player_type, mana_card.AssetInfo.PlayEffect, data.HealAction.Position);
	}
	/// <summary>
	/// Fills the hand with the kept cards and the mana coin widget for the local player. Tutorials
	/// keep the tower card hidden. The battle-begin sound then plays.
	/// </summary>
	void on_mulligan_dismiss_listener(List<WidgetCardExternalBase> cards, WidgetCardBase card_mana_coin)
	{
		//Do not populate card_mana_coin cooldowns, etc automatically
		m_player_hand.populate(cards, card_mana_coin, m_battle.get_player(BattlePlayerType.Local));
		if (!(m_battle is BattleTutorial))
		{
			m_player_hand.show_tower_card(true);
		}

		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_battle_begin);
	}
}
