/*
 * Runs the client side of a battle: it loads battle status and pending rewards from the server,
 * finds a match, connects to a battle or tutorial battle, and collects rewards when it ends.
 * find_battle either sends the player to a tutorial server or sends a matchmaking request. That
 * request either connects at once when it returns a match token, or starts a poll coroutine that
 * repeats every POLL_DELAY seconds until a token arrives or the attempt cap is reached.
 * MatchToken, ServerToken, IsMatchMaking and Battle are shared state, read and cleared by most
 * methods and by the static Battle event listeners. setup must run before reward processing,
 * because it creates the Rewards dictionary and hooks the Battle events; shutdown undoes both.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BattleManager : IServerDataManager
{
	public const string MATCH_MAKING_POLL_COROUTINE = "match_making_poll_coroutine";
	/// <summary>
	/// Seconds between matchmaking polls; setup also divides the timeout threshold by it to get the
	/// poll cap.
	/// </summary>
	public const float POLL_DELAY = 4f;

	public const string KEY_ARENA_ID = "arena_id";
	public const string KEY_BATTLE_TOKEN = "battle_token";
    public const string KEY_CHEST_TYPE = "chest_type";
    public const string KEY_FORCE_AI_MODE = "force_ai_mode";
    public const string KEY_HISTORY = "history";
	public const string KEY_MATCH_TOKEN = "token";
	public const string KEY_REWARDS = "rewards";
	public const string KEY_SERVER_TOKEN = "server_token";
	public const string KEY_TRAINING = "training";
	public const string KEY_TUTORIAL_GAME_ID = "tutorial_game_id";
	public const string KEY_TUTORIAL_BATTLE = "tutorial_battle";

	public const string PARAM_DEBUG_FORCED_FIRST_PLAYER_ID = "forcedFirstPlayerID";
    public const string PARAM_DEBUG_FORCE_HAND = "forceHand";
    public const string PARAM_MATCH_TOKEN = "match_token";
	public const string PARAM_SERVER_TOKEN = "server_token";
	public const string PARAM_PLAYER_ID = "player_id";
	public const string PARAM_PLAYER_NAME = "player_name";
	public const string PARAM_TUTORIAL_ID = "tutorial_id";

	public static event Action on_battle_reconnect_event;
	public static event Action<BattleRewards> on_battle_rewards_available_event;
	public static event Action on_match_making_begin_event;
	public static event Action<MatchMakingResult> on_match_making_end_event;
	public static event Action<string> on_tutorial_server_connect_event;
    public static event Action on_tutorial_server_connect_failed_event;

    public event Action<IServerDataManager, bool> on_loaded_event;

    public Battle Battle
	{
		get;
		private set;
	}

	public bool DebugForceFirstPlayer
	{
		get;
		set;
	}

	private string m_debug_force_hand;
    private bool m_debug_force_ai;
    private bool m_is_training;
    /// <summary>
    /// One cached wait object is reused by every poll coroutine, so each poll does not allocate a
    /// new one.
    /// </summary>
    private readonly WaitForSeconds WAIT_FOR_SECONDS_POLL = new WaitForSeconds(POLL_DELAY);
    /// <summary>
    /// -1 means no arena; begin_match_making sends the arena only when this is 0 or more.
    /// </summary>
    private int m_arena_id = -1;
    private int m_poll_attempts;
	/// <summary>
	/// setup replaces this default with ceil(threshold / POLL_DELAY). For example, a threshold of
	/// 60 gives 15, and 50 gives ceil(12.5) = 13.
	/// </summary>
	private int m_poll_attempts_max = 15;

	public bool IsMatchMaking
	{
		get;
		private set;
	}

    public bool IsSetup
    {
        get;
        private set;
    }

	public string MatchToken
	{
		get;
		private set;
	}

	public string ServerToken
	{
		get;
		private set;
	}

	public ChestType PotentialChestReward
	{
		get;
		private set;
	}

	public Dictionary<string, BattleRewards> Rewards
	{
		get;
		private set;
	}

	public bool IsInBattle
	{
		// Relies on the order of Battle.State: a battle still connecting or waiting below Loaded
		// does not count as in battle.
		get { return Battle != null && Battle.BattleState >= Battle.State.Loaded; }
	}

    public bool IsReadyToLoad
    {
        // Ready when all load steps but one are done. For example, with a total of 10, a progress
        // of 9 qualifies.
        get { return (Main.ServerDataLoadProgress >= Main.ServerDataLoadTotal - 1); }
    }

    public void load()
	{
		// Once a successful status result sets IsSetup, further calls do nothing; a failed result
		// leaves IsSetup false, so load can be retried.
		if (!IsSetup && IsReadyToLoad)
		{
			RESTfulServerCallManager.send(RESTfulActionType.BattleGetStatus, on_get_battle_status_result);
		}
	}

  [System.Diagnostics.Conditional("UNITY_EDITOR")]
  [System.Diagnostics.Conditional("DEBUG")]	
	public void debug_end_battle()
	{
		// Runs the battle-over handling as if the current battle ended, not by exiting, with the
		// local player as winner. It needs a current Battle.
		on_battle_over_listener(Battle, Main.BattleManager.Battle.get_player(BattlePlayerType.Local), false);
	}

  [System.Diagnostics.Conditional("UNITY_EDITOR")]
  [System.Diagnostics.Conditional("DEBUG")]	
	public void debug_start_ranked_ai_battle()
	{
        find_battle(debug_force_ai: true);
	}

	public void cancel_match_making()
	{
		if (!IsMatchMaking)
		{
			return;
		}

		// The poll is stopped first so that a pending poll cannot restart matchmaking after the
		// cancel.
		CoroutineManager.Instance.stop_coroutine(this, MATCH_MAKING_POLL_COROUTINE);
        cancel_match_making(MatchMakingResult.Cancelled);
	}

	public void connect_to_tutorial_battle(string tutorial_id)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[KEY_TUTORIAL_BATTLE] = tutorial_id;
		// The tutorial battle itself is built in the result handler; the connect event below fires
		// right away, before the server replies.
		RESTfulServerCallManager.send(RESTfulActionType.FtueGetTutorialServer, data, x => on_get_tutorial_server_result(x, tutorial_id));

		if (on_tutorial_server_connect_event != null)
		{
			on_tutorial_server_connect_event(tutorial_id);
		}
	}

	public void consume_rewards(string battle_token)
	{
		// Removing a token that is not stored does nothing.
		Rewards.Remove(battle_token);
	}

	public BattleRewards get_rewards(string battle_token)
	{
		if (string.IsNullOrEmpty(battle_token))
		{
			return null;
		}

		BattleRewards battle_rewards = null;
		if (Rewards.TryGetValue(battle_token, out battle_rewards))
		{
			return battle_rewards;
		}

		return null;
	}


	public void get_battle_history(Action<List<BattleInfo>> callback)
	{
		// The null cast selects the send overload that takes a data dictionary.
		RESTfulServerCallManager.send(RESTfulActionType.ActivityGetBattleHistory, (Dictionary<string, object>)null, x => on_battle_history_result(x, callback));
	}

	public void reconnect()
	{
		// Only possible while a match token survives, for example one restored by the status load
		// or kept after a battle error; connect_to_battle then reuses the stored ServerToken and
		// any existing Battle.
		if (string.IsNullOrEmpty(MatchToken))
		{
			return;
		}

		connect_to_battle();

		if (on_battle_reconnect_event != null)
		{
			on_battle_reconnect_event();
		}
	}

	public void resign_battle()
	{
		MatchToken = string.Empty;
		ServerToken = string.Empty;
		if (Battle != null)
		{
			Battle.resign();
		}
	}

	public void quit_battle(BattleQuitSource source)
	{
		MatchToken = string.Empty;
		ServerToken = string.Empty;

		if (Battle == null)
		{
			return;
		}

		// Battle is cleared before the battle's own quit runs, so the manager no longer refers to
		// it; the local copy keeps it reachable for the call.
		Battle battle = Battle;
		// Still below Loaded means matchmaking or loading is under way, so polling is stopped and
		// the server is told to cancel.
		if (battle.BattleState < Battle.State.Loaded)
		{
			CoroutineManager.Instance.stop_coroutine(this, MATCH_MAKING_POLL_COROUTINE);
			RESTfulServerCallManager.send(RESTfulActionType.MatchMakingCancel);
		}

		Battle = null;
		battle.quit_battle(source);
	}

	public void find_battle(string match_token = null, bool is_training = false, int arena_id = -1, string debug_force_hand = null, bool debug_force_ai = false)
	{
		// Ignored while any battle exists, loading or loaded.
		if (Battle != null)
		{
			return;
		}

		if (IsMatchMaking)
		{
            // With no token, or the token already being searched for, the current search simply
            // continues. A different token cancels the search, which raises the end event with
            // Cancelled, and starts over.
            if (string.IsNullOrEmpty(match_token) == true || match_token == MatchToken)
            {
                return;
            }
            else
            {
                cancel_match_making();
            }
		}

		if (Debug.isDebugBuild && !string.IsNullOrEmpty(match_token))
		{
			// In debug builds, asking for a specific match token first resets battles on the
			// server.
			RESTfulServerCallManager.send(RESTfulActionType.DebugBattlesReset);
		}

		// The poll counter restarts here, so the timeout covers only this search.
		MatchToken = match_token ?? string.Empty;
		m_poll_attempts = 0;

		if (on_match_making_begin_event != null)
		{
			on_match_making_begin_event();
		}

		// A pending tutorial battle takes precedence. On that path IsMatchMaking stays false, and
		// the training, arena and debug options are not stored.
		string next_tutorial_battle_id = MonoBehaviourSingleton<TutorialManager>.Instance.get_next_tutorial_battle_id();
		if (!string.IsNullOrEmpty(next_tutorial_battle_id))
		{
			connect_to_tutorial_battle(next_tutorial_battle_id);
			return;
		}

		IsMatchMaking = true;
		m_is_training = is_training;
		m_arena_id = arena_id;

		// Debug options are stored only in debug builds; otherwise the fields keep their earlier
		// values.
		if (Debug.isDebugBuild)
		{
			m_debug_force_hand = debug_force_hand;
			m_debug_force_ai = debug_force_ai;
		}
		
		begin_match_making();
	}

	public void setup()
	{
		Rewards = new Dictionary<string, BattleRewards>();

		m_poll_attempts_max = Mathf.CeilToInt((float)ABVariables.MATCHMAKING_TIMEOUT_THRESHOLD.Value / POLL_DELAY);

		add_listeners();
    }

	public void shutdown()
	{
		remove_listeners();

		// The public overload returns at once when no search is running, so shutdown is fine
		// outside matchmaking.
		cancel_match_making();

		if (Rewards != null)
		{
			Rewards.Clear();
			Rewards = null;
		}

	    IsSetup = false;
		IsMatchMaking = false;
		MatchToken = string.Empty;
		ServerToken = string.Empty;

		// A local copy lets Battle be cleared before the quit call, as in quit_battle.
		if (Battle != null)
		{
			Battle battle = Battle;
			Battle = null;
			battle.quit_battle(BattleQuitSource.BattleAborted);
		}
	}

	/// <summary>
	/// These events are static on Battle, so the listeners receive them from every Battle instance.
	/// </summary>
	private void add_listeners()
	{
		Battle.on_battle_over_event += on_battle_over_listener;
		Battle.on_battle_quit_event += on_battle_quit_listener;
		Battle.on_battle_server_unavailable_event += on_battle_server_unavailable_listener;
	}

	private void remove_listeners()
	{
		Battle.on_battle_over_event -= on_battle_over_listener;
		Battle.on_battle_quit_event -= on_battle_quit_listener;
		Battle.on_battle_server_unavailable_event -= on_battle_server_unavailable_listener;
	}

	/// <summary>
	/// Builds the request from the current state. Optional keys are sent only when set, and retries
	/// from the poll and cancel paths rebuild it the same way.
	/// </summary>
	private void begin_match_making()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		if (!string.IsNullOrEmpty(MatchToken))
		{
			data[KEY_MATCH_TOKEN] = MatchToken;
		}
		
		if (m_is_training)
		{
			data[KEY_TRAINING] = true;
		}

		if (m_arena_id >= 0)
		{
			data[KEY_ARENA_ID] = m_arena_id;
		}

        if (Debug.isDebugBuild && m_debug_force_ai)
        {
            data[KEY_FORCE_AI_MODE] = true;
        }

        RESTfulServerCallManager.send(RESTfulActionType.MatchMakingRequest, data, on_match_making_request_result);
	}

	/// <summary>
	/// The server cancel and the token reset happen only while matchmaking is active, but the end
	/// event is always raised, so listeners still learn the outcome.
	/// </summary>
	private void cancel_match_making(MatchMakingResult match_making_result)
	{
		if (IsMatchMaking)
		{
		    IsMatchMaking = false;
		    MatchToken = string.Empty;
		    ServerToken = string.Empty;

		    RESTfulServerCallManager.send(RESTfulActionType.MatchMakingCancel);
        }
        
        if (on_match_making_end_event != null)
        {
            on_match_making_end_event(match_making_result);
        }
    }

	private void connect_to_battle(Dictionary<string, object> match_data = null)
	{
		// Ends the search state first; from here the poll handler follows the Battle branch once
		// Battle is set below.
		IsMatchMaking = false;
		if (match_data != null)
		{
			string server_token = null;
			// The server token and chest type overwrite the stored values only when present;
			// otherwise earlier values stay, such as those loaded from the status call.
			if (DictHelper.try_get_object(match_data, KEY_SERVER_TOKEN, out server_token, show_errors: false))
			{
				ServerToken = server_token;
			}

			ChestType chest_type = ChestType.Invalid;
			if (DictHelper.try_get_enum(match_data, KEY_CHEST_TYPE, ChestBase.CHEST_TYPES, out chest_type, show_errors: false))
			{
				PotentialChestReward = chest_type;
			}
		}

		Dictionary<string, string> connection_data = new Dictionary<string, string>()
		{
			{ PARAM_MATCH_TOKEN, MatchToken },
			{ PARAM_SERVER_TOKEN, ServerToken },

			{ PARAM_PLAYER_ID, Main.MetaGamePlayer.BattleID },
			{ PARAM_PLAYER_NAME, Main.PlayerProfileManager.LocalProfile.PlayerName },
		};

		if (Debug.isDebugBuild)
		{
            if (!string.IsNullOrEmpty(m_debug_force_hand))
            {
                connection_data.Add(PARAM_DEBUG_FORCE_HAND, m_debug_force_hand);
            }
            
            if (DebugForceFirstPlayer)
			{
				connection_data.Add(PARAM_DEBUG_FORCED_FIRST_PLAYER_ID, Main.MetaGamePlayer.BattleID);
			}
		}

		// An existing Battle is reused, as on reconnect or when a later poll also returns a token.
		if (Battle == null)
		{
            Battle = new Battle(MatchToken, Main.MetaGamePlayer.BattleID, Main.CardManager);
		}

		Battle.connect(connection_data);
		
		// Success is raised on every connect, reconnects included.
		if (on_match_making_end_event != null)
		{
			on_match_making_end_event(MatchMakingResult.Success);
		}
	}

	private void process_rewards(string battle_token, Dictionary<string, object> data)
	{
		// Rewards for the current match close it out. MatchToken becomes null here rather than
		// empty, which the IsNullOrEmpty checks elsewhere treat the same way.
		if (battle_token == MatchToken)
		{
			MatchToken = null;
			ServerToken = string.Empty;
		}

		if (data == null)
		{
			return;
		}

		// Ranking data is applied even when the result below yields no reward object.
		if (Main.PlayerRankingManager != null)
		{
			Main.PlayerRankingManager.apply_data(data, PlayerResourceSource.Battle);
		}

		BattleRewards battle_rewards = BattleRewards.create(battle_token, data);
		if (battle_rewards == null)
		{
			return;
		}

		// Stored by battle token; a second result for the same token replaces the first.
		Rewards[battle_token] = battle_rewards;

		if (on_battle_rewards_available_event != null)
		{
			on_battle_rewards_available_event(battle_rewards);
		}
	}
    	
	/// <summary>
	/// Waits once and polls once; the poll result handler starts a new run to keep polling, which
	/// gives a chain rather than a loop.
	/// </summary>
	private IEnumerator match_making_poll_coroutine()
	{
		yield return WAIT_FOR_SECONDS_POLL;

		++m_poll_attempts;

		RESTfulServerCallManager.send(RESTfulActionType.MatchMakingPoll, on_match_making_poll_result);
	}

	
	private void on_award_player_result(object obj)
	{
		RESTfulServerCallBase request = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(request))
		{
			return;
		}

		// The token is read from the data that was sent with the request, which
		// on_battle_over_listener filled in, not from the response.
		string battle_token = request.Data[KEY_BATTLE_TOKEN] as string;
		process_rewards(battle_token, request.ResponseData);
	}

	/// <summary>
	/// The callback receives null when the request fails or has no history list; entries for which
	/// BattleInfo.create returns null are skipped.
	/// </summary>
	private void on_battle_history_result(object obj, Action<List<BattleInfo>> callback)
	{
		RESTfulServerCallBase request = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(request))
		{
			if (callback != null)
			{
	            callback(null);
	        }
			return;
		}

		IList history_list = null;
		if (!DictHelper.try_get_object<IList>(request.ResponseData, KEY_HISTORY, out history_list))
		{			
			if (callback != null)
			{
	            callback(null);
	        }
			return;
		}

		List<BattleInfo> battle_info_list = new List<BattleInfo>(history_list.Count);
		for (int i = 0; i < history_list.Count; ++i)
		{
            BattleInfo bi = BattleInfo.create(history_list[i] as IDictionary);
			if (bi != null)
			{
				battle_info_list.Add(bi);
			}
		}

		if (callback != null)
		{
			callback(battle_info_list);
        }
	}

	/// <summary>
	/// Handles both the first load and the refresh after a non-tutorial battle. It stores rewards
	/// and restores the tokens needed for reconnect. The loaded event reports true only the first
	/// time, but reports false on every failure.
	/// </summary>
	private void on_get_battle_status_result(object obj)
	{
		RESTfulServerCallBase request = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(request))
		{
            if (on_loaded_event != null)
            {
                on_loaded_event(this, false);
            }

			return;
		}

		Dictionary<string, object> rewards = null;
		if (DictHelper.try_get_object<Dictionary<string, object>>(request.ResponseData, KEY_REWARDS, out rewards, show_errors: false))
		{
			foreach (KeyValuePair<string, object> kvp in rewards)
			{
				process_rewards(kvp.Key, kvp.Value as Dictionary<string, object>);
			}
		}

		string battle_token = null;
		if (DictHelper.try_get_object<string>(request.ResponseData, KEY_BATTLE_TOKEN, out battle_token, show_errors: false) && !string.IsNullOrEmpty(battle_token))
		{
			MatchToken = battle_token;
		}

		string server_token = null;
		if (DictHelper.try_get_object<string>(request.ResponseData, KEY_SERVER_TOKEN, out server_token, show_errors: false) && !string.IsNullOrEmpty(server_token))
		{
			ServerToken = server_token;
		}

		if (!IsSetup)
		{
			IsSetup = true;

			if (on_loaded_event != null)
			{
				on_loaded_event(this, true);
			}
		}
	}

    private void on_get_tutorial_server_result(object obj, string tutorial_id)
	{
		RESTfulServerCallBase request = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(request))
		{
            if (on_tutorial_server_connect_failed_event != null)
            {
                on_tutorial_server_connect_failed_event();
            }
            
            return;
		}

        string server_token = null;
		if (!DictHelper.try_get_object<string>(request.ResponseData, KEY_SERVER_TOKEN, out server_token))
		{
            if (on_tutorial_server_connect_failed_event != null)
            {
                on_tutorial_server_connect_failed_event();
            }
            return;
        }

        // The chest is chosen by matching the ID against each tutorial battle type; an ID that
        // matches none leaves the previous PotentialChestReward in place.
        if (tutorial_id == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle01>())
        {
            PotentialChestReward = ChestType.Tutorial01;
        }
        else if (tutorial_id == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle02>())
        {
            PotentialChestReward = ChestType.Tutorial02;
        }
        else if (tutorial_id == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle03>())
        {
            PotentialChestReward = ChestType.Tutorial03;
        }
        else if (tutorial_id == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle04>())
        {
            PotentialChestReward = ChestType.Tutorial04;
        }
        else if (tutorial_id == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle05>())
        {
            PotentialChestReward = ChestType.Tutorial05;
        }
        else if (tutorial_id == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle06>())
        {
            PotentialChestReward = ChestType.Tutorial06;
        }

        ServerToken = server_token;
		// Tutorial match tokens are made on the client as an MD5 of the GCID joined with the
		// current time.
		MatchToken = string.Format("{0}{1}", Singleton<AccountsManager>.Instance.GCID, Main.CurrentTime);
		MatchToken = CryptoUtilities.gc_md5(MatchToken);

		Dictionary<string, string> connection_data = new Dictionary<string, string>()
		{
			{ PARAM_MATCH_TOKEN, MatchToken },
			{ PARAM_SERVER_TOKEN, ServerToken },

			{ PARAM_PLAYER_ID, Main.MetaGamePlayer.BattleID },
			{ PARAM_TUTORIAL_ID, tutorial_id },
		};

        // Always creates a new BattleTutorial, replacing any current Battle reference.
        Battle = new BattleTutorial(tutorial_id, MatchToken, Main.MetaGamePlayer.BattleID, Main.CardManager);
		Battle.connect(connection_data);
	}

	private void on_match_making_request_result(object obj)
	{
		if (!IsMatchMaking) // user cancelled early
		{
			return;
		}

		RESTfulServerCallBase request = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(request))
		{
			IsMatchMaking = false;

			if (on_match_making_end_event != null)
			{
				on_match_making_end_event(MatchMakingResult.Error);
			}

			return;
		}

		// If there is no specific token, the search is simply requested again; if a specific token
		// was asked for, the search ends with NoOpponent.
		if (request.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.USER_CANCELED_MATCH)
		{
			if (string.IsNullOrEmpty(MatchToken) == true)
			{
				begin_match_making();
			}
			else
			{
				cancel_match_making(MatchMakingResult.NoOpponent);				
			}
			return;
		}

        // An immediate match connects and raises the reconnect event; anything else falls through
        // to polling.
        if (request.ResponseData != null && request.ResponseData.ContainsKey(KEY_MATCH_TOKEN))
		{
			MatchToken = request.ResponseData[KEY_MATCH_TOKEN] as string;

			if (!string.IsNullOrEmpty(MatchToken))
			{
				connect_to_battle(request.ResponseData);

	            if (on_battle_reconnect_event != null)
	            {
	                on_battle_reconnect_event();
	            }
				return;
	        }
        }

		CoroutineManager.Instance.start_coroutine(this, MATCH_MAKING_POLL_COROUTINE, match_making_poll_coroutine());
	}

	/// <summary>
	/// Polling resumes after a server switch. Since Battle exists, the poll results take the Battle
	/// branch until it loads.
	/// </summary>
	private void on_match_making_request_new_server_result(object obj)
	{
		RESTfulServerCallBase request = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(request))
		{
			return;
		}

        CoroutineManager.Instance.start_coroutine(this, MATCH_MAKING_POLL_COROUTINE, match_making_poll_coroutine());
	}

	private void on_match_making_poll_result(object obj)
	{
		if (!IsMatchMaking && Battle == null) // user cancelled early
		{
			return;
		}

		RESTfulServerCallBase request = obj as RESTfulServerCallBase;

		// With a Battle present, which can happen after a server switch or while loading, polling
		// repeats without the attempt cap until the battle reaches Loaded; an opponent cancel
		// quits instead.
		if (Battle != null)
		{
            if (request != null && request.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.USER_CANCELED_MATCH)
            {
                quit_battle(BattleQuitSource.OpponentCancelled);
            }
            else if (Battle.BattleState < Battle.State.Loaded)
			{
				CoroutineManager.Instance.start_coroutine(this, MATCH_MAKING_POLL_COROUTINE, match_making_poll_coroutine());
			}
			return;
		}

		// A failed poll sends a fresh matchmaking request rather than polling again.
		// m_poll_attempts is not reset, so earlier polls still count toward the cap.
		if (request == null ||
			!RESTfulServerCallManager.validate_response(request) ||
			request.ResponseErrorCode != RESTfulServerCallBase.ErrorCode.NO_ERROR)
		{
			begin_match_making();
			return;
		}

        if (request.ResponseData != null && request.ResponseData.ContainsKey(KEY_MATCH_TOKEN))
		{
			MatchToken = request.ResponseData[KEY_MATCH_TOKEN] as string;

			if (!string.IsNullOrEmpty(MatchToken))
			{
				connect_to_battle(request.ResponseData);
			}
        }

        // After a connect above, Battle is set, so polling goes on to the Battle branch. With a
        // cap of 15, the 15th poll without a match raises the counter to 15 and ends the search
        // with NoOpponent after about 60 seconds.
        if (m_poll_attempts < m_poll_attempts_max || Battle != null)
        {
            CoroutineManager.Instance.start_coroutine(this, MATCH_MAKING_POLL_COROUTINE, match_making_poll_coroutine());
        }
        else
        {
            cancel_match_making(MatchMakingResult.NoOpponent);
        }
    }

	/// <summary>
	/// Asks for a new server for the same battle token; the result handler then resumes polling.
	/// </summary>
	private void on_battle_server_unavailable_listener(Battle battle)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[KEY_BATTLE_TOKEN] = battle.BattleToken;
		RESTfulServerCallManager.send(RESTfulActionType.MatchMakingRequestNewServer, data, on_match_making_request_new_server_result);
	}

	private void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
	{
		// Non-tutorial battles get their rewards through a status refresh. A tutorial that ends by
		// exiting gets nothing, a loss gets an empty rewards event, and a win sends the award
		// request.
		MatchToken = string.Empty;
		BattleTutorial battle_tutorial = battle as BattleTutorial;
		if (battle_tutorial == null)
		{
			RESTfulServerCallManager.send(RESTfulActionType.BattleGetStatus, on_get_battle_status_result);
			return;
		}

		if (is_exiting)
		{
			return;
		}

		Dictionary<string, object> data = new Dictionary<string, object>();
		data[KEY_BATTLE_TOKEN] = battle.BattleToken;
		data[KEY_TUTORIAL_GAME_ID] = battle_tutorial.TutorialID;
		
		if (winner == null || winner.BattlePlayerType != BattlePlayerType.Local)
		{
			if (on_battle_rewards_available_event != null)
			{
				on_battle_rewards_available_event(new BattleRewards());
			}
			return;
		}

		RESTfulServerCallManager.send(RESTfulActionType.BattlesAwardPlayerTutorialEnd, data, on_award_player_result);		
	}

	private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
	{
		// && binds tighter than ||. For non-tutorial battles, the token is kept after BattleError
		// or DebugDisconnect so that reconnect can rejoin; tutorial battles always clear it.
		if (source != BattleQuitSource.BattleError && source != BattleQuitSource.DebugDisconnect
			|| Battle is BattleTutorial)
		{
			MatchToken = string.Empty;
		}

		if (source == BattleQuitSource.ServerCancelled)
		{
			RESTfulServerCallManager.send(RESTfulActionType.MatchMakingCancel);
		}

		Battle = null;
		
		PotentialChestReward = ChestType.Invalid;

		// Resets the options of the finished search; m_debug_force_hand is not cleared here.
		CoroutineManager.Instance.stop_coroutine(this, MATCH_MAKING_POLL_COROUTINE);

		m_debug_force_ai = false;
		m_is_training = false;
		m_arena_id = -1;
	}
}
