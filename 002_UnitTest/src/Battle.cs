using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

/// \ingroup Battle
/// \class Battle
/// \brief class to handle all battle data
/// \details Base class to handle all battle logic, since battles have 'core' logic shared between battles
/// such as turn, role and round data
[System.Serializable]
public class Battle
{
	public const int MAX_EMOTES = 30;
	public const int TOTAL_TURNS = 10;

	public const string ERROR_MISSING_DATA = "MISSING_DATA";

	public const string EVENT_CLIENT_BATTLE_GET = "battleGet";
	public const string EVENT_CLIENT_CARD_PLAY = "cardPlay";
	public const string EVENT_CLIENT_DISCONNECT_BATTLE = "disconnectBattle";
	public const string EVENT_CLIENT_GAME_STATE_VERSION_GET = "gameStateVersionGet";
	public const string EVENT_CLIENT_HAND_MULLIGAN = "handMulligan";
	public const string EVENT_CLIENT_PLAYER_EMOTE = "playerEmote";
	public const string EVENT_CLIENT_PLAYER_READY = "playerReady";
	public const string EVENT_CLIENT_RESIGN = "battleResign";
	public const string EVENT_CLIENT_TURN_END = "turnEnd";
	public const string EVENT_CLIENT_UNIT_ATTACK = "unitAttack";
	public const string EVENT_CLIENT_UNIT_MOVE = "unitMove";
	public const string EVENT_CLIENT_USE_MANA_COIN = "playerManaCoinUse";
	
	public const string EVENT_CLIENT_DEBUG_FORCE_LOOT_DROP = "debugForceLootDrop";
	public const string EVENT_CLIENT_DEBUG_MANA_TOGGLE = "debugManaToggle";
	public const string EVENT_CLIENT_DEBUG_OVERRIDE_SET_DECK = "debugOverrideSetDeck";
	public const string EVENT_CLIENT_DEBUG_OVERRIDE_SET_MAX_ROUNDS = "debugOverrideSetMaxRounds";
	public const string EVENT_CLIENT_DEBUG_OVERRIDE_SET_ROUND = "debugOverrideSetRound";
	public const string EVENT_CLIENT_DEBUG_OVERRIDE_SET_TIMER = "debugOverrideSetTimer";
	public const string EVENT_CLIENT_DEBUG_OVERRIDE_SET_TURN = "debugOverrideSetTurn";
	public const string EVENT_CLIENT_DEBUG_OVERRIDE_SET_PLAYER_MANA = "debugOverrideSetPlayerMana";
	public const string EVENT_CLIENT_DEBUG_CLEAR_ALL_UNITS = "debugClearAllUnits";
	public const string EVENT_CLIENT_DEBUG_PLAYER_SHUFFLE_CARDS = "debugPlayerShuffleCards";
	public const string EVENT_CLIENT_DEBUG_TIMEOUT_RESUME = "debugTimeoutResume";
	public const string EVENT_CLIENT_DEBUG_TURN_TIMER_TOGGLE = "debugTurnTimerToggle";
	public const string EVENT_CLIENT_DEBUG_UNIT_HEALTH_FULL = "debugUnitHealthFull";
	public const string EVENT_CLIENT_DEBUG_UNIT_HEALTH_ONE = "debugUnitHealthOne";
	public const string EVENT_CLIENT_DEBUG_UNIT_HEALTH_UBER = "debugUnitHealthUber";
	public const string EVENT_CLIENT_DEBUG_UNIT_OWNER_TOGGLE = "debugUnitOwnerToggle";

	public const string EVENT_SERVER_BATTLE_INITIALIZED = "battle_initialized";
	public const string EVENT_SERVER_BATTLE_RESIGN_COMPLETE = "battle_resign_complete";
	public const string EVENT_SERVER_BATTLE_OVER = "battle_over";
	public const string EVENT_SERVER_BATTLE_RECONNECT = "battle_reconnect";
	public const string EVENT_SERVER_CANCEL_MATCH = "cancel_match";
	public const string EVENT_SERVER_CARD_PLAY_COMPLETE = "card_play_complete";
	public const string EVENT_SERVER_CONNECTION_EVENT = "connection_event";
	public const string EVENT_SERVER_GAME_STATE = "game_state";
	public const string EVENT_SERVER_GAME_STATE_VERSION_GET_COMPLETE = "game_state_version_get_complete";
	public const string EVENT_SERVER_MULLIGAN_BEGIN = "mulligan_begin";
	public const string EVENT_SERVER_MULLIGAN_COMPLETE = "hand_mulligan_complete";
	public const string EVENT_SERVER_MULLIGAN_TIMEOUT = "mulligan_timeout";
	public const string EVENT_SERVER_OPPONENT_DISCONNECT = "opponent_disconnect";
	public const string EVENT_SERVER_OPPONENT_RECONNECT = "opponent_reconnect";
	public const string EVENT_SERVER_PLAYER_EMOTE = "player_emote_complete";
	public const string EVENT_SERVER_PLAYER_READY = "player_ready_complete";
	public const string EVENT_SERVER_ROUND_BEGIN = "round_begin";
	public const string EVENT_SERVER_ROUND_END = "round_end";
	public const string EVENT_SERVER_TURN_BEGIN = "turn_begin";
	public const string EVENT_SERVER_TURN_END_COMPLETE = "turn_end_complete";
	public const string EVENT_SERVER_TURN_END_PAUSED = "turn_end_paused";
	public const string EVENT_SERVER_TURN_TIMEOUT = "turn_timeout";
	public const string EVENT_SERVER_UNIT_ATTACK_COMPLETE = "unit_attack_complete";
	public const string EVENT_SERVER_UNIT_MOVE_COMPLETE = "unit_move_complete";
	public const string EVENT_SERVER_USE_MANA_COIN_COMPLETE = "player_mana_coin_use_complete";
	
	public const string EVENT_SERVER_DEBUG_TURN_TIMER_TOGGLE_COMPLETE = "debug_turn_timer_toggle_complete";
	public const string EVENT_SERVER_DEBUG_MANA_TOGGLE = "debug_mana_toggle_complete";
	public const string EVENT_SERVER_DEBUG_OVERRIDE_SET_DECK = "debug_override_set_deck_complete";
	public const string EVENT_SERVER_DEBUG_OVERRIDE_SET_MAX_ROUNDS = "debug_override_set_max_rounds";
	public const string EVENT_SERVER_DEBUG_OVERRIDE_SET_ROUND = "debug_override_set_round_complete";
	public const string EVENT_SERVER_DEBUG_OVERRIDE_SET_TIMER = "debug_override_set_timer_complete";
	public const string EVENT_SERVER_DEBUG_PLAYER_SHUFFLE_CARDS = "debug_player_shuffle_cards";
	public const string EVENT_SERVER_DEBUG_TIMEOUT_RESUME_COMPLETE = "debug_timeout_resume_complete";
	public const string EVENT_SERVER_DEBUG_UNIT_HEALTH_FULL = "debug_unit_health_full_complete";
	public const string EVENT_SERVER_DEBUG_UNIT_HEALTH_ONE = "debug_unit_health_one_complete";
	public const string EVENT_SERVER_DEBUG_UNIT_HEALTH_UBER = "debug_unit_health_uber_complete";
	public const string EVENT_SERVER_DEBUG_UNIT_OWNER_TOGGLE = "debug_unit_owner_toggle_complete";
	public const string EVENT_SERVER_DEBUG_OVERRIDE_SET_TURN = "debug_override_set_turn_complete";
	public const string EVENT_SERVER_DEBUG_OVERRIDE_SET_PLAYER_MANA = "debug_override_set_player_mana_complete";
	public const string EVENT_SERVER_DEBUG_CLEAR_ALL_UNITS = "debug_clear_all_units";
	
	public const string KEY_ARENA_ID = "arena_id";
	public const string KEY_BASE_ID = "base_id";
	public const string KEY_BOARD = "board";
	public const string KEY_CARD_LEVEL = "card_level";
	public const string KEY_CARDS = "cards";
	public const string KEY_CARDS_MULLIGANED = "cards_mulliganed";
	public const string KEY_DEBUG = "debug";
	public const string KEY_EMOTE = "emote";
	public const string KEY_EVENTS = "events";
	public const string KEY_FORCE = "force";
	public const string KEY_GAME = "game";
	public const string KEY_ID = "id";
	public const string KEY_IS_TRAINING = "is_training";
	public const string KEY_LOSER = "loser_id";
	public const string KEY_MANA = "mana";
	public const string KEY_MANA_POOL_NEW = "mana_pool_new";
	public const string KEY_MULLIGAN_NUMBER_OF_CARDS = "mulligan_number_of_cards";
	public const string KEY_MULLIGAN_TIMER = "mulligan_timer";
	public const string KEY_PERFORMER = "performer";
	public const string KEY_PLAYER_ACTIVE_ID = "active_player_id";
	public const string KEY_PLAYER_FIRST_ID = "first_player_id";
	public const string KEY_PLAYERS = "players";
	public const string KEY_POSITION = "position";
	public const string KEY_POSITIONS = "positions";
	public const string KEY_PREVIEW = "preview";
	public const string KEY_RESULTS = "results";
	public const string KEY_ROUND = "round";
	public const string KEY_SHOW_MULLIGAN = "show_mulligan";
	public const string KEY_TARGET = "target";
	public const string KEY_TARGET_POSITION = "target_position";
	public const string KEY_TIE = "tie";
	public const string KEY_TILES = "tiles";
	public const string KEY_TIMER = "timer";
	public const string KEY_TURN_TIMER_LEFT = "turn_timer_left";
	public const string KEY_TURN_TIME_MS = "turn_time_ms";
	public const string KEY_UNIT = "unit";
	public const string KEY_UNIT_ID = "unit_id";
	public const string KEY_VERSION = "version";
	public const string KEY_WINNER = "winner_id";

	/// \aprop ActionManager
	/// \brief instance of BattleActionManager
	/// \details turn actions are queued and executed by the Action Manager
	public BattleActionManager ActionManager { get; private set; }
	/// \aprop ArenaID
	/// \brief ID of arena that users are currently battling within
	public int ArenaID { get; private set; }
	/// \aprop BattleState
	/// \brief BattleState of the battle
	/// \details used to determine what the current state of the battle is (see BattleState for more info)
	public BattleState BattleState { get; private set; }
	/// \brief stages of BattleState: Loaded is reached once the battle data has been applied
	public static class State
	{
		public const BattleState Loaded = BattleState.Initialized;
	}
	/// \aprop BattleToken
	/// \brief Token connection to the battle server
	public string BattleToken { get; private set; }
	/// \aprop CardManager
	/// \brief Instance of the card manager
	/// \details All cards sent in the battle are kept track of within card manager. Usually deck data is stored here at start/
	public CardManager CardManager { get; private set; }
	/// \aprop ForcedMove
	/// \brief Unit that has been forced to move during the battle's enemy's turn
	public ForcedMove ForcedMove { get; protected set; }
	/// \aprop GameStateVersion
	/// \brief version of the battle
	/// \details every time the battle state is changed on the server, the battle version gets iterated. This is
	/// the client's battle version. If the server's battle version is higher, they are out of sync.
	public int GameStateVersion { get; private set; }
	/// \aprop IsBoardInverted
	/// \brief info on whether the board should be inverted for the client finding
	/// \details On a server result, info is sent back to the client on whether they are player first or second. This 
	/// is used to determine if the board should be inverted if they are player second (should be shown from the enemy's
	/// perspective).
	public bool IsBoardInverted { get; private set; }
	/// \aprop IsOpponentConnected
	/// \brief info on whether the enemy is currently connected
	public bool IsOpponentConnected { get; private set; }
	/// \aprop IsTraining
	/// \brief info on whether this battle is recognized as a training battle
	/// \details Training battles have many benefits. Examples, units will not see opponents units that they havent spotted.
	/// Also emotes have no cap, and you wont have to wait for your opponent to take an action
	public bool IsTraining { get; private set;  }
	/// \aprop IsReconnectedBattle
	/// \brief info on whether the battle was initialized through a reconnect
	/// \details this is sent from the server
	public bool IsReconnectedBattle { get; private set; }
	/// \aprop NumEmotesSent
	/// \brief number of emotes sent
	/// \details once the number of emotes hit MAX_EMOTES, the player will not be able to send anymore
	public int NumEmotesSent { get; protected set; }
	/// \aprop NumMulliganCards
	/// \brief number of cards to mulligan
	public int NumMulliganCards { get; private set; }
	public BattlePlayer PlayerActive { get; private set; }
	public BattlePlayer PlayerFirst { get; private set; }
	public int Round { get; private set; }
	public double TurnEndTime { get; private set; }
	public UnitManager UnitManager { get; private set; }
	public bool ShouldShowMulligan { get; private set; }

	public SocketIOAdapterBase SocketAdapter { get; private set; }
	private bool m_has_turn_timed_out;
	protected string m_player_battle_id;
	protected BattlePlayer m_winner;
	private string m_preview_event_id;

	/// <summary>
	/// There is one slot per player type, Local and Enemy.
	/// </summary>
	private Dictionary<BattlePlayerType, BattlePlayer> m_players = new Dictionary<BattlePlayerType, BattlePlayer>(2);

	public static event System.Action<Battle, CardActionPlay> on_battle_card_play_event;
	public static event System.Action<CardReferenceBase, IntVector2, PlayerActionError> on_battle_card_play_error_event;
	public static event System.Action<Battle> on_battle_connect_begin_event;
	public static event System.Action<Battle> on_battle_connect_event;
	public static event System.Action<Battle> on_battle_debug_clearing_all_units_event;
	public static event System.Action<Battle> on_battle_debug_set_deck_event;
	public static event System.Action<Battle> on_battle_debug_setting_deck_event;
	public static event System.Action<Battle> on_battle_debug_set_round_event;
	public static event System.Action<Battle> on_battle_debug_shuffle_cards_event;
	public static event System.Action<int> on_battle_debug_unit_toggled_owner_event;
	public static event System.Action<int> on_battle_debug_unit_toggling_owner_event;
	public static event System.Action<BattlePlayer, string> on_battle_emote_event;
	public static event System.Action<Battle, bool> on_battle_init_complete_event;
	public static event System.Action<Battle, bool> on_battle_init_start_event;
	public static event System.Action<ManaCoinUseData> on_battle_mana_coin_use_complete_event;
	public static event System.Action<string, System.Collections.IDictionary> on_battle_mana_coin_use_error_event;
	public static event System.Action<double> on_battle_mulligan_phase_begin_event;
	public static event System.Action<List<string>> on_battle_mulligan_phase_complete_event;
	public static event System.Action on_battle_mulligan_phase_time_out_event;
	public static event System.Action on_battle_opponent_disconnect_event;
	public static event System.Action on_battle_opponent_reconnect_event;
	public static event System.Action<Battle, BattlePlayer, bool> on_battle_over_event;
	public static event System.Action on_battle_player_ready_event;
	public static event System.Action<string> on_battle_preview_event;
	public static event System.Action<Battle, BattleQuitSource> on_battle_quit_event;
	public static event System.Action<Battle> on_battle_round_begin_event;
	public static event System.Action<Battle> on_battle_round_end_event;
	public static event System.Action<Battle> on_battle_server_unavailable_event;
	public static event System.Action<Battle> on_battle_turn_begin_event;
	public static event System.Action<Battle, bool, int> on_battle_turn_end_event;
	public static event System.Action<Battle> on_battle_turn_end_pause_event;
	public static event System.Action<Battle, UnitActionAttack, bool> on_battle_unit_attack_event;
	public static event System.Action<UnitBase, UnitBase, PlayerActionError> on_battle_unit_attack_error_event;
	public static event System.Action<Battle, UnitActionMove> on_battle_unit_move_event;
	public static event System.Action<UnitBase, IntVector2, PlayerActionError> on_battle_unit_move_error_event;

	//------------------------------------------------------------------------------------------------
	/// \func Battle
	/// \brief creates the battle and its managers
	/// \param battle_token token for the connection to the battle server
	/// \param player_battle_id battle id of the local player
	/// \param card_manager card manager holding the cards of the battle
	/// \param socket_adapter socket adapter to use (a default adapter is created if none is given)
	public Battle(string battle_token, string player_battle_id, CardManager card_manager, SocketIOAdapterBase socket_adapter = null)
	{
		BattleToken = battle_token;
		m_player_battle_id = player_battle_id;
		CardManager = card_manager;
		// When no adapter is supplied, a default SocketIOAdapter is created.
		if (socket_adapter == null) {
			socket_adapter = new SocketIOAdapter ();
		}
		SocketAdapter = socket_adapter;
		// The state stays Invalid until connect is called.
		BattleState = BattleState.Invalid;
		ActionManager = new BattleActionManager ();
		ActionManager.setup ();
		UnitManager = new UnitManager ();
		UnitManager.setup ();
	}

	//------------------------------------------------------------------------------------------------
	/// \abstract
	/// \brief virtual function to check is a battle allows exiting
	/// \details by default, normal battles do not allow exiting mid battle, so battles that allow exiting
	/// the battle (private battles, training -ish) will override this value
	/// \return allow exiting
	public virtual bool AllowExit
	{
		get { return IsTraining; }
	}

	//------------------------------------------------------------------------------------------------
	/// \abstract
	/// \brief virtual function to check is a battle allows resigning
	/// \details by default, most battles allow resigning
	/// \return allow resigning
	public virtual bool AllowResign
	{
		get { return true; }
	}

	//------------------------------------------------------------------------------------------------
	/// \aprop AllowSkip
	/// \abstract
	/// \brief virtual function to check is a battle allows skipping
	/// \details by default, skip is disabled.
	/// \return for allowing skipping
	public virtual bool AllowSkip
	{
		get { return false; }
	}

	//------------------------------------------------------------------------------------------------
	/// \aprop BattleType
	/// \abstract
	/// \brief virtual function to get the battle type
	/// \details useful for some meta data sent with the battle
	/// \return battle type
	public virtual BattleType BattleType
	{
		get { return IsTraining ? BattleType.Training : BattleType.Matchmaking;}
	}

	//------------------------------------------------------------------------------------------------
	/// \aprop MinCardShowDuration
	/// \brief time duration used to tell how long the client sees a card for it plays
	public virtual float MinCardShowDuration
	{
		get { return 0f; }
	}

	//------------------------------------------------------------------------------------------------
	/// \aprop TurnSecondsRemaining
	/// \brief get seconds that the player has to end their turn
	/// \details server will send the time to us, but we have to update on client for UI purpose
	/// used for ranked battles only. Normal battles do not have timers.
	public virtual double TurnSecondsRemaining
	{
		// A negative end time means the battle has no turn timer and reports -1. Otherwise the
		// value never goes below 0. For example, an end time of 105 at a current time of 100 gives
		// 5 seconds, and at 110 it gives 0.
		get { return TurnEndTime < 0f ? -1d : Math.Max(0, TurnEndTime - Main.CurrentTime); }
	}

	//------------------------------------------------------------------------------------------------
	/// \aprop IsLocalPlayerTurn
	/// \brief check to determine is it is currently the client's turn
	/// \details mainly used during turn end validation (in order for a turn to end, we have to check we are the active player)
	public bool IsLocalPlayerTurn
	{
		get { return PlayerActive != null && PlayerActive.BattlePlayerType == BattlePlayerType.Local; }
	}

	//------------------------------------------------------------------------------------------------
	/// \aprop IsLocalPlayerWinning
	/// \brief check to determine if the client is currently winning
	/// \details Because in some cases the local player wins because the enemy tower is destroyed (and vice-versa),
	/// the winner is "invalid". In those cases, we check form remaining towers.
	public bool IsLocalPlayerWinning
	{
		get
		{
			if (m_winner != null && m_winner.BattlePlayerType == BattlePlayerType.Local) {
				return true;
			}

			UnitBase localTower = UnitManager.get_tower(BattlePlayerType.Local);
			UnitBase enemyTower = UnitManager.get_tower(BattlePlayerType.Enemy);
			// Both towers must exist, and the local tower must have strictly more HP. Equal HP
			// counts as not winning.
			return localTower != null && enemyTower != null && localTower.CurrentHP > enemyTower.CurrentHP;
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \aprop IsTurnOver
	/// \brief check to determine if the current turn has ended
	/// \details checks both turn ending and turn over, which is important for client side (board interactions, animations, etc.)
	public bool IsTurnOver
	{
		get { return BattleState == BattleState.TurnEnding || BattleState == BattleState.TurnOver; }
	}

	//------------------------------------------------------------------------------------------------
	/// \aprop WasTowerDestroyed
	/// \brief check to determine if the loser's tower was destroyed
	/// \details checks the tower of the player that did not win the battle
	public bool WasTowerDestroyed
	{
		get
		{
			if (m_winner == null) {
				return false;
			}

			// The loser is the opposite side of the winner.
			var playerType = m_winner.BattlePlayerType == BattlePlayerType.Local ? BattlePlayerType.Enemy : BattlePlayerType.Local;
			UnitBase tower = UnitManager.get_tower(playerType);
			return tower != null && tower.CurrentHP <= 0;
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func cancel_preview
	/// \brief cancels the current preview event
	public void cancel_preview()
	{
		// An empty or null id means there is no preview to cancel.
		if (string.IsNullOrEmpty(m_preview_event_id)) {
			return;
		}

		SocketAdapter.cancel_event (m_preview_event_id);
		m_preview_event_id = null;
	}

	//------------------------------------------------------------------------------------------------
	/// \func check_game_state_version
	/// \brief check the current game state version
	/// \details battle version is tracked for both client and server. This sends our local version to the server
	/// and if the server's version is not equal to our version, the server sends all new data to us.
	public void check_game_state_version()
	{
        SocketAdapter.emit (EVENT_CLIENT_GAME_STATE_VERSION_GET);
	}

	//------------------------------------------------------------------------------------------------
	/// \func connect
	/// \brief virtual function to connect to the socket server
	/// \details parameters such as the battle token will be sent as part of the socket query
	/// \param parameters parameters to send as the socket query
	public virtual void connect(Dictionary<string, string> parameters)
	{
		// Listeners are registered before connecting, so connect, error and server events raised
		// during the connection are not missed.
		BattleState = BattleState.Connecting;
		add_listeners ();
		SocketAdapter.connect (parameters);

		if (on_battle_connect_begin_event != null) {
			on_battle_connect_begin_event (this);
		}
	}

	/// \func connect
	/// \brief connects with an empty socket query
	public void connect()
	{
		connect (null);
	}

	//------------------------------------------------------------------------------------------------
	/// \func end_turn
	/// \brief wrapper to end a turn
	/// \details There could be a few checks to determine if the player should not be able to end their turn (for example, currently
	/// animating, or currently doing an action).
	public virtual void end_turn()
	{
		// Ignored while a turn end is already pending or sent, or when it isn't the local player's
		// turn.
		if (IsTurnOver || PlayerActive == null || PlayerActive.BattlePlayerType != BattlePlayerType.Local) {
			return;
		}

		// While actions are still playing, the turn only moves to TurnEnding. The queue empty
		// listener sends the turn end once the queue drains, so the server never gets a turn end
		// before the client has finished animating.
		if (ActionManager.NumActionsRemaining == 0) {
			BattleState = BattleState.TurnOver;
			SocketAdapter.emit (EVENT_CLIENT_TURN_END);
		} else {
			BattleState = BattleState.TurnEnding;
		}
	}

	//-------------------------------------------------------------------------------------
	/// \aprop get_damage_intensity
	/// \brief Gets how much damage was recieved based on total HP
	public virtual float get_damage_intensity(BattlePlayerType player_type, int damage_amount)
	{
		UnitBase tower = UnitManager.get_tower (player_type);
		if (tower != null) {
			// Damage is given as a fraction of the tower's max HP, so 5 damage against a tower
			// with 20 max HP gives 0.25. Without a tower the result is 0.
			return (float)damage_amount / (float)tower.MaxHP;
		}
		return 0f;
	}

	//------------------------------------------------------------------------------------------------
	/// \func mulligan
	/// \brief wrapper function to mulligan cards
	/// \details This server is done once only (at start of battle) and gives the player another set of cards (start at 1 less card each battle)
	/// \param cards cards to mulligan. these get sent back to the server for the next set of cards to be determined
	public virtual void mulligan(List<CardReferenceBase> cards)
	{
		var data = new Dictionary<string, object>();
		var list = new List<Dictionary<string, object>>();
		foreach (var card in cards) {
			list.Add (new Dictionary<string, object>{
				{ KEY_BASE_ID, card.BaseID },
				{ KEY_CARD_LEVEL, card.Level },
			});
		}
		data [KEY_CARDS_MULLIGANED] = list;
		SocketAdapter.emit (EVENT_CLIENT_HAND_MULLIGAN, data);
	}

	//------------------------------------------------------------------------------------------------
	/// \func get_player
	/// \brief get a player by the battle player type
	/// \param battle_player_type player type to get (local or enemy)
	/// \return battle player
	public BattlePlayer get_player(BattlePlayerType battle_player_type)
	{
		if (battle_player_type == BattlePlayerType.Invalid) {
			return null;
		}

		BattlePlayer battle_player = null;
		if (m_players.TryGetValue (battle_player_type, out battle_player)) {
			return battle_player;
		}
		return null;
	}

	//------------------------------------------------------------------------------------------------
	/// \func get_player
	/// \brief same as above, but using a 'player_battle_id'
	/// \details this gets set by the server after we get a 'battle_initialized' or a 'battle_reconnect'
	/// \param player_battle_id player battle id
	/// \return battle player
	public BattlePlayer get_player(string player_battle_id)
	{
		if (string.IsNullOrEmpty (player_battle_id)) {
			return null;
		}

		BattlePlayer battle_player = null;
		if (m_players.TryGetValue (BattlePlayerType.Local, out battle_player) &&
		    battle_player != null && battle_player.ID == player_battle_id) {
			return battle_player;
		}
		if (m_players.TryGetValue (BattlePlayerType.Enemy, out battle_player) &&
		    battle_player != null && battle_player.ID == player_battle_id) {
			return battle_player;
		}
		return null;
	}

	//------------------------------------------------------------------------------------------------
	/// \func attack_unit
	/// \brief virtual function to send a 'unit_attack' event off to do 
	/// \param attacker the unit attacking
	/// \param target the target unit getting attacked
	/// \param preview for if we want to 'preview' an action. The action manager will not execute the events, which would mean no animations
	/// but will send the action data to us for us to execute but not change the actual data
	/// \return the errors specified in the player action errors (for invalid types)
	public virtual PlayerActionError attack_unit(UnitBase attacker, UnitBase target, bool preview=false)
	{
		// Every new action cancels the outstanding preview first, so at most one preview request
		// is ever tracked in m_preview_event_id.
		cancel_preview ();
		PlayerActionError error = is_valid_attack (attacker, target);
		if (error != PlayerActionError.None) {
			// Preview failures are silent; only a real attempt raises the error event.
			if (!preview && on_battle_unit_attack_error_event != null) {
				on_battle_unit_attack_error_event (attacker, target, error);
			}
			return error;
		}

		var performerData = new Dictionary<string, object> {
			{ KEY_ID, attacker.InstanceID }
		};
		var targetData = new Dictionary<string, object> {
			{ KEY_ID, target.InstanceID }
		};
		var data = new Dictionary<string, object> {
			{ KEY_PERFORMER, performerData },
			{ KEY_POSITION, attacker.BoardPosition.Index },
			{ KEY_TARGET, targetData },
			{ KEY_TARGET_POSITION, target.BoardPosition.Index },
		};
		// A preview leaves the state untouched. A real attack sets TurnBusy, which blocks further
		// actions until the complete or error callback sets TurnIdle again.
		if (preview) {
			data [KEY_PREVIEW] = true;
		} else {
			BattleState = BattleState.TurnBusy;
		}

		string event_id = SocketAdapter.emit (EVENT_CLIENT_UNIT_ATTACK, data);
		if (preview) {
			// The event id is kept so that only the response to this exact preview is shown.
			// Replies to older previews no longer match and are ignored.
			m_preview_event_id = event_id;
		}

		return PlayerActionError.None;
	}

	//------------------------------------------------------------------------------------------------
	/// \func move_unit
	/// \brief virtual function to move a unit to a new position
	/// \param unit unit the player wants to move
	/// \param board_position the tile to move to
	/// \param preview for if we want to 'preview' an action. The action manager will not execute the events, which would mean no animations
	/// but will send the action data to us for us to execute but not change the actual data
	/// \return the errors specified in the player action errors (for invalid types)
	public virtual PlayerActionError move_unit(UnitBase unit, IntVector2 board_position, bool preview=false)
	{
		cancel_preview ();
		PlayerActionError error = is_valid_move (unit, board_position);
		if (error != PlayerActionError.None) {
			if (!preview && on_battle_unit_move_error_event != null) {
				on_battle_unit_move_error_event (unit, board_position, error);
			}
			return error;
		}

		var data = new Dictionary<string, object> {
			{ KEY_UNIT_ID, unit.InstanceID },
			{ KEY_POSITION, unit.BoardPosition.Index },
			{ KEY_TARGET_POSITION, board_position.Index },
		};
		if (preview) {
			data [KEY_PREVIEW] = true;
		} else {
			BattleState = BattleState.TurnBusy;
		}

		string event_id = SocketAdapter.emit (EVENT_CLIENT_UNIT_MOVE, data);
		if (preview) {
			m_preview_event_id = event_id;
		}
		return PlayerActionError.None;
	}

	//------------------------------------------------------------------------------------------------
	/// \func play_card
	/// \brief virtual function to play a card on the board
	/// \param cards card to play
	/// \param board_position the tile to play the card on.
	/// \param preview for if we want to 'preview' an action. The action manager will not execute the events, which would mean no animations
	/// but will send the action data to us for us to execute but not change the actual data
	/// \param debug_force (only used when testing in unity editor)
	/// \return the errors specified in the player action errors (for invalid types)
	public virtual PlayerActionError play_card(CardReferenceBase card, IntVector2 board_position, bool preview = false, bool debug_force=false)
	{
		cancel_preview ();
		PlayerActionError error = is_valid_play (card, board_position, debug_force);
		if (error != PlayerActionError.None) {
			if (!preview && on_battle_card_play_error_event != null) {
				on_battle_card_play_error_event (card, board_position, error);
			}
			return error;
		}

		var data = new Dictionary<string, object> {
			{ KEY_BASE_ID, card.BaseID },
			{ KEY_CARD_LEVEL, card.Level },
			{ KEY_POSITIONS, new int[] { board_position.Index } },
		};
		if (debug_force) {
			data [KEY_DEBUG] = true;
		}
		if (preview) {
			data [KEY_PREVIEW] = true;
		} else {
			BattleState = BattleState.TurnBusy;
		}

		string event_id = SocketAdapter.emit (EVENT_CLIENT_CARD_PLAY, data);
		if (preview) {
			m_preview_event_id = event_id;
		}

		return PlayerActionError.None;
	}

	//------------------------------------------------------------------------------------------------
	/// \func send_emote
	/// \brief virtual function to send an emote to the battle
	/// \param emote emote to send
	/// \param local_only only show on client. do not send to other players
	/// \return the errors specified in the player action errors (for invalid types)
	public virtual PlayerActionError send_emote(EmoteBase emote, bool local_only=false)
	{
		if (emote == null) {
			return PlayerActionError.Invalid;
		}
				
		// Each emote counts against the limit, local-only ones included, so at most MAX_EMOTES
		// (30) are shown per battle.
		if (NumEmotesSent >= MAX_EMOTES) {
			return PlayerActionError.EmoteLimitReached;
		}

		NumEmotesSent++;
		// A local-only emote is shown on this client and never sent to the server.
		if (!local_only) {
			var data = new Dictionary<string, object> {
				{ KEY_EMOTE, emote.ID }
			};
			SocketAdapter.emit (EVENT_CLIENT_PLAYER_EMOTE, data);
		}

		// The local emote is shown right away; the server echo of it is filtered out in
		// on_player_emote_complete.
		if (on_battle_emote_event != null) {
			on_battle_emote_event (get_player(BattlePlayerType.Local), emote.ID);
		}
		return PlayerActionError.None;
	}

	//------------------------------------------------------------------------------------------------
	/// \func use_mana_coin
	/// \brief gets rid of a player mana coin
	/// \details battle players get 1 mana coin per battle. This can be used to add more mana than normal ( 0+coin)
	/// extra mana is not added to the player, but temporarily added to their turn. At the end of the turn, the extra mana
	/// resets. This can be called multiple times per turn.
	public virtual PlayerActionError use_mana_coin()
	{
		// The mana coin can only be used on the local player's turn, while idle, and only while
		// the player still holds one.
		if (PlayerActive == null || PlayerActive.BattlePlayerType != BattlePlayerType.Local) {
			return PlayerActionError.Invalid;
		}
		if (BattleState != BattleState.TurnIdle) {
			return PlayerActionError.Invalid;
		}
		if (!PlayerActive.HasManaCoin) {
			return PlayerActionError.Invalid;
		}

		SocketAdapter.emit (EVENT_CLIENT_USE_MANA_COIN);
		return PlayerActionError.None;
	}

	//------------------------------------------------------------------------------------------------
	/// \func player_ready
	/// \brief sends a player ready event to the server
	/// \details currently unused, allows the battle to start once the server is ready and a battle initialized event is sent
	/// to us
	public void player_ready()
	{
		SocketAdapter.emit (EVENT_CLIENT_PLAYER_READY);
	}

	//------------------------------------------------------------------------------------------------
	/// \func resign
	/// \brief sends a player resign to the server
	public void resign()
	{
		SocketAdapter.emit (EVENT_CLIENT_RESIGN);
	}

	//------------------------------------------------------------------------------------------------
	/// \func quit_battle
	/// \brief quits the battle, includes shutdowns of main components
	/// \param source the source of the quit event
	public void quit_battle(BattleQuitSource source)
	{
		if (BattleState == BattleState.Quitting) {
			return;
		}

		// The state is set to Quitting first. This makes repeat calls return early and stops the
		// socket disconnect listener from quitting again during the shutdown below.
		BattleState = BattleState.Quitting;
		// Listeners are removed before the managers are shut down and nulled, so no server
		// callback reaches a null ActionManager or UnitManager.
		remove_listeners ();
		if (ActionManager != null) {
			ActionManager.shutdown ();
			ActionManager = null;
		}
		if (UnitManager != null) {
			UnitManager.shutdown ();
			UnitManager = null;
		}
		// The socket adapter itself is kept; only its connection is closed.
		SocketAdapter.disconnect ();

		foreach (var kv in m_players) {
			kv.Value.shutdown ();
		}
		// After this, get_player returns null for both player types.
		m_players.Clear ();

		// Raised last, after every component has been torn down.
		if (on_battle_quit_event != null) {
			on_battle_quit_event (this, source);
		}
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func debug_force_new_server
	/// \brief usually you will have to wait forever for the client to figure out that a port/host is no longer active.
	/// This allows us to force the state into 'connecting' in order to retry all servers for a new server.
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public void debug_force_new_server()
	{
		SocketAdapter.disconnect ();
		if (on_battle_server_unavailable_event != null) {
			on_battle_server_unavailable_event (this);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_force_loot_drop
	/// \brief force the server give us a drop item of our selection.
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_force_loot_drop()
	{
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_FORCE_LOOT_DROP);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_set_deck
	/// \brief hard sets our deck for debug purpose. Will readjust energy value to normal
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_set_deck(CardReferenceBase[] cards)
	{
		var cardData = new string[cards.Length];
		for (int i = 0; i < cards.Length; i++) {
			// Each card is sent as its base id, then "_L", then its level. A base id X at level 2
			// is sent as X_L2.
			cardData [i] = string.Format ("{0}_L{1}", cards [i].BaseID, cards [i].Level);
		}
		var data = new Dictionary<string, object> {
			{ KEY_CARDS, cardData }
		};
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_OVERRIDE_SET_DECK, data);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_set_max_rounds
	/// \brief sets max rounds for debug purpose
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_set_max_rounds(int max_rounds)
	{
		var data = new Dictionary<string, object> {
			{ "max_rounds", max_rounds }
		};
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_OVERRIDE_SET_MAX_ROUNDS, data);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_set_round
	/// \brief set round for debug purpose
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_set_round(int round)
	{
		var data = new Dictionary<string, object> {
			{ KEY_ROUND, round }
		};
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_OVERRIDE_SET_ROUND, data);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_set_timer
	/// \brief set turn timer for debug purpose. input should be in seconds
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_set_timer(float seconds)
	{
		var data = new Dictionary<string, object> {
			{ KEY_TIMER, seconds * 1000f }
		};
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_OVERRIDE_SET_TIMER, data);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_set_unit_health_full
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public void debug_set_unit_health_full(UnitBase unit)
	{
		var data = new Dictionary<string, object> {
			{ KEY_UNIT_ID, unit.InstanceID }
		};
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_UNIT_HEALTH_FULL, data);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_set_unit_health_one
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public void debug_set_unit_health_one(UnitBase unit)
	{
		var data = new Dictionary<string, object> {
			{ KEY_UNIT_ID, unit.InstanceID }
		};
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_UNIT_HEALTH_ONE, data);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_set_unit_health_uber
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_set_unit_health_uber(UnitBase unit)
	{
		var data = new Dictionary<string, object> {
			{ KEY_UNIT_ID, unit.InstanceID }
		};
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_UNIT_HEALTH_UBER, data);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_unit_toggle_owner
	/// \brief toggles the owner of the unit 
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public void debug_unit_toggle_owner(UnitBase unit)
	{
		var data = new Dictionary<string, object> {
			{ KEY_UNIT_ID, unit.InstanceID }
		};
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_UNIT_OWNER_TOGGLE, data);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_toggle_turn
	/// \brief toggles the player turn to 'end' your turn without 'ending' your turn
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_toggle_turn()
	{
		// Sends 1 while it is the local player's turn and 0 otherwise.
		int turn = IsLocalPlayerTurn ? 1 : 0;
		var data = new Dictionary<string, object> {
			{ "turn", turn }
		};
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_OVERRIDE_SET_TURN, data);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_set_player_mana
	/// \brief sets current player mana for debugging
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_set_player_mana(int mana)
	{
		var data = new Dictionary<string, object> {
			{ KEY_MANA, mana }
		};
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_OVERRIDE_SET_PLAYER_MANA, data);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_clear_all_units
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_clear_all_units()
	{
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_CLEAR_ALL_UNITS);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_shuffle_cards
	/// \brief shuffles our cards for debugging
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_shuffle_cards()
	{
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_PLAYER_SHUFFLE_CARDS);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_toggle_mana
	/// \brief toggles the player mana for debugging. Will set the current player's mana to max
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_toggle_mana()
	{
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_MANA_TOGGLE);
	}

	//------------------------------------------------------------------------------------------------
	/// \func debug_toggle_turn_timer
	/// \brief toggles the turn timer for debugging
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public void debug_toggle_turn_timer()
	{
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_TURN_TIMER_TOGGLE);
	}

	//------------------------------------------------------------------------------------------------
	// PRIVATE METHODS
	//------------------------------------------------------------------------------------------------

	/// \func add_listers
	/// \brief adds all listners
	protected virtual void add_listeners()
	{
		BattleActionManager.on_battle_action_manager_queue_empty_event += on_battle_action_manager_queue_empty_listener;
		SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
		SocketIOAdapterBase.on_socket_connect_event += on_socket_connect_listener;
		SocketIOAdapterBase.on_socket_disconnect_event += on_socket_disconnect_listener;
		SocketIOAdapterBase.on_socket_error_event += on_socket_error_listener;
		UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;

		SocketAdapter.register_callback (EVENT_SERVER_BATTLE_INITIALIZED, on_battle_initialized);
		SocketAdapter.register_callback (EVENT_SERVER_BATTLE_RESIGN_COMPLETE, on_battle_resign_complete);
		SocketAdapter.register_callback (EVENT_SERVER_BATTLE_OVER, on_battle_over);
		SocketAdapter.register_callback (EVENT_SERVER_BATTLE_RECONNECT, on_battle_reconnect);
		SocketAdapter.register_callback (EVENT_SERVER_CANCEL_MATCH, on_cancel_match);
		SocketAdapter.register_callback (EVENT_SERVER_CARD_PLAY_COMPLETE, on_card_play_complete, on_card_play_error);
		SocketAdapter.register_callback (EVENT_SERVER_CONNECTION_EVENT, null, on_connection_error);
		SocketAdapter.register_callback (EVENT_SERVER_GAME_STATE, on_game_state);
		SocketAdapter.register_callback (EVENT_SERVER_GAME_STATE_VERSION_GET_COMPLETE, on_game_state_version_get_complete);
		SocketAdapter.register_callback (EVENT_SERVER_MULLIGAN_BEGIN, on_mulligan_begin);
		// The second callback handles the server's error reply for the same event.
		SocketAdapter.register_callback (EVENT_SERVER_MULLIGAN_COMPLETE, on_mulligan_complete, on_mulligan_error);
		SocketAdapter.register_callback (EVENT_SERVER_MULLIGAN_TIMEOUT, on_mulligan_timeout);
		SocketAdapter.register_callback (EVENT_SERVER_OPPONENT_DISCONNECT, on_opponent_disconnect);
		SocketAdapter.register_callback (EVENT_SERVER_OPPONENT_RECONNECT, on_opponent_reconnect);
		SocketAdapter.register_callback (EVENT_SERVER_PLAYER_EMOTE, on_player_emote_complete);
		SocketAdapter.register_callback (EVENT_SERVER_PLAYER_READY, on_player_ready_complete, on_player_ready_error);
		SocketAdapter.register_callback (EVENT_SERVER_ROUND_BEGIN, on_round_begin);
		SocketAdapter.register_callback (EVENT_SERVER_ROUND_END, on_round_end);
		SocketAdapter.register_callback (EVENT_SERVER_TURN_BEGIN, on_turn_begin);
		SocketAdapter.register_callback (EVENT_SERVER_TURN_END_COMPLETE, on_turn_end_complete, on_turn_end_error);
		SocketAdapter.register_callback (EVENT_SERVER_TURN_END_PAUSED, on_turn_end_paused);
		SocketAdapter.register_callback (EVENT_SERVER_TURN_TIMEOUT, on_turn_timeout);
		SocketAdapter.register_callback (EVENT_SERVER_UNIT_MOVE_COMPLETE, on_unit_move_complete, on_unit_move_error);
		SocketAdapter.register_callback (EVENT_SERVER_UNIT_ATTACK_COMPLETE, on_unit_attack_complete, on_unit_attack_error);
		SocketAdapter.register_callback (EVENT_SERVER_USE_MANA_COIN_COMPLETE, on_mana_coin_use_complete, on_mana_coin_use_error);

		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_MANA_TOGGLE, on_debug_mana_toggle);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_OVERRIDE_SET_DECK, on_debug_set_deck);
		SocketAdapter.register_callback(EVENT_SERVER_DEBUG_OVERRIDE_SET_MAX_ROUNDS, on_debug_set_max_rounds);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_OVERRIDE_SET_ROUND, on_debug_set_round);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_OVERRIDE_SET_TIMER, on_debug_set_timer);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_PLAYER_SHUFFLE_CARDS, on_debug_shuffle_cards);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_TURN_TIMER_TOGGLE_COMPLETE, on_debug_turn_timer_toggle);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_TIMEOUT_RESUME_COMPLETE, on_timeout_resume_complete);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_UNIT_HEALTH_FULL, on_debug_unit_health_full);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_UNIT_HEALTH_ONE, on_debug_unit_health_one);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_UNIT_HEALTH_UBER, on_debug_unit_health_uber);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_UNIT_OWNER_TOGGLE, on_debug_unit_toggle_owner);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_OVERRIDE_SET_TURN, on_debug_set_turn);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_OVERRIDE_SET_PLAYER_MANA, on_debug_set_player_mana);
		SocketAdapter.register_callback (EVENT_SERVER_DEBUG_CLEAR_ALL_UNITS, on_debug_clear_all_units);
	}

	/// \func remove_listers
	/// \brief removes all listners
	protected virtual void remove_listeners ()
	{
		BattleActionManager.on_battle_action_manager_queue_empty_event -= on_battle_action_manager_queue_empty_listener;
		SessionManager.OnApplicationResumeEvent -= on_application_resume_listener;
		SocketIOAdapterBase.on_socket_connect_event -= on_socket_connect_listener;
		SocketIOAdapterBase.on_socket_disconnect_event -= on_socket_disconnect_listener;
		SocketIOAdapterBase.on_socket_error_event -= on_socket_error_listener;
		UnitActionBase.on_unit_action_begin_event -= on_unit_action_begin_listener;
		// This drops every server callback registered in add_listeners, including those added by
		// overrides.
		SocketAdapter.unregister_all_callbacks ();
	}

	//------------------------------------------------------------------------------------------------
	/// \virtual on_init
	/// \brief virtual function called on battle on init
	protected virtual void on_init()
	{
	}

	/// \virtual is_valid_attack
	/// \brief virtual function to check if a battle is valid
	protected virtual PlayerActionError is_valid_attack(UnitBase attacker, UnitBase target)
	{
		if (BattleState != BattleState.TurnIdle) {
			return PlayerActionError.Invalid;
		}
		if (PlayerActive == null || PlayerActive.BattlePlayerType != BattlePlayerType.Local) {
			return PlayerActionError.Invalid;
		}
		PlayerActionError attackError = UnitManager.check_attack (attacker, target);
		// A taunt foiling the attack does not block the request. The attack is still sent, and the
		// server's result decides what happens.
		if (attackError != PlayerActionError.None && attackError != PlayerActionError.AttackFoiledByTaunt) {
			return attackError;
		}
		
		return PlayerActionError.None;
	}

	/// \virtual is_valid_move
	/// \brief virtual function to check if a battle is valid
	protected virtual PlayerActionError is_valid_move(UnitBase unit, IntVector2 board_position)
	{
		if (BattleState != BattleState.TurnIdle) {
			return PlayerActionError.Invalid;
		}
		if (PlayerActive == null || PlayerActive.BattlePlayerType != BattlePlayerType.Local) {
			return PlayerActionError.Invalid;
		}
		// A null unit is reported as an invalid tile, not as an invalid action.
		if (unit == null || !unit.is_valid_move(board_position)) {
			return PlayerActionError.InvalidTile;
		}

		return PlayerActionError.None;
	}

	/// \virtual is_valid_play
	/// \brief virtual function to check if the player can play a card
	protected virtual PlayerActionError is_valid_play(CardReferenceBase card, IntVector2 board_position, bool debug_force=false)
	{
		// Unlike the attack and move checks, the null inputs are checked here before the state.
		// The not-your-turn case also gets its own error code.
		if (card == null || board_position == null) {
			return PlayerActionError.Invalid;
		}
		if (BattleState != BattleState.TurnIdle) {
			return PlayerActionError.Invalid;
		}
		if (PlayerActive == null || PlayerActive.BattlePlayerType != BattlePlayerType.Local) {
			return PlayerActionError.NotPlayerTurn;
		}

		// The debug force flag only skips the mana and card checks in debug builds. In other
		// builds the normal can_cast_card check always runs.
		debug_force = debug_force && Debug.isDebugBuild;
		if (!debug_force) {
			PlayerActionError error = PlayerActive.can_cast_card (card);
			if (error != PlayerActionError.None) {
				return error;
			}
		}

		return PlayerActionError.None;
	}
	
	//------------------------------------------------------------------------------------------------
	private bool apply_board_data (System.Collections.IDictionary data, bool force_synchronize)
	{
		System.Collections.IDictionary board_data = null;
		if (!DictHelper.try_get_object<System.Collections.IDictionary> (data, KEY_BOARD, out board_data)) {
			return false;
		}
		System.Collections.IList tiles = null;
		if (!DictHelper.try_get_object<System.Collections.IList> (board_data, KEY_TILES, out tiles)) {
			return false;
		}
		if (!DictHelper.contains_all_keys (board_data, KEY_ARENA_ID)) {
			return false;
		}

		// The arena id is stored before the tiles are parsed, so it is kept even if a tile is
		// rejected later.
		ArenaID = System.Convert.ToInt32 (board_data [KEY_ARENA_ID]);
		// With a forced sync, the unit manager is prepared before the tile pass and reconciled
		// after it. The two calls must surround the whole loop.
		if (force_synchronize) {
			UnitManager.setup_for_synchronize ();
		}
		for (int i = 0; i < tiles.Count; i++) {
			// A null tile stops the pass, and the remaining tiles are not applied. The closing
			// handle_unsynchronized_units call is then skipped too.
			if (!apply_tile_data (tiles [i] as System.Collections.IDictionary, force_synchronize)) {
				return false;
			}
		}
		if (force_synchronize) {
			UnitManager.handle_unsynchronized_units ();
		}

		return true;
	}
	
	//------------------------------------------------------------------------------------------------
	private bool apply_game_data (System.Collections.IDictionary data, bool force_synchronize=false)
	{
		System.Collections.IDictionary game_data = null;
		if (!DictHelper.try_get_object<System.Collections.IDictionary> (data, KEY_GAME, out game_data)) {
			return false;
		}

		int game_state_version = 0;
		if (!DictHelper.try_get_int (game_data, KEY_VERSION, out game_state_version)) {
			return false;
		}

		GameStateVersion = game_state_version;

		// The first player is resolved only once, and later updates never change it.
		if (PlayerFirst == null && game_data.Contains (KEY_PLAYER_FIRST_ID)) {
			string playerFirstId = game_data [KEY_PLAYER_FIRST_ID] as string;
			BattlePlayer playerFirst = get_player (playerFirstId);
			if (playerFirst == null) {
				return false;
			}
			PlayerFirst = playerFirst;
		}
		// The active player is replaced on every update that carries an active player id. An id
		// that can't be resolved fails the whole apply, and the board and timer below are left
		// unchanged.
		if (game_data.Contains (KEY_PLAYER_ACTIVE_ID)) {
			string playerActiveId = game_data [KEY_PLAYER_ACTIVE_ID] as string;
			BattlePlayer playerActive = get_player (playerActiveId);
			if (playerActive == null) {
				return false;
			}
			PlayerActive = playerActive;
		}
		if (game_data.Contains (KEY_BOARD)) {
			if (!apply_board_data (game_data, force_synchronize)) {
				return false;
			}
		}
		if (game_data.Contains (KEY_TURN_TIMER_LEFT)) {
			double turnTimeLeftMs = System.Convert.ToDouble (game_data [KEY_TURN_TIMER_LEFT]);
			// The server sends the milliseconds left. This is converted to an absolute end time in
			// seconds on the Main.CurrentTime clock, so the countdown doesn't need further server
			// updates. For example, 30000 ms at a current time of 100 gives 130. A negative value
			// keeps -1, meaning no timer.
			TurnEndTime = turnTimeLeftMs < 0 ? -1d : Main.CurrentTime + turnTimeLeftMs / 1000d;
		}
		if (game_data.Contains (KEY_SHOW_MULLIGAN)) {
			// Both mulligan keys must be present; with only one of them, neither value changes.
			if (game_data.Contains (KEY_MULLIGAN_NUMBER_OF_CARDS)) {
				ShouldShowMulligan = System.Convert.ToBoolean (game_data [KEY_SHOW_MULLIGAN]);
				NumMulliganCards = System.Convert.ToInt32 (game_data [KEY_MULLIGAN_NUMBER_OF_CARDS]);
			}
		}
		if (game_data.Contains (KEY_IS_TRAINING)) {
			IsTraining = System.Convert.ToBoolean (game_data[KEY_IS_TRAINING]);
		}

		//round data is generally in all calls (requests + callbacks)
		apply_round_data (game_data);

		return true;
	}
	
	//------------------------------------------------------------------------------------------------
	private bool apply_player_data (System.Collections.IDictionary data)
	{
		if (!data.Contains (KEY_PLAYERS) || data [KEY_PLAYERS] == null) {
			return false;
		}

		System.Collections.IDictionary players = data [KEY_PLAYERS] as System.Collections.IDictionary;
		if (players == null) {
			return false;
		}

		foreach (System.Collections.DictionaryEntry kv in players) {
			// The key that matches the local battle id becomes Local; every other key goes into
			// the single Enemy slot.
			BattlePlayerType battle_player_type = (kv.Key as string) == m_player_battle_id ? BattlePlayerType.Local : BattlePlayerType.Enemy;
			BattlePlayer battle_player = null;
			// Player objects are created once per type and then updated in place, so references
			// held elsewhere stay valid.
			if (!m_players.TryGetValue (battle_player_type, out battle_player)) {
				battle_player = new BattlePlayer (battle_player_type);
				m_players [battle_player_type] = battle_player;
			}

			// Stops at the first player that fails to apply, so a player later in the data is not
			// updated.
			if (!battle_player.apply_data (kv.Value as System.Collections.IDictionary, CardManager)) {
				return false;
			}
		}

		return true;
	}
	
	//------------------------------------------------------------------------------------------------
	private bool apply_round_data(System.Collections.IDictionary data)
	{
		if (!data.Contains (KEY_ROUND)) {
			return false;
		}

		// A round that can't be converted to an int leaves Round unchanged instead of throwing.
		try {
			Round = System.Convert.ToInt32 (data [KEY_ROUND]);
		} catch (Exception) {
			return false;
		}

		return true;
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func apply_tile_data
	/// \brief applies board tile data (parses any unit on board if needed)
	/// \param tie_data dictionary of board tile data
	private bool apply_tile_data (System.Collections.IDictionary tile_data, bool force_synchronize)
	{
		if (tile_data == null) {
			return false;
		}

		if (tile_data.Contains(KEY_UNIT)) {
			UnitManager.apply_unit_data (tile_data [KEY_UNIT] as System.Collections.IDictionary, this, force_synchronize);
		}

		return true;
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func debug_turn_timeout_resume

	private void debug_turn_timout_resume()
	{
		SocketAdapter.emit (EVENT_CLIENT_DEBUG_TIMEOUT_RESUME);
	}
	
	//------------------------------------------------------------------------------------------------
	private void end_battle (bool is_exiting)
	{
		// This can be reached from the action queue emptying, from a tower dying and from a
		// resign. The guard makes sure the disconnect emit and the battle over event happen only
		// once.
		if (BattleState == BattleState.BattleOver) {
			return;
		}

		BattleState = BattleState.BattleOver;
		// The disconnect is emitted before quit_battle, because quitting disconnects the socket
		// and a later emit would have no connection.
		SocketAdapter.emit (EVENT_CLIENT_DISCONNECT_BATTLE, null);

		if (is_exiting) {
			quit_battle (BattleQuitSource.BattleEnded);
		}

		// When is_exiting is true, this is raised after quit_battle, so listeners see the managers
		// already nulled and the players cleared.
		if (on_battle_over_event != null) {
			on_battle_over_event (this, m_winner, is_exiting);
		}
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func get_card_action_play
	/// \brief gets the card play data from the rquest
	private CardActionPlay get_card_action_play (System.Collections.IDictionary request)
	{
		if (request == null || !DictHelper.contains_all_keys (request, KEY_POSITIONS, KEY_BASE_ID, KEY_CARD_LEVEL)) {
			return null;
		}
		string base_id = request [KEY_BASE_ID] as string;
		if (string.IsNullOrEmpty (base_id)) {
			return null;
		}
		int level = System.Convert.ToInt32 (request [KEY_CARD_LEVEL]);
		CardReferenceBase card_reference = CardManager.get_card_reference (base_id, level);
		if (card_reference == null) {
			return null;
		}
		System.Collections.IList positions = request [KEY_POSITIONS] as System.Collections.IList;
		if (positions == null || positions.Count == 0) {
			return null;
		}
		// Only the first position is used to rebuild the play.
		IntVector2 board_position = IntVector2.create (positions [0]);
		if (board_position == null) {
			return null;
		}

		// The play is attributed to whoever is active when the reply is parsed.
		return new CardActionPlay (this, card_reference, board_position, PlayerActive.BattlePlayerType);
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func get_request_data
	/// \brief helper function to get a request based on the name of the property in the tree
	/// \param data request tree to browse
	/// \param request_name name of the property to search and look for
	/// \return request tree
	private System.Collections.IDictionary get_request_data (string request_name, System.Collections.IDictionary request)
	{
		if (string.IsNullOrEmpty (request_name) || request == null || !request.Contains (request_name)) {
			return null;
		}

		return request [request_name] as System.Collections.IDictionary;
	}

	//------------------------------------------------------------------------------------------------
	/// \func get_events (event data tree)
	/// \brief creates event(s) from the recieved event tree
	/// \details Most calls to the server return a set of events that let us know to do. There are multiple types of events,
	/// but typically involve calling an action on another unit, or an EOT/etc. This translates the recieved event into
	/// an event that makes sense to the client.
	/// \param data event tree
	/// \return events that correspond with the event tree (can be one or multiple)
	private List<BattleEventBase> get_events(System.Collections.IDictionary data, IDictionary<int, UnitBase> units)
	{
		System.Collections.IList events_temp = null;
		if (!DictHelper.try_get_object<System.Collections.IList> (data, KEY_EVENTS, out events_temp)) {
			return null;
		}
		// An empty event list gives null, the same as a missing list, and not an empty list.
		if (events_temp.Count == 0) {
			return null;
		}

		var events = new List<BattleEventBase>(events_temp.Count);
		for (int i = 0; i < events_temp.Count; i++) {
			System.Collections.IDictionary event_data = events_temp [i] as System.Collections.IDictionary;
			// One malformed entry discards the whole list.
			if (event_data == null) {
				return null;
			}

			BattleEventBase event_base = BattleEventFactory.create (this, units, event_data);
			if (event_base == null) {
				// Events that the factory does not build are skipped. An event that is built but
				// invalid rejects every event in the reply.
				continue;
			}
			if (event_base.IsValid) {
				events.Add (event_base);
			} else {
				return null;
			}
		}

		//#CARD_PLAY_IS_THE_ONLY_EVENT
		int numCardPlayEvents = events.Count (x => x is CardActionPlay);
		// When the server reports several card plays for one request, all but one are dropped, so
		// one card play reaches the action manager. Each pass removes the first card play that has
		// no pending sub events. For example, three card plays give two passes (i = 3, then i = 2)
		// and leave one. The loop also stops early if every remaining card play carries pending
		// events.
		for (int i = numCardPlayEvents; i > 1; i--) {
			BattleEventBase cardPlayEvent = events.Find (x => x is CardActionPlay && x.PendingEvents.Count == 0);
			if (cardPlayEvent == null) {
				break;
			}
			events.Remove (cardPlayEvent);
		}

		return events;
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func handle_preview_error 
	/// \brief handles a preview error (no feedback to client, send back false to bubble up)
	private void handle_preview_error(string event_id)
	{
		// Errors for anything other than the current preview are ignored, so a late failure can't
		// clear a newer preview.
		if (event_id != m_preview_event_id) {
			return;
		}

		// The preview event is raised on failure too, so listeners can drop whatever preview they
		// showed.
		if (on_battle_preview_event != null) {
			on_battle_preview_event (m_preview_event_id);
		}
		m_preview_event_id = null;
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func init
	/// \brief initializes the battle data
	/// \details Event triggered from the server each time the battle starts (first time or a reconnect)
	/// Tells us information about the opponent and the battle data so we can determine if its a new battle or an old one
	/// \param data data of the battle
	/// \param is_reconnecting reconnecting battle or a new one
	private void init (System.Collections.IDictionary data, bool is_reconnecting)
	{
		IsReconnectedBattle = is_reconnecting;
		if (on_battle_init_start_event != null) {
			on_battle_init_start_event (this, IsReconnectedBattle);
		}

		if (data == null) {
			quit_battle (BattleQuitSource.BattleError);
			return;
		}
		// Players must exist before apply_game_data runs, because it resolves the first and active
		// player ids through get_player. An unknown id there makes init fail.
		if (!apply_player_data (data)) {
			quit_battle (BattleQuitSource.BattleError);
			return;
		}
		BattlePlayer local_player = get_player (BattlePlayerType.Local);
		if (local_player == null) {
			quit_battle (BattleQuitSource.BattleError);
			return;
		}
		// The local player on the right board side sees the board flipped, so both players view it
		// from their own side.
		IsBoardInverted = local_player.BoardSide == BoardSide.Right;
		if (!apply_game_data (data)) {
			quit_battle (BattleQuitSource.BattleError);
			return;
		}

		// Set only after players and game data have both been applied without error. Every failure
		// before this point quits with BattleError instead.
		BattleState = BattleState.Initialized;
		// The opponent is assumed connected on every init, reconnects included. The opponent
		// disconnect and reconnect events update this afterwards.
		IsOpponentConnected = true;

		on_init ();
		if (on_battle_init_complete_event != null) {
			on_battle_init_complete_event (this, IsReconnectedBattle);
		}
	}
	
	//------------------------------------------------------------------------------------------------
	private bool is_preview (System.Collections.IDictionary request)
	{
		// A missing or unreadable preview flag counts as a real action.
		bool preview = false;
		if (DictHelper.try_get_bool (request, KEY_PREVIEW, out preview)) {
			return preview;
		}
		return false;
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func preview_events
	/// \brief previews events that are sent from the server
	/// \param data event tree
	/// \param event_id event id corresponding with the event
	private void preview_events (System.Collections.IDictionary data, string event_id)
	{
		// Only the reply to the preview still being tracked is shown. Older replies are dropped
		// without touching the board.
		if (event_id != m_preview_event_id) {
			return;
		}

		if (on_battle_preview_event != null) {
			on_battle_preview_event (m_preview_event_id);
		}
		// Preview units must be built from the board data before the events are parsed, because
		// get_events looks units up in PreviewUnits.
		preview_game_data (data);

		List<BattleEventBase> events = get_events (data, UnitManager.PreviewUnits);
		if (events == null) {
			return;
		}

		List<BattleEventBase> allowed_events = new List<BattleEventBase> ();
		for (int i = 0; i < events.Count; i++) {
			BattleEventBase event_base = events [i];

			bool is_sub_event = false;
			for (int j = 0; j < allowed_events.Count; j++) {
				if (events [j].apply_sub_event (event_base)) {
					is_sub_event = true;
					break;
				}
			}

			if (!is_sub_event) {
				allowed_events.Add (event_base);
			}
		}

		for (int i = 0; i < allowed_events.Count; i++) {
			allowed_events [i].preview ();
		}
		// Preview units are cleared after every preview has run, so the next preview or a real
		// update starts from the live units.
		UnitManager.clear_preview ();

		// The preview is finished, so a later error with the same id is ignored.
		m_preview_event_id = null;
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func preview_game_data
	/// \brief special preview function to handle the board data of a card. Edge case scenario because sub events are not
	/// counted for board data. If the data did change in the data tree, the client shows ahead of the server state
	/// in case a player would select another action (without reprieving the screen)
	/// ie. - skeleton warlock casts explode. Only explodes the skeleton warlock, and when you click off the card the skeleton warlock
	/// shows back up.
	/// \param data event tree
	private void preview_game_data(System.Collections.IDictionary data)
	{
		System.Collections.IDictionary game_data = null;
		if (!DictHelper.try_get_object<System.Collections.IDictionary> (data, KEY_GAME, out game_data)) {
			return;
		}
		System.Collections.IDictionary board_data = null;
		if (!DictHelper.try_get_object<System.Collections.IDictionary> (game_data, KEY_BOARD, out board_data)) {
			return;
		}
		System.Collections.IList tiles = null;
		if (!DictHelper.try_get_object<System.Collections.IList> (board_data, KEY_TILES, out tiles)) {
			return;
		}

		//add the preview units to the list of units to use for the event factory
		for (int i = 0; i < tiles.Count; i++) {
			System.Collections.IDictionary tile_data = tiles[i] as System.Collections.IDictionary;
			if (tile_data == null) {
				// The first tile that isn't a dictionary ends the preview board pass.
				return;
			}
			if (tile_data.Contains(KEY_UNIT)) {
				UnitManager.apply_preview_unit_data(tile_data[KEY_UNIT] as System.Collections.IDictionary, this);
			}
		}
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func process_events
	/// \brief process the recieved events
	/// \details parses the events and takes care of the action manager queueing actions
	/// \param data event tree
	/// \return events created from the event tree
	private List<BattleEventBase> process_events(System.Collections.IDictionary data)
	{
		// Game data is applied before the events are parsed, so the version, active player, board
		// and round are already current when the event factory reads them. The result of
		// apply_game_data is not checked here.
		apply_game_data (data);
		// Events are built against the live spawned units; previews use PreviewUnits instead.
		List<BattleEventBase> events = get_events (data, UnitManager.SpawnedUnits);
		// A null or empty result becomes an empty list, so callers can always call Find on the
		// return value.
		if (events == null || events.Count == 0) {
			return new List<BattleEventBase> ();
		}

		List<BattleEventBase> allowed_events = new List<BattleEventBase> (events.Count);
		for (int i = 0; i < events.Count; i++) {
			BattleEventBase event_base = events [i];

			//huge edge case scenario, theres a bug in deatheyes in which its attack event is not removed after it
			//performs its attack event. As a result, the taunt event was getting removed instead causing a client side
			//sync issue. Skip the taunt event if the attack event is still in its queue
			if (event_base is UnitActionTaunt) {
				var tauntEvent = event_base as UnitActionTaunt;
				if (tauntEvent.Unit.ActionQueue.Count != 0) {
					continue;
				}
			}

			allowed_events.Add (event_base);

			// The new event is already in allowed_events, so it is skipped when compared with
			// itself. The earlier events are then offered it as a sub event, and the first one
			// that accepts it ends the search. The event stays in allowed_events either way.
			for (int j = 0; j < allowed_events.Count; j++) {
				if (allowed_events [j] == event_base) {
					continue;
				}
				if (allowed_events [j].apply_sub_event (event_base)) {
					break;
				}
			}

			// For every move, a taunt action is queued right after it for each taunter next to the
			// moved unit. The taunts therefore run after the move they react to.
			if (event_base is UnitActionMove) {
				var moveAction = event_base as UnitActionMove;
				var unit = moveAction.Unit;
				List<IntVector2> tauntUnitPos = unit.NearbyTaunterPositions;
				for (int j = 0; j < tauntUnitPos.Count(); j++) {
					UnitBase tauntingUnit = UnitManager.get_unit (tauntUnitPos [j]);
					// The taunt holds the move action itself and its target position, so it can
					// tie itself to that particular move.
					var tauntEvent = new UnitActionTaunt (tauntingUnit, unit, moveAction.TargetPosition, moveAction);
					allowed_events.Add (tauntEvent);
				}
			}
		}
		// Events are queued in the order built above, and begin_events is called only after all of
		// them are enqueued.
		for (int i = 0; i < allowed_events.Count; i++) {
			ActionManager.enqueue_event (allowed_events [i]);
		}

		ActionManager.begin_events ();
		return allowed_events;
	}

	//------------------------------------------------------------------------------------------------
	// CALLBACKS
	//------------------------------------------------------------------------------------------------

	private void on_application_resume_listener(bool is_new_session_on_return)
	{
		// After a resume, the client asks for the server version because socket events may have
		// been missed while the app was in the background.
		check_game_state_version ();
	}
	
	//------------------------------------------------------------------------------------------------
	private void on_battle_initialized(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		init (data, false);
	}

	//------------------------------------------------------------------------------------------------
	private void on_battle_reconnect(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		init (data, true);
	}

	//------------------------------------------------------------------------------------------------
	private void on_cancel_match(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		quit_battle (BattleQuitSource.ServerCancelled);
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_card_play_complete
	/// \brief callback for a 'card_play_complete' event from the server (called after every on card play action)
	protected virtual void on_card_play_complete(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (data == null) {
			on_card_play_error (ERROR_MISSING_DATA, request, triggered_player_id, event_id);
			return;
		}
		if (is_preview (request)) {
			preview_events (data, event_id);
			return;
		}

		apply_player_data (data);
		List<BattleEventBase> events = process_events (data);

		// A successful card play reply must contain a card play event. If it doesn't, it is
		// handled as a missing data error.
		CardActionPlay card_play = events.Find (x => x is CardActionPlay) as CardActionPlay;
		if (card_play == null) {
			on_card_play_error (ERROR_MISSING_DATA, request, triggered_player_id, event_id);
			return;
		}

		// Only TurnBusy is cleared, so a turn end requested in the meantime (TurnEnding) is not
		// overwritten.
		if (BattleState == BattleState.TurnBusy) {
			BattleState = BattleState.TurnIdle;
		}
		if (on_battle_card_play_event != null) {
			on_battle_card_play_event (this, card_play);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_card_play_error
	/// \brief callback for a 'card_play_error' event from the server (called after every on card play error)
	private void on_card_play_error(string error_name, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (is_preview (request)) {
			handle_preview_error (event_id);
			return;
		}

		CardActionPlay card_play = get_card_action_play (request);
		if (BattleState == BattleState.TurnBusy) {
			BattleState = BattleState.TurnIdle;
		}
		// Unit cards map to the unit placement error; every other card type maps to the tower
		// placement error.
		PlayerActionError error = card_play.CardReference is CardReferenceUnit ? PlayerActionError.InvalidUnitPlayLocation : PlayerActionError.InvalidTowerPlayLocation;
		if (on_battle_card_play_error_event != null) {
			on_battle_card_play_error_event (card_play.CardReference, card_play.Position, error);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_connection_error
	/// \brief callback for a 'connection_event' event from the server (web socket server)
	/// \param error_name error name, requires knowledge of how the web server handles connections
	private void on_connection_error(string error_name, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		quit_battle (BattleQuitSource.BattleError);
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_mana_toggle(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		// Mana toggle replies do nothing without an active player.
		if (PlayerActive == null) {
			return;
		}
		int ownerMana = 0;
		if (!DictHelper.try_get_int(data, KEY_MANA_POOL_NEW, out ownerMana)) {
			return;
		}
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_set_deck(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		// Listeners are told before the deck data is re-applied and again after it.
		if (on_battle_debug_setting_deck_event != null) {
			on_battle_debug_setting_deck_event (this);
		}
		apply_game_data (data, true);
		apply_player_data (data);

		if (on_battle_debug_set_deck_event != null) {
			on_battle_debug_set_deck_event (this);
		}
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_set_max_rounds(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		apply_game_data(data, true);
		apply_player_data (data);
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_set_round (System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		apply_game_data (data, true);
		apply_player_data (data);

		if (on_battle_debug_set_round_event != null) {
			on_battle_debug_set_round_event (this);
		}
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_set_timer(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		apply_game_data (data, true);
		apply_player_data (data);
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_set_turn(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_set_player_mana (System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		apply_game_data (data, true);
		apply_player_data (data);
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_clear_all_units (System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		// Listeners are told before the units are cleared from the synchronized board.
		if(on_battle_debug_clearing_all_units_event != null) {
			on_battle_debug_clearing_all_units_event(this);
		}
		apply_game_data (data, true);
		apply_player_data (data);
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_shuffle_cards (System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		apply_game_data (data, true);
		apply_player_data (data);

		if (on_battle_debug_shuffle_cards_event != null) {
			on_battle_debug_shuffle_cards_event (this);
		}
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_turn_timer_toggle(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		double turnTimerLeft = 0;
		if (!DictHelper.try_get_double (data, KEY_TURN_TIME_MS, out turnTimerLeft)) {
			return;
		}

		// Milliseconds left become an absolute end time, so 20000 ms at a current time of 50 gives
		// 70. The -1 no-timer value is not produced here.
		TurnEndTime = Main.CurrentTime + turnTimerLeft / 1000d;
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_game_state
	/// \brief callback for a 'game_state' event from the server
	private void on_game_state(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		// This relies on the order of the BattleState enum. Every state up to and including
		// Initialized is moved to TurnIdle when the first full game state arrives. Later states
		// keep their value.
		if (BattleState <= BattleState.Initialized) {
			BattleState = BattleState.TurnIdle;
		}
		// Players are applied before the game data, because apply_game_data looks up the first and
		// active players by id in m_players.
		apply_player_data (data);
		apply_game_data (data, true);
	}

	//------------------------------------------------------------------------------------------------
	private void on_game_state_version_get_complete(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (data == null) {
			return;
		}

		int version = 0;
		if (!DictHelper.try_get_int (data, KEY_VERSION, out version)) {
			return;
		}

		if (data.Contains (KEY_TURN_TIMER_LEFT)) {
			double turnTimeLeftMs = System.Convert.ToDouble (data [KEY_TURN_TIMER_LEFT]);
			// Same conversion as in apply_game_data: milliseconds left become an absolute end
			// time, and a negative value becomes -1 for no timer.
			TurnEndTime = turnTimeLeftMs < 0 ? -1d : Main.CurrentTime + turnTimeLeftMs / 1000d;
		}

		// The client asks for the full battle only when the server is ahead. An equal or lower
		// server version does nothing.
		if (version > GameStateVersion) {
			SocketAdapter.emit (EVENT_CLIENT_BATTLE_GET);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_round_begin
	/// \brief callback for a 'round_begin' event from the server
	private void on_round_begin(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (data == null) {
			return;
		}

		apply_round_data (data);
		if (on_battle_round_begin_event != null) {
			on_battle_round_begin_event (this);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_round_end
	/// \brief callback for a 'round_end' event from the server
	private void on_round_end(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (on_battle_round_end_event != null) {
			on_battle_round_end_event (this);
		}
	}

	//------------------------------------------------------------------------------------------------
	private void on_timeout_resume_complete(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		BattleState = BattleState.TurnOver;

		// Mana is read before the player data is re-applied, so the event reports the local
		// player's mana from before this update. It is 0 if there is no local player.
		int mana = 0;
		BattlePlayer local_player = get_player (BattlePlayerType.Local);
		if (local_player != null) {
			mana = local_player.ManaCurrent;
		}

		if (data.Contains (KEY_PLAYERS)) {
			apply_player_data (data);
		}

		if (on_battle_turn_end_event != null) {
			on_battle_turn_end_event (this, m_has_turn_timed_out, mana);
		}
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_unit_health_full(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		apply_game_data (data, true);
		apply_player_data (data);
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_unit_health_one(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		apply_game_data (data, true);
		apply_player_data (data);
	}

	//------------------------------------------------------------------------------------------------
	private void on_debug_unit_health_uber(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		apply_game_data (data, true);
		apply_player_data (data);
	}
	
	//------------------------------------------------------------------------------------------------
	private void on_debug_unit_toggle_owner(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		int unit_id;
		// The unit id comes from the request this client sent, not from the reply. Without it,
		// neither owner toggle event is raised.
		if (!DictHelper.try_get_int (request, KEY_UNIT_ID, out unit_id)) {
			return;
		}

		// The toggling event is raised before the board is re-synchronized and the toggled event
		// after it, so listeners can wrap the change.
		if (on_battle_debug_unit_toggling_owner_event != null) {
			on_battle_debug_unit_toggling_owner_event (unit_id);
		}

		apply_game_data (data, true);
		apply_player_data (data);

		if(on_battle_debug_unit_toggled_owner_event != null) {
			on_battle_debug_unit_toggled_owner_event(unit_id);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_turn_begin
	/// \brief callback for a 'turn_begin' event from the server
	protected virtual void on_turn_begin(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (data == null) {
			return;
		}

		// Each turn begin returns to TurnIdle and fully synchronizes the board before listeners
		// are told.
		BattleState = BattleState.TurnIdle;
		apply_game_data (data, true);
		apply_player_data (data);
		if (on_battle_turn_begin_event != null) {
			on_battle_turn_begin_event (this);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_turn_end_complete
	/// \brief callback for a 'turn_end_complete' event from the server (triggered after ending a turn)
	protected virtual void on_turn_end_complete(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		// TurnOver is set unconditionally, even if the turn is already over.
		BattleState = BattleState.TurnOver;

		// Mana is read before apply_player_data, so the event carries the mana left at the end of
		// the turn and not the refreshed value.
		int mana = 0;
		BattlePlayer local_player = get_player (BattlePlayerType.Local);
		if (local_player != null) {
			mana = local_player.ManaCurrent;
		}

		if (data.Contains (KEY_PLAYERS)) {
			apply_player_data (data);
		}

		if (on_battle_turn_end_event != null) {
			on_battle_turn_end_event (this, false, mana);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_turn_end_error
	/// \brief callback for a 'turn_end_error' event from the server (triggered after an error ending a turn)
	private void on_turn_end_error(string error_name, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		// Any turn end failure gives the turn back to the player, whatever the state was.
		BattleState = BattleState.TurnIdle;
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_turn_end_paused
	/// \brief callback for a 'turn_end_paused' event from the server
	/// \details called because the server action queue is still waiting for clients for responses (we have sent a turn end to the server, but it needs to wait until all requests are done)
	protected virtual void on_turn_end_paused(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		BattleState = BattleState.TurnOver;
		// This flag is passed on through on_battle_turn_end_event once the timeout resume
		// completes. It stays false here, so a paused turn end is not reported as a timeout.
		m_has_turn_timed_out = false;
		// The resume is sent now only if nothing is animating. Otherwise the queue empty listener
		// sends it when the queue drains in the TurnOver state.
		if (ActionManager.NumActionsRemaining == 0) {
			debug_turn_timout_resume ();
		}

		if (on_battle_turn_end_pause_event != null) {
			on_battle_turn_end_pause_event (this);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_turn_timeout
	/// \brief callback for a 'turn_timeout' event from the server
	/// \details Only used in ranked ladder battles, otherwise should not ever happen (as there are no turn timers in normal battles)
	private void on_turn_timeout(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		BattleState = BattleState.TurnOver;
		// This marks the upcoming turn end, reported after the resume completes, as caused by the
		// turn timer.
		m_has_turn_timed_out = true;
		if (ActionManager.NumActionsRemaining == 0) {
			debug_turn_timout_resume ();
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_unit_move_complete
	/// \brief callback for a 'unit_move_complete' event from the server (called on unit moved by player OR by a rush event)
	/// \param data tree of data (event or game data) so we know what happened (what events to create/action manager to execute)
	/// \param request parameters for the request such as tree (so we know what the player did), triggered player id, or event id
	protected virtual void on_unit_move_complete(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (data == null) {
			on_unit_move_error (ERROR_MISSING_DATA, request, triggered_player_id, event_id);
			return;
		}
		if (is_preview (request)) {
			preview_events (data, event_id);
			return;
		}

		apply_player_data (data);
		List<BattleEventBase> events = process_events (data);

		// Only TurnBusy goes back to TurnIdle. TurnEnding and TurnOver are kept.
		if (BattleState == BattleState.TurnBusy) {
			BattleState = BattleState.TurnIdle;
		}

		UnitActionMove event_move = events.Find (x => x is UnitActionMove) as UnitActionMove;
		if (event_move != null && on_battle_unit_move_event != null) {
			on_battle_unit_move_event (this, event_move);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_unit_move_error
	/// \brief callback for a 'unit_move_error' event from the server (called any time there is an error )
	/// \param error map of the error (optional, provides more details on the error if needed)
	/// \param request parameters for the request such as tree (so we know what the player did), triggered player id, or event id
	private void on_unit_move_error(string error_name, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (is_preview (request)) {
			handle_preview_error (event_id);
			return;
		}

		// A failed move frees the turn again, but only if it was waiting on this request.
		if (BattleState == BattleState.TurnBusy) {
			BattleState = BattleState.TurnIdle;
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_mana_coin_use_complete
	/// \brief callback for a 'use_mana_coin' event from the server 
	protected virtual void on_mana_coin_use_complete(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (is_preview (request)) {
			preview_events (data, event_id);
			return;
		}

		// Events are only parsed here, not queued, and only the first heal event is passed on with
		// the reply data.
		List<BattleEventBase> events = get_events (data, UnitManager.SpawnedUnits);
		var healEvent = events == null ? null : events.FirstOrDefault (e => e is BattleEventHeal) as BattleEventHeal;
		var coinData = new ManaCoinUseData (healEvent, data);
		if (on_battle_mana_coin_use_complete_event != null) {
			on_battle_mana_coin_use_complete_event (coinData);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_mana_coin_use_error
	/// \brief callback for a 'use_mana_coin' event from the server error, without a player mana coin
	private void on_mana_coin_use_error(string error_name, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (is_preview (request)) {
			handle_preview_error (event_id);
			m_preview_event_id = null;
			return;
		}

		if (on_battle_mana_coin_use_error_event != null) {
			on_battle_mana_coin_use_error_event (error_name, request);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_unit_attack_complete
	/// \brief callback for a 'unit_attack_complete' event from the server (on a unit attack, or if its forced to attack)
	/// \param data tree of data (event or game data) so we know what happened (what events to create/action manager to execute)
	/// \param request parameters for the request such as tree (so we know what the player did), triggered player id, or event id
	protected virtual void on_unit_attack_complete (System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (data == null) {
			on_unit_attack_error (ERROR_MISSING_DATA, request, triggered_player_id, event_id);
			return;
		}
		if (is_preview (request)) {
			preview_events (data, event_id);
			return;
		}
		apply_player_data (data);
		List<BattleEventBase> events = process_events (data);
		// Only TurnBusy goes back to TurnIdle, so a pending turn end survives the attack reply.
		if (BattleState == BattleState.TurnBusy) {
			BattleState = BattleState.TurnIdle;
		}

		//HOTFIX/NOTE: attack is not always clients action, could be 'forced'
		UnitActionAttack event_attack = events.Find (x => x is UnitActionAttack) as UnitActionAttack;
		UnitActionMove event_move = events.Find (x => x is UnitActionMove) as UnitActionMove;
		if (event_attack != null && on_battle_unit_attack_event != null) {
			on_battle_unit_attack_event (this, event_attack, event_move != null);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_unit_attack_error
	/// \brief callback for a 'unit_attack_error' event from the server (called any time there is an error )
	/// \param data tree of data (event or game data) so we know what happened (what events to create/action manager to execute)
	/// \param request parameters for the request such as tree (so we know what the player did), triggered player id, or event id
	private void on_unit_attack_error (string error_name, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (is_preview (request)) {
			handle_preview_error (event_id);
			return;
		}

		// A failed attack frees the turn again, but only if it was waiting on this request.
		if (BattleState == BattleState.TurnBusy) {
			BattleState = BattleState.TurnIdle;
		}
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func on_battle_resign_complete
	/// \brief callback for a 'battle_resign_complete' event from the server (when a resign was allowed)
	/// \param data tree of data (event or game data) so we know what happened (what events to create/action manager to execute)
	/// \param request parameters for the request such as tree (so we know what the player did), triggered player id, or event id
	private void on_battle_resign_complete (System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		// A completed resign ends the battle here only when exiting is allowed. In that case the
		// battle also quits before the battle over event is raised.
		if (AllowExit) {
			SocketAdapter.cancel_queued_events ();
			end_battle (true);
		}
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func on_battle_over
	/// \brief callback for a 'battle_over' event from the server (battle is ending and some sort of result has been given
	/// \param data tree of data (event or game data) so we know what happened (what events to create/action manager to execute)
	/// \param request parameters for the request such as tree (so we know what the player did), triggered player id, or event id
	private void on_battle_over (System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (BattleState == BattleState.BattleOver) {
			return;
		}
		// Queued socket events are cancelled before the results are checked, so this happens even
		// when the results turn out to be malformed.
		SocketAdapter.cancel_queued_events ();

		if (!data.Contains (KEY_RESULTS)) {
			return;
		}
		var results = data [KEY_RESULTS] as System.Collections.IDictionary;
		if (results == null) {
			return;
		}
		if (!results.Contains (KEY_WINNER) || !results.Contains (KEY_LOSER)) {
			return;
		}

		var winner_player_id = results [KEY_WINNER] as string;
		bool tie = results.Contains (KEY_TIE) && System.Convert.ToBoolean (results [KEY_TIE]);
		// BattleEnding defers the end while actions are still playing. The queue empty listener
		// calls end_battle once the last action has run.
		BattleState = BattleState.BattleEnding;
		// A tie leaves the winner null. IsLocalPlayerWinning then falls back to comparing tower
		// HP, and WasTowerDestroyed reports false.
		m_winner = tie ? null : get_player (winner_player_id);

		// If no actions are left, the battle ends right away. Otherwise it ends from the queue
		// empty listener.
		if (ActionManager.NumActionsRemaining == 0) {
			end_battle (false);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_mulligan_begin
	/// \brief callback for a 'mulligan_begin' event from the server
	private void on_mulligan_begin(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (data == null) {
			return;
		}
		if (!data.Contains(KEY_MULLIGAN_TIMER)) {
			return;
		}

		// The server timer is in milliseconds, and listeners receive seconds, so 15000 becomes 15.
		var timeSpan = TimeSpan.FromMilliseconds (System.Convert.ToDouble(data [KEY_MULLIGAN_TIMER]));
		if (on_battle_mulligan_phase_begin_event != null) {
			on_battle_mulligan_phase_begin_event (timeSpan.TotalSeconds);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_mulligan_complete
	/// \brief callback for a 'mulligan_complete' event from the server
	protected virtual void on_mulligan_complete (System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (data == null) {
			return;
		}

		apply_player_data (data);
		BattlePlayer battle_player = get_player (triggered_player_id);
		// Only the local player's own mulligan raises the complete event. The opponent's mulligan
		// only refreshes the player data.
		if (battle_player == null || battle_player.BattlePlayerType != BattlePlayerType.Local) {
			return;
		}

		//used for auto-mulligan battles that dont pop up a 'mulligan popup' and normal battles 
		List<string> card_base_ids = null;
		List<object> cards_mulliganed;
		// The replaced base ids are read back from the request this client sent. The list stays
		// null if the request has none.
		if (DictHelper.try_get_object(request, KEY_CARDS_MULLIGANED, out cards_mulliganed)) {
			card_base_ids = new List<string> (cards_mulliganed.Count);
			for (int i = 0; i < cards_mulliganed.Count; i++) {
				var mulliganEvent = cards_mulliganed [i] as Dictionary<string, object>;
				if (mulliganEvent == null) {
					continue;
				}
				string baseId;
				if (DictHelper.try_get_object (mulliganEvent, KEY_BASE_ID, out baseId)) {
					card_base_ids.Add (baseId);
				}
			} 
		}

		if (on_battle_mulligan_phase_complete_event != null) {
			on_battle_mulligan_phase_complete_event (card_base_ids);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_mulligan_error
	/// \brief callback for a 'mulligan_error' event from the server
	private void on_mulligan_error (string error_name, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (on_battle_mulligan_phase_complete_event != null) {
			// A null list tells listeners that the mulligan failed.
			on_battle_mulligan_phase_complete_event (null);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_mulligan_timeout
	/// \brief callback for a 'mulligan_timeout' event from the server
	private void on_mulligan_timeout (System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (on_battle_mulligan_phase_time_out_event != null) {
			on_battle_mulligan_phase_time_out_event ();
		}
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func on_opponent_disconnect
	/// \brief callback for a 'opponent_disconnect' event from the server
	private void on_opponent_disconnect (System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		IsOpponentConnected = false;
		if (on_battle_opponent_disconnect_event != null) {
			on_battle_opponent_disconnect_event ();
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_opponent_reconnect
	/// \brief callback for a 'opponent_reconnect' event from the server
	private void on_opponent_reconnect (System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		IsOpponentConnected = true;
		if (on_battle_opponent_reconnect_event != null) {
			on_battle_opponent_reconnect_event ();
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_player_emote_complete
	/// \brief player emote was triggered (forwards an emote sent by the other player)
	private void on_player_emote_complete (System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		BattlePlayer battle_player = get_player (triggered_player_id);
		// The player's own emotes are skipped here, because send_emote already raised them
		// locally.
		if (battle_player == null || battle_player .BattlePlayerType == BattlePlayerType.Local) {
			return;
		}

		string emote_id = null;
		if (!DictHelper.try_get_object (data, KEY_EMOTE, out emote_id)) {
			return;
		}
		if (on_battle_emote_event != null) {
			on_battle_emote_event (battle_player, emote_id);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_player_ready_complete
	/// \brief callback to tell the battle that the player is ready (currently unused, prevents events from being executed if false)
	protected virtual void on_player_ready_complete(System.Collections.IDictionary data, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
		if (on_battle_player_ready_event != null) {
			on_battle_player_ready_event ();
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_player_ready_error
	/// \brief callback to tell the battle that the player is NOT ready (currently unused, prevents events from being executed if false)
	private void on_player_ready_error (string error_name, System.Collections.IDictionary request, string triggered_player_id, string event_id)
	{
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_battle_action_manager_queue_empty_listener
	/// \brief callback on a battle action manager empty queue event (new actions are allowed)
	/// \details We want to process the battle in a certain way if ALL actions have been executed (for example, a 'turn end' is not 'really' over
	/// until all actions have executed AND ended turns trigger on the action manager.
	protected virtual void on_battle_action_manager_queue_empty_listener()
	{
		// This pairs with on_turn_end_paused and on_turn_timeout. Those send the timeout resume at
		// once only if the queue is already empty; otherwise it is sent here when the queue
		// drains.
		if (BattleState == BattleState.TurnOver) {
			debug_turn_timout_resume ();
		}

		// This completes a deferred end_turn.
		if (BattleState == BattleState.TurnEnding) {
			SocketAdapter.emit (EVENT_CLIENT_TURN_END);
		} else if (BattleState == BattleState.BattleEnding) {
			end_battle (false);
		}
	}
	
	//------------------------------------------------------------------------------------------------
	/// \func on_socket_connect_listener
	/// \brief callback to tell the battle that the battle can connect to the socket server (token has been verified)
	private void on_socket_connect_listener()
	{
		// Reached once the socket is open, before the server sends battle_initialized or
		// battle_reconnect.
		BattleState = BattleState.Connected;
		if (on_battle_connect_event != null) {
			on_battle_connect_event (this);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_socket_disconnect_listener
	/// \brief socket server has disconnected, no more events will be sent to battle. Invalidate battle. (currently
	/// no auto reconnect yet)
	private void on_socket_disconnect_listener()
	{
		// Nothing happens in the None state or in any state at or after Quitting. quit_battle sets
		// Quitting before it disconnects the socket, so the disconnect it causes does not start a
		// second quit.
		if (BattleState != BattleState.None && BattleState < BattleState.Quitting) {
			quit_battle (BattleQuitSource.BattleError);
		}
	}

	//------------------------------------------------------------------------------------------------
	/// \func on_socket_error_listener
	/// \brief callback to tell the battle there has been a socket error. Mostly means the server is busy, or its a network
	/// fluctuation
	protected virtual void on_socket_error_listener (SocketErrorType error_type)
	{
		if (error_type == SocketErrorType.None) {
			return;
		}

		if (error_type == SocketErrorType.ServiceUnavailable) {
			// Some computers seem to take longer to reach the point where they can successfully emit socket events.
			// This results in unavailable errors on firstconnect, retry until maxRetries is hit
			BattleState = BattleState.Connecting;
			SocketAdapter.disconnect ();
			if (on_battle_server_unavailable_event != null) {
				on_battle_server_unavailable_event (this);
			}
		} else {
			quit_battle (BattleQuitSource.BattleError);
		}
	}

	//------------------------------------------------------------------------------------------------
	private void on_unit_action_begin_listener(UnitActionBase action)
	{
		// The death of any tower ends the battle as soon as the die action starts, without waiting
		// for the action queue or for battle_over.
		if (action is UnitActionDie && action.Unit != null && action.Unit.UnitType == UnitType.Tower) {
			end_battle (false);
		}
	}
}
