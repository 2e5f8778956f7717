// Stand-in for the game's servers: the REST calls around battles (match making, battle status with
// the results of finished battles, the tutorial battle's server and its award). The battles
// themselves run on the socket.io battle server (BattleServer).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	internal static class BattleCalls
	{
		public static void register(Action<string, bool, Func<Call, JsonObject>> add)
		{
			add("match_making/request", true, request);
			add("match_making/poll", true, poll);
			add("match_making/cancel", true, cancel);
			add("match_making/request_new_server", true, call => new JsonObject());
			add("battles/get_battle_status", true, status);
			add("battles/award_player_tutorial_end", true, award_tutorial);
			add("ftue/get_tutorial_server", true, tutorial_server);
			add("debug/battles/reset_battles", true, reset);
		}

		private static JsonObject match_json(BattleMatch match)
		{
			return new JsonObject() { ["token"] = match.Token, ["server_token"] = match.ServerToken };
		}

		/// <summary>An open battle is answered at once (to reconnect); otherwise the request waits for the next poll.</summary>
		private static JsonObject request(Call call)
		{
			BattleMatch live = BattleServer.live_match(call.Account.GcId);
			if (live != null)
			{
				return match_json(live);
			}
			int arena = (int)J.num(call.Data, "arena_id", Rules.arena_id(call.Player));
			BattleServer.Queue[call.Account.GcId] = new BattleMatch() { Arena = arena, Training = J.flag(call.Data, "training") == true };
			return new JsonObject();
		}

		/// <summary>A waiting request is matched with the bot opponent.</summary>
		private static JsonObject poll(Call call)
		{
			BattleMatch live = BattleServer.live_match(call.Account.GcId);
			BattleMatch waiting;
			if (live == null && BattleServer.Queue.TryGetValue(call.Account.GcId, out waiting))
			{
				BattleServer.Queue.Remove(call.Account.GcId);
				live = BattleServer.add_match(call.Account.GcId, waiting.Arena, waiting.Training);
			}
			return live == null ? new JsonObject() : match_json(live);
		}

		/// <summary>Drops the waiting request and a match nobody has connected to yet.</summary>
		private static JsonObject cancel(Call call)
		{
			BattleServer.Queue.Remove(call.Account.GcId);
			BattleMatch live = BattleServer.live_match(call.Account.GcId);
			if (live != null && live.Game == null)
			{
				BattleServer.Matches.Remove(live.Token);
			}
			return new JsonObject();
		}

		/// <summary>Results of finished ranked battles (each answered once, by battle token), and the open battle's tokens.</summary>
		private static JsonObject status(Call call)
		{
			JsonObject rewards = new JsonObject();
			foreach (BattleMatch match in BattleServer.Matches.Values.Where(x => x.GcId == call.Account.GcId && x.Rewards != null && x.TutorialId == null).ToList())
			{
				rewards[match.Token] = match.Rewards;
				BattleServer.Matches.Remove(match.Token);
			}
			JsonObject answer = new JsonObject() { ["rewards"] = rewards };
			BattleMatch live = BattleServer.live_match(call.Account.GcId);
			if (live != null && live.Game != null)
			{
				answer["battle_token"] = live.Token;
				answer["server_token"] = live.ServerToken;
			}
			return answer;
		}

		private static JsonObject tutorial_server(Call call)
		{
			string server_token = GameData.new_token();
			BattleServer.TutorialServers[server_token] = call.Account.GcId;
			return new JsonObject() { ["server_token"] = server_token, ["tutorial_battle"] = call.str("tutorial_battle", false) };
		}

		/// <summary>The result of a tutorial battle the player won, once.</summary>
		private static JsonObject award_tutorial(Call call)
		{
			BattleMatch match;
			if (!BattleServer.Matches.TryGetValue(call.str("battle_token"), out match) || match.GcId != call.Account.GcId || match.TutorialId == null || match.Rewards == null || match.Game.WinnerId != match.Game.Player.Id)
			{
				throw new CallError(GameServerHost.CODE_NOT_ALLOWED, "no won tutorial battle " + call.str("battle_token"));
			}
			BattleServer.Matches.Remove(match.Token);
			return match.Rewards;
		}

		private static JsonObject reset(Call call)
		{
			BattleServer.Queue.Remove(call.Account.GcId);
			foreach (BattleMatch match in BattleServer.Matches.Values.Where(x => x.GcId == call.Account.GcId).ToList())
			{
				if (match.Connection != null)
				{
					match.Connection.close();
				}
				BattleServer.Matches.Remove(match.Token);
			}
			return new JsonObject();
		}
	}
}
