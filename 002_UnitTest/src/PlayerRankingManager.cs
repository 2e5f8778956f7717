/*
 * Tracks the player's battle loss, tie and win counts, TrueSkill and win streak, all filled from
 * server ranking responses. load sends the ranking request, and its callback validates the
 * response, runs apply_data and raises on_loaded_event with the outcome. IsSetup is set only on
 * success, so later load calls return early until shutdown clears it. refresh_ranking and the
 * debug calls also funnel their responses into apply_data. The debug path is tagged DebugMenu so
 * that battle counts may go down.
 */
using System.Collections.Generic;
using System.Diagnostics;


public class PlayerRankingManager : IServerDataManager
{
	public const string KEY_RANKING		= "ranking";

	const string KEY_ADJUST			= "adjust";
	const string KEY_BATTLES_LOST	= "battles_lost";
	const string KEY_BATTLES_TIED	= "battles_tied";
	const string KEY_BATTLES_WON	= "battles_won";
	const string KEY_STAT			= "stat";
	const string KEY_TRUE_SKILL		= "trueSkill";
	const string KEY_WIN_STREAK		= "winStreak";

	/// <summary>
	/// Maps each battle stat type to the string sent as the stat parameter in the debug requests.
	/// </summary>
	static readonly Dictionary<BattleStatType, string> BATTLE_STATS = new Dictionary<BattleStatType, string>() { { BattleStatType.Loss, "loss" }, { BattleStatType.Tie, "tie" }, { BattleStatType.Win, "win" } };

	#region PlayerRankingManager - IServerDataManager Implementation
	public event System.Action<IServerDataManager, bool> on_loaded_event;

	public int	BattlesLost	{ get; private set; }
	public int	BattlesTied	{ get; private set; }
	public int	BattlesWon	{ get; private set; }
	public bool	IsSetup		{ get; private set; }
	public int	TrueSkill	{ get; private set; }
	public int	WinStreak	{ get; private set; }

	/// <summary>
	/// Total games across the three stored counters; for example 3 lost, 1 tied and 6 won gives 10.
	/// </summary>
	public int BattlesPlayed
	{
		get
		{
			return BattlesLost + BattlesTied + BattlesWon;
		}
	}
	
	public bool IsReadyToLoad
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Any value other than the three known stat types yields 0.
	/// </summary>
	public int get_battle_stat(BattleStatType stat_type)
	{
		switch (stat_type)
		{
			case BattleStatType.Loss:	return BattlesLost;
			case BattleStatType.Tie:	return BattlesTied;
			case BattleStatType.Win:	return BattlesWon;
			default:					return 0;
		}
	}

	public void load()
	{
		// IsReadyToLoad is always true here, so only IsSetup gates the request.
		if (IsSetup || !IsReadyToLoad)
			return;

		RESTfulServerCallManager.send(RESTfulActionType.RanksGetPlayerRanking, on_init_ranking_data_call_finished);
	}

	public void setup()
	{
		if (IsSetup)
			return;

		IsSetup = false;
	}

	/// <summary>
	/// Clearing IsSetup lets the next load send a fresh request.
	/// </summary>
	public void shutdown()
	{
		IsSetup			= false;
		BattlesLost		= 0;
		BattlesTied		= 0;
		BattlesWon		= 0;
	}
	#endregion
	
	#region PlayerRankingManager
	/// <summary>
	/// Unlike load, this always sends, and it neither touches IsSetup nor raises on_loaded_event.
	/// </summary>
	public void refresh_ranking()
	{
		RESTfulServerCallManager.send(RESTfulActionType.RanksGetPlayerRanking, on_ranking_refresh_finished);
	}

	public bool apply_data(Dictionary<string, object> data, PlayerResourceSource source = PlayerResourceSource.Setup)
	{
		if (data == null)
		{
			return false;
		}

		// battle counts must always be >= existing counts (except from the debug menu)
		// any invalid field or data will cause this to abort and keep old data
		Dictionary<string, object> ranking_data = null;
		if (!DictHelper.try_get_object(data, KEY_RANKING, out ranking_data))
		{
			return false;
		}
		int battles_lost = 0;
		// For example, with BattlesLost at 5, a response of 4 from a non-debug source is rejected
		// and nothing is assigned; from DebugMenu it is accepted.
		if (!DictHelper.try_get_int(ranking_data, KEY_BATTLES_LOST, out battles_lost) || (battles_lost < BattlesLost && source != PlayerResourceSource.DebugMenu))
		{
			return false;
		}
		int battles_tied = 0;
		if (!DictHelper.try_get_int(ranking_data, KEY_BATTLES_TIED, out battles_tied) || (battles_tied < BattlesTied && source != PlayerResourceSource.DebugMenu))
		{
			return false;
		}
		int battles_won = 0;
		if (!DictHelper.try_get_int(ranking_data, KEY_BATTLES_WON, out battles_won) || (battles_won < BattlesWon && source != PlayerResourceSource.DebugMenu))
		{
			return false;
		}
		int true_skill = 0;
		// TrueSkill and win streak have no lower-bound check, so they may drop from any source.
		if (!DictHelper.try_get_int(ranking_data, KEY_TRUE_SKILL, out true_skill))
		{
			return false;
		}
		int win_streak = 0;
		if (!DictHelper.try_get_int(ranking_data, KEY_WIN_STREAK, out win_streak))
		{
			return false;
		}
		
		// Assignment happens only after all five fields are read and checked, so a rejected
		// response never leaves a partial update.
		BattlesLost		= battles_lost;
		BattlesTied		= battles_tied;
		BattlesWon		= battles_won;
		TrueSkill		= true_skill;
		WinStreak		= win_streak;

		// The response may also carry owned resources, pass it on to the resource manager
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(data, source);
		return true;
	}

	#region Debug Only Methods
	/// <summary>
	/// The Conditional attributes remove calls to this method from builds that define neither DEBUG
	/// nor UNITY_EDITOR.
	/// </summary>
	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	public void debug_adjust_battle_stat(BattleStatType stat_type, int amount)
	{
		Dictionary<string, object> parms = new Dictionary<string, object>();
		parms[KEY_STAT] = BATTLE_STATS[stat_type];
		// The signed adjustment goes to the server; local counts change only when its response
		// reaches on_debug_ranking_refresh_finished.
		parms[KEY_ADJUST] = amount;
		RESTfulServerCallManager.send(RESTfulActionType.DebugBattleStatChange, parms, on_debug_ranking_refresh_finished);
	}

	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	public void debug_reset_battle_stat(BattleStatType stat_type)
	{
		Dictionary<string, object> parms = new Dictionary<string, object>();
		parms[KEY_STAT] = BATTLE_STATS[stat_type];
		RESTfulServerCallManager.send(RESTfulActionType.DebugBattleStatReset, parms, on_debug_ranking_refresh_finished);
	}
	#endregion
	#endregion

	#region RESTfulServerCallManager Callbacks
	void on_init_call_failed()
	{
		if (on_loaded_event != null)
			on_loaded_event(this, false);
	}

	void on_init_call_succeeded()
	{
		IsSetup = true;
		if (on_loaded_event != null)
			on_loaded_event(this, true);
	}

	void on_init_ranking_data_call_finished(object obj)
	{
		RESTfulServerCallBase call = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(call, KEY_RANKING))
		{
			on_init_call_failed();
			return;
		}

		// A validated response that apply_data rejects is reported to listeners as a failed load,
		// just like a failed validation.
		if (call != null && apply_data(call.ResponseData))
		{
			on_init_call_succeeded();
		}
		else
		{
			on_init_call_failed();
		}
	}

	void on_ranking_refresh_finished(object obj)
	{
		RESTfulServerCallBase call = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(call, KEY_RANKING))
		{
			return;
		}

		// Refresh failures are silent: old values stay and no event is raised.
		if (call != null)
			apply_data(call.ResponseData);
	}

	void on_debug_ranking_refresh_finished(object obj)
	{
		RESTfulServerCallBase call = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(call, KEY_RANKING))
		{
			return;
		}

		// DebugMenu lets apply_data accept counts lower than the stored ones, as after a debug
		// reset.
		if (call != null)
			apply_data(call.ResponseData, PlayerResourceSource.DebugMenu);
	}
	#endregion
}
