/*
 * Holds the request and response handling shared by every server call. It maps each action type to
 * a route and to a flag saying whether the action changes server data, prepares the outgoing data
 * dictionary, and turns a response dictionary into an error code, message, data and server time.
 * Subclasses decide how data is actually sent and call process_server_response when a reply
 * arrives. Error responses raise static session-expired or update-required events for matching
 * codes. A successful response carrying an override value triggers on_version_override and a fresh
 * send instead of finishing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RESTfulServerCallBase : GCServerRelay
{
	/// <summary>
	/// Codes 2 to 18 and 1001 to 1005 are read from the response's "code" field, while None and
	/// UnknownError are set locally. NO_ERROR has the same value as None.
	/// </summary>
	public enum ErrorCode : int
	{
		None		= 0,
		ServerError = 1,

		MISSING_NONCE = 2,
		MISSING_KEY = 3,
		MISSING_APP_ID = 4,
		INVALID_JSON = 5,
		INVALID_KEY = 6,
		INVALID_NONCE = 7,
		INVALID_APP_ID = 8,
		MISSING_DEVICE_ID = 9,
		DB_ERROR = 10,
		MISSING_DATA = 11,
		INVALID_DATA = 12,
		NOT_ALLOWED = 13,
		USER_EXISTS = 14,
		USER_NOT_EXISTS = 15,
		TOKEN_EXPIRED = 16,
		TOKEN_INVALID = 17,
		ID_ALREADY_ASSOCIATED = 18,

		USER_DATA_EXISTS = 1001,
		USER_DATA_NOT_EXISTS = 1002,
		NO_BATTLE_SERVERS = 1003,
		USER_CANCELED_MATCH = 1004,
		INVALID_VERSION = 1005,

		UnknownError = 9999,

		NO_ERROR = None,
	}

	/// <summary>
	/// Static, so a listener added once hears about every call; both are raised from
	/// process_server_response for token and version errors.
	/// </summary>
	public static event Action on_restful_server_call_session_expired_event = null;
	public static event Action on_restful_server_call_update_required_event = null;

	/// <summary>
	/// KEY_ACTION carries the route in the request. KEY_OVERRIDE is read from the response data and
	/// KEY_SERVER_TIME from the top-level response.
	/// </summary>
	protected const string KEY_ACTION			= "action";
	protected const string KEY_OVERRIDE			= "override";
	protected const string KEY_SERVER_TIME		= "server_time";

	/// <summary>
	/// One entry of the route table: the route string sent under KEY_ACTION and whether the action
	/// changes data.
	/// </summary>
	private class RouteInfo
	{
		public string Action { get; set; }
		public bool ModifiesData { get; set; }
		public RouteInfo()
		{
		}
	}
	/// <summary>
	/// Every action type that is sent must have an entry here. send and ModifiesData read it with
	/// the indexer, which throws KeyNotFoundException for a missing key. The ModifiesData flag
	/// decides whether RESTfulServerCallManager holds back later calls until this one finishes.
	/// </summary>
	private static readonly Dictionary<RESTfulActionType, RouteInfo> ACTIONS = new Dictionary<RESTfulActionType, RouteInfo>()
	{
		{ RESTfulActionType.AccountGetCountries, new RouteInfo() { Action="Account/get_countries", ModifiesData=false } },
		{ RESTfulActionType.AccountInitGameData, new RouteInfo() { Action="account/init_game_data", ModifiesData=true } },
		{ RESTfulActionType.AchievementsClaimAchievement, new RouteInfo() { Action="achievements/claim_achievement", ModifiesData=true } },
		{ RESTfulActionType.AchievementsGetAchievementsGrouped, new RouteInfo() { Action="achievements/get_achievements_grouped", ModifiesData=false } },
		{ RESTfulActionType.ActivityGetBattleHistory, new RouteInfo() { Action="activity/get_battle_history", ModifiesData=false } },
		{ RESTfulActionType.ArenasGetArenasInfo, new RouteInfo() { Action="arenas/get_arenas_info", ModifiesData=false } },
		{ RESTfulActionType.BattleGetStatus, new RouteInfo() { Action="battles/get_battle_status", ModifiesData=true } },
		{ RESTfulActionType.BattlesAwardPlayerTutorialEnd, new RouteInfo() { Action="battles/award_player_tutorial_end", ModifiesData=true } },
		{ RESTfulActionType.CardsDeckActivate, new RouteInfo() { Action="cards/deck_activate", ModifiesData = true } },
		{ RESTfulActionType.CardsDeckGetList, new RouteInfo() { Action="cards/deck_get_list", ModifiesData = false } },
		{ RESTfulActionType.CardsDeckLoad, new RouteInfo() { Action="cards/deck_load", ModifiesData = false} },
		{ RESTfulActionType.CardsDeckSave, new RouteInfo() { Action="cards/deck_save", ModifiesData = true } },
		{ RESTfulActionType.CardsGetAllCards, new RouteInfo() { Action="cards/card_get_all_cards", ModifiesData=false } },
		{ RESTfulActionType.CardsGetInventory, new RouteInfo() { Action="cards/card_get_inventory", ModifiesData=false } },
		{ RESTfulActionType.CardsUpgrade, new RouteInfo() { Action="cards/card_upgrade", ModifiesData=true } },
		{ RESTfulActionType.ChestAwardItems, new RouteInfo() { Action="chest/award_items", ModifiesData=true } },
		{ RESTfulActionType.ChestGetAllChests, new RouteInfo() { Action="chest/get_all_chests", ModifiesData=true } },
		{ RESTfulActionType.ChestGetChestInfo, new RouteInfo() { Action="chest/get_chests_info", ModifiesData=false } },
		{ RESTfulActionType.ChestGetPendingChests, new RouteInfo() { Action="chest/get_pending_chests", ModifiesData=false } },
		{ RESTfulActionType.ChestStartChestTimer, new RouteInfo() { Action="chest/start_chest_timer", ModifiesData=true } },
		{ RESTfulActionType.ChestUnlockChest, new RouteInfo() { Action="chest/unlock_chest", ModifiesData=true } },
		{ RESTfulActionType.ClansGetPlayerClan, new RouteInfo() { Action="clans/get_player_clan", ModifiesData=false } },
		{ RESTfulActionType.ClansGetClan, new RouteInfo() { Action="clans/get_clan", ModifiesData=false } },
		{ RESTfulActionType.ClansGetProfile, new RouteInfo() { Action="clans/get_clan_profile", ModifiesData=false } },
		{ RESTfulActionType.ClansSearchClan, new RouteInfo() { Action="clans/search_clans", ModifiesData=false } },
		{ RESTfulActionType.ClansManagementCreateClan, new RouteInfo() { Action="clans/management/create_clan", ModifiesData=true } },
		{ RESTfulActionType.ClansManagementEditClan, new RouteInfo() { Action="clans/management/edit_clan", ModifiesData=true } },
		{ RESTfulActionType.ClansManagementJoinClan, new RouteInfo() { Action="clans/membership/join_clan", ModifiesData=true } },
		{ RESTfulActionType.ClansManagementLeaveClan, new RouteInfo() { Action="clans/membership/leave_clan", ModifiesData=true } },
		{ RESTfulActionType.CurrencyConsumePending, new RouteInfo() { Action="currency/consume_pending_currency", ModifiesData=true } },
		{ RESTfulActionType.CurrencyExchange, new RouteInfo() { Action="currency/exchange_currency", ModifiesData=true } },
		{ RESTfulActionType.CurrencyGetAll, new RouteInfo() { Action="currency/currency_get_all", ModifiesData=false } },
		{ RESTfulActionType.CurrencyGetPending, new RouteInfo() { Action="currency/get_pending_currency", ModifiesData=false } },

		{ RESTfulActionType.DebugAchievementsProgressAchievement, new RouteInfo() { Action="debug/achievements/progress_achievement", ModifiesData=true } },
		{ RESTfulActionType.DebugAchievementsResetAchievement, new RouteInfo() { Action="debug/achievements/reset_achievement", ModifiesData=true } },
		{ RESTfulActionType.DebugCardsAwardCards, new RouteInfo() { Action="Debug/Cards/AwardCards", ModifiesData=true } },
		{ RESTfulActionType.DebugCardsGetAllCards, new RouteInfo() { Action="debug/cards/get_all_cards", ModifiesData=true } },
		{ RESTfulActionType.DebugChestAwardChest, new RouteInfo() { Action="debug/chest/award_chest", ModifiesData=true } },
		{ RESTfulActionType.DebugChestSetQuestType, new RouteInfo() { Action="debug/chest/set_quest_type", ModifiesData=true } },
		{ RESTfulActionType.DebugChestSetTimer, new RouteInfo() { Action="debug/chest/set_timer", ModifiesData=true } },
		{ RESTfulActionType.DebugCurrencyAwardCurrency, new RouteInfo() { Action="Debug/Currency/AwardCurrency", ModifiesData=true } },
		{ RESTfulActionType.DebugExperienceAwardExperience, new RouteInfo() { Action="debug/experience/award_experience", ModifiesData=true } },
		{ RESTfulActionType.DebugNpgpReset, new RouteInfo() { Action="debug/ftue/npgp_reset", ModifiesData=true } },
		{ RESTfulActionType.DebugNpgpToggle, new RouteInfo() { Action="debug/ftue/npgp_toggle", ModifiesData=true } },
		{ RESTfulActionType.DebugPlayerDataPurgeData, new RouteInfo() { Action="debug/player_data/purge_data", ModifiesData=true } },
		{ RESTfulActionType.DebugPlayerDataResetLevel, new RouteInfo() { Action="debug/player_data/reset_level", ModifiesData=true } },
		{ RESTfulActionType.DebugTrophiesAwardTrophies, new RouteInfo() { Action="debug/trophies/award_trophies", ModifiesData=true } },
		{ RESTfulActionType.DebugQuestsComplete, new RouteInfo() { Action="debug/quests/complete", ModifiesData=true } },
		{ RESTfulActionType.DebugSessionHandlingExpire, new RouteInfo() { Action="debug/session_handling/expire", ModifiesData=true } },
		{ RESTfulActionType.DebugShopCardWeights, new RouteInfo() { Action="debug/shop/card_weights", ModifiesData=false } },
		{ RESTfulActionType.DebugShopForceRefresh, new RouteInfo() { Action="debug/shop/force_shop_refresh", ModifiesData=true} },
		{ RESTfulActionType.DebugBattlesReset, new RouteInfo() { Action="debug/battles/reset_battles", ModifiesData=true} },
		{ RESTfulActionType.DebugBattleStatChange, new RouteInfo() { Action="debug/battles/change_battle_stat", ModifiesData=true} },
		{ RESTfulActionType.DebugBattleStatReset, new RouteInfo() { Action="debug/battles/reset_battle_stat", ModifiesData=true} },

		{ RESTfulActionType.FtueCheck, new RouteInfo() { Action="ftue/npgp_check", ModifiesData=false } },
		{ RESTfulActionType.FtueCompleted, new RouteInfo() { Action="ftue/npgp_completed", ModifiesData=true } },
		{ RESTfulActionType.FtueGetNpgp, new RouteInfo() { Action="ftue/get_npgp", ModifiesData=false } },
		{ RESTfulActionType.FtueGetTutorialServer, new RouteInfo() { Action="ftue/get_tutorial_server", ModifiesData=false } },
		{ RESTfulActionType.FtueToggle, new RouteInfo() { Action="ftue/npgp_toggle", ModifiesData=true } },
		{ RESTfulActionType.LeaderboardsGetList, new RouteInfo() { Action="leaderboards/get_list", ModifiesData=false } },
		{ RESTfulActionType.MatchMakingCancel, new RouteInfo() { Action="match_making/cancel", ModifiesData=true } },
		{ RESTfulActionType.MatchMakingPoll, new RouteInfo() { Action="match_making/poll", ModifiesData=false } },
		{ RESTfulActionType.MatchMakingRequest, new RouteInfo() { Action="match_making/request", ModifiesData=true } },
		{ RESTfulActionType.MatchMakingRequestNewServer, new RouteInfo() { Action="match_making/request_new_server", ModifiesData=true } },
		{ RESTfulActionType.MessagingGetMessages, new RouteInfo() { Action="messaging/get_messages", ModifiesData=false } },
		{ RESTfulActionType.MessagingCheckUnreadMessages, new RouteInfo() { Action="messaging/check_unread_messages", ModifiesData=false } },
		{ RESTfulActionType.ProfileGetLevel, new RouteInfo() { Action="profile/get_level", ModifiesData=false } },
		{ RESTfulActionType.ProfileGetProfile, new RouteInfo() { Action="profile/get_profile", ModifiesData=true } },
		{ RESTfulActionType.ProfileLevelUp, new RouteInfo() { Action="profile/level_up", ModifiesData=true } },
		{ RESTfulActionType.ProfileNameChange, new RouteInfo() { Action="profile/name_change", ModifiesData=true } },
		{ RESTfulActionType.RanksGetPlayerRanking, new RouteInfo() { Action="ranks/get_player_ranking", ModifiesData=false } },
		{ RESTfulActionType.ShopBuyItem, new RouteInfo() { Action="shop/buy_item", ModifiesData=true } },
		{ RESTfulActionType.ShopConsumeIAP, new RouteInfo() { Action="shop/consume_iap", ModifiesData=true } },
		{ RESTfulActionType.ShopInfo, new RouteInfo() { Action="shop/shop_info", ModifiesData=false } },
		{ RESTfulActionType.ShopSetCardsFlipped, new RouteInfo() { Action="shop/set_cards_flipped", ModifiesData=true } },
	};


	public RESTfulActionType ActionType { get; private set; }
	public Dictionary<string,object> Data { get; private set; }
	public Dictionary<string,object> ResponseData { get; private set; }
	/// <summary>
	/// Reset to None at each send and then set from the response. RESTfulServerCallManager treats
	/// any value other than None that is outside its whitelist as a failed call.
	/// </summary>
	public ErrorCode ResponseErrorCode { get; private set; }
	public string ResponseErrorMessage { get; private set; }
	/// <summary>
	/// Counts every send, including the automatic resend after a version override.
	/// </summary>
	public int SendAttempts { get; private set; }
	/// <summary>
	/// Not cleared by send, so a response without a usable server_time leaves the value from an
	/// earlier response in place.
	/// </summary>
	public DateTime? ServerTime { get; private set; }

	/// <summary>
	/// Looked up from the static route table for ActionType on every read.
	/// </summary>
	public bool ModifiesData
	{
		get
		{
			RouteInfo info = ACTIONS[ActionType];
			return info.ModifiesData;
		}
	}


	#region Creation
	/// <summary>
	/// Stores the caller's dictionary reference as Data, so fields added during send also appear in
	/// the caller's dictionary. A null is replaced with a new dictionary at send time.
	/// </summary>
	public RESTfulServerCallBase(RESTfulActionType action, Dictionary<string,object> additional_data = null)
	{
		ActionType = action;
		Data = additional_data;
	}
	#endregion


	#region GCServerRelay

	/// <summary>
	/// Prepares one attempt, and subclasses call it before sending. Clearing the response fields
	/// lets a resend of the same object start from a clean state. The route is written on every
	/// attempt, overwriting any KEY_ACTION the caller supplied.
	/// </summary>
	public override void send()
	{
		SendAttempts++;
		ResponseErrorCode = ErrorCode.None;
		ResponseErrorMessage = string.Empty;
		ResponseData = null;
		Data = Data ?? new Dictionary<string, object>();
		RouteInfo info = ACTIONS[ActionType];
		Data[KEY_ACTION] = info.Action;
	}

	protected override void process_server_response(Dictionary<string,object> server_response)
	{
		// server_time may arrive as a DateTimeOffset or as a string; both are converted to UTC,
		// and a string that does not parse is ignored.
		if( server_response.ContainsKey(KEY_SERVER_TIME) )
		{
			if( server_response[KEY_SERVER_TIME] is DateTimeOffset )
			{
				ServerTime = ((DateTimeOffset) server_response[KEY_SERVER_TIME]).UtcDateTime;
			}
			else
			{
				string server_time = null;
				DateTimeOffset parsed_time;
				if( DictHelper.try_get_object(server_response, KEY_SERVER_TIME, out server_time)
				    && DateTimeOffset.TryParse(server_time, out parsed_time) )
				{
					ServerTime = parsed_time.UtcDateTime;
				}
			}
		}
		// An "errorstr" key marks a server error, and its numeric code comes from "code"; for
		// example, 16 becomes TOKEN_EXPIRED. The finished event is raised after the static events
		// below, so their listeners run first.
		if( server_response.ContainsKey("errorstr") )
		{
			ResponseErrorCode = (ErrorCode) Convert.ToInt32(server_response["code"]);
			ResponseErrorMessage = server_response["errorstr"] as string;

			if( ResponseErrorCode == ErrorCode.TOKEN_EXPIRED 
			   || ResponseErrorCode == ErrorCode.TOKEN_INVALID )
			{
				// Notify that the session is no longer valid.
				if( on_restful_server_call_session_expired_event != null )
				{
					on_restful_server_call_session_expired_event();
				}
			}
			else if( ResponseErrorCode == ErrorCode.INVALID_VERSION )
			{
				// Notify that an update is required.
				if( on_restful_server_call_update_required_event != null )
				{
					on_restful_server_call_update_required_event();
				}
			}
			invoke_on_call_finished_event();
		}
		else
		{
			// Without errorstr the response must hold a boolean "success". A false value is
			// reported as UnknownError with a fixed message.
			if( ! (bool) server_response["success"] )
			{
				ResponseErrorCode = ErrorCode.UnknownError;
				ResponseErrorMessage = "Unknown Error";
				invoke_on_call_finished_event();
			}
			else
			{
				ResponseErrorCode = ErrorCode.None;
				// ResponseData is null when "data" is missing or is not a string-keyed dictionary.
				ResponseData = server_response["data"] as Dictionary<string,object>;

				int new_version = 0;
				// When an integer override is found, the same call is sent again. For {"override":
				// 5} the hook receives 5 before the resend, and the finished event waits for the
				// reply to that second send.
				if( DictHelper.try_get_int(ResponseData, KEY_OVERRIDE, out new_version) )
				{
					on_version_override(new_version);
					send();
				}
				else
				{
					invoke_on_call_finished_event();
				}
			}
		}
	}

	/// <summary>
	/// Hook for subclasses to react before the override resend; the base version does nothing.
	/// </summary>
	protected virtual void on_version_override(int version_override)
	{
		// no-op
	}
	#endregion
}
