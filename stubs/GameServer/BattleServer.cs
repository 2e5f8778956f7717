// Stand-in for the game's battle server (EnvironmentManager.BattleURL, socket.io at /socket.io/):
// the matches that match making makes, the player's connection to one, their clock (turn timers,
// mulligan, tutorial pauses), and the result written back to the player's state when a battle ends.
// Kept in memory; a server restart ends open battles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace GameServer
{
	internal sealed class BattleMatch
	{
		public string Token;
		public string ServerToken;
		public string GcId;
		public string TutorialId;
		public int Arena;
		public bool Training;
		public BattleGame Game;
		public SocketIoConnection Connection;
		/// <summary>The answer section of the result, set once the battle is over.</summary>
		public JsonObject Rewards;

		public bool IsLive { get { return Game == null || !Game.Over; } }
	}

	internal static class BattleServer
	{
		public const string PATH = "/socket.io";
		private const int TICK_MS = 250;

		public static readonly Dictionary<string, BattleMatch> Matches = new Dictionary<string, BattleMatch>();
		/// <summary>gc_id to the match making request (arena, training) waiting for the next poll.</summary>
		public static readonly Dictionary<string, BattleMatch> Queue = new Dictionary<string, BattleMatch>();
		/// <summary>Server tokens of tutorial battles to the gc_id they were given to.</summary>
		public static readonly Dictionary<string, string> TutorialServers = new Dictionary<string, string>();

		/// <summary>Serves the battle socket on the host's app; called while the host is built.</summary>
		public static void map(WebApplication app)
		{
			lock (GameServerHost.Lock)
			{
				Matches.Clear();
				Queue.Clear();
				TutorialServers.Clear();
			}
			SocketIoServer.map(app, PATH, on_open, on_event, on_close);
			Timer ticker = new Timer(x => tick(), null, TICK_MS, TICK_MS);
			app.Lifetime.ApplicationStopping.Register(() => ticker.Dispose());
		}

		/// <summary>Lets each open battle's time run (BattleGame.tick) and sends what that says.</summary>
		private static void tick()
		{
			lock (GameServerHost.Lock)
			{
				try
				{
					foreach (BattleMatch match in Matches.Values.Where(x => x.Game != null && !x.Game.Over).ToList())
					{
						match.Game.tick(match.Connection != null);
						flush(match);
					}
				}
				catch (Exception e)
				{
					GameServerHost.write_log("battle clock failed: " + e);
				}
			}
		}

		public static BattleMatch live_match(string gc_id)
		{
			return Matches.Values.FirstOrDefault(x => x.GcId == gc_id && x.IsLive && x.TutorialId == null);
		}

		public static BattleMatch add_match(string gc_id, int arena, bool training, string token = null, string tutorial_id = null)
		{
			BattleMatch match = new BattleMatch() { Token = token ?? GameData.new_token(), ServerToken = GameData.new_token(), GcId = gc_id, Arena = arena, Training = training, TutorialId = tutorial_id };
			Matches[match.Token] = match;
			return match;
		}

		/// <summary>
		/// A connection names its match by match_token and server_token (a tutorial battle by the server
		/// token from ftue/get_tutorial_server and its own match token); the first connection starts the
		/// battle, a later one is a reconnect.
		/// </summary>
		private static void on_open(SocketIoConnection connection)
		{
			lock (GameServerHost.Lock)
			{
				string token = connection.query("match_token") ?? string.Empty;
				string server_token = connection.query("server_token") ?? string.Empty;
				string player_id = connection.query("player_id");
				BattleMatch match;
				string gc_id;
				if (!Matches.TryGetValue(token, out match) && TutorialServers.TryGetValue(server_token, out gc_id) && token.Length > 0)
				{
					TutorialServers.Remove(server_token);
					match = add_match(gc_id, 0, false, token, connection.query("tutorial_id") ?? string.Empty);
					match.ServerToken = server_token;
				}
				Account account = match == null ? null : GameData.find_by_gc_id(match.GcId);
				if (account == null || match.ServerToken != server_token || !match.IsLive || string.IsNullOrEmpty(player_id) || (match.Game != null && match.Game.Player.Id != player_id))
				{
					GameServerHost.write_log("battle: refused connection for match " + token);
					connection.emit("unauthorized", new JsonObject() { ["message"] = "no open battle for this match" });
					connection.close();
					return;
				}
				if (match.Connection != null && match.Connection != connection)
				{
					match.Connection.close();
				}
				match.Connection = connection;
				connection.Tag = match;
				bool reconnect = match.Game != null;
				if (!reconnect)
				{
					string name = connection.query("player_name");
					match.Game = BattleGame.create(account.Player, player_id, string.IsNullOrEmpty(name) ? account.PlayerName : name, match.Arena, match.Training, match.TutorialId, token.GetHashCode(), DateTimeOffset.UtcNow.ToUnixTimeSeconds());
				}
				match.Game.send_start(reconnect);
				flush(match);
			}
		}

		private static void on_event(SocketIoConnection connection, string name, JsonNode payload)
		{
			lock (GameServerHost.Lock)
			{
				BattleMatch match = connection.Tag as BattleMatch;
				if (match == null || match.Connection != connection)
				{
					return;
				}
				match.Game.handle(name, payload as JsonObject);
				flush(match);
			}
		}

		private static void on_close(SocketIoConnection connection)
		{
			lock (GameServerHost.Lock)
			{
				BattleMatch match = connection.Tag as BattleMatch;
				if (match != null && match.Connection == connection)
				{
					match.Connection = null;
				}
			}
		}

		/// <summary>Sends what the battle has to say, and writes the result once it is over.</summary>
		private static void flush(BattleMatch match)
		{
			foreach (KeyValuePair<string, JsonObject> message in match.Game.Outbox)
			{
				if (match.Connection != null)
				{
					match.Connection.emit(message.Key, message.Value);
				}
			}
			match.Game.Outbox.Clear();
			if (match.Game.Over && match.Rewards == null)
			{
				write_result(match);
			}
		}

		/// <summary>
		/// Ranked battles move trophies (win +, loss - down to 0), battle counts, the win streak, the
		/// highest arena and battlesWon quest objectives, and a ranked win puts a ranked chest into a
		/// free slot, as a won tutorial battle not yet completed puts its tutorial chest there; training
		/// and tutorial battles change nothing else. Ranked and training battles go
		/// into the player's battle history. Rewards is the answer section the client's BattleRewards
		/// and PlayerRankingManager read.
		/// </summary>
		private static void write_result(BattleMatch match)
		{
			BattleGame game = match.Game;
			Account account = GameData.find_by_gc_id(match.GcId);
			PlayerState player = account.Player;
			int result = game.Tie ? 2 : game.WinnerId == game.Player.Id ? 1 : 0;
			long trophies = 0;
			if (!match.Training && match.TutorialId == null)
			{
				trophies = result == 1 ? BattleGame.rule("trophies_win") : result == 0 ? -Math.Min(player.Trophies, BattleGame.rule("trophies_loss")) : 0;
				player.Trophies += trophies;
				player.BattlesWon += result == 1 ? 1 : 0;
				player.BattlesLost += result == 0 ? 1 : 0;
				player.BattlesTied += result == 2 ? 1 : 0;
				player.WinStreak = result == 1 ? player.WinStreak + 1 : 0;
				player.MaxArena = Math.Max(player.MaxArena, Rules.arena_id(player));
				if (result == 1 && player.Quest != null && player.Quest.Objectives != null)
				{
					foreach (ObjectiveState objective in player.Quest.Objectives.Where(x => x.Type == "battlesWon"))
					{
						objective.Current++;
					}
				}
			}
			BattleSide bot = game.Sides[1];
			match.Rewards = new JsonObject()
			{
				["trophies"] = trophies,
				["battleResults"] = result,
				["opponentName"] = bot.Name,
				["towerHealth"] = game.tower(game.Player).Hp,
				["towerHealthStart"] = game.Player.TowerHpStart,
				["opponentTowerHealth"] = game.tower(bot).Hp,
				["opponentTowerHealthStart"] = bot.TowerHpStart,
				["arena_info"] = new JsonObject() { ["id"] = match.Arena },
				["ranking"] = Rules.ranking(player),
			};
			if (player.Quest != null)
			{
				match.Rewards["quest"] = Rules.chest_json(player.Quest);
			}
			JsonObject chest = result == 1 && !match.Training && match.TutorialId == null ? ChestShopCalls.award_ranked_chest(player, match.Arena, match.Token) : null;
			string tutorial_chest = match.TutorialId == null ? null : BattleGame.tutorial_chest(player, match.TutorialId);
			if (result == 1 && tutorial_chest != null)
			{
				chest = ChestShopCalls.award_ranked_chest(player, match.Arena, match.Token, tutorial_chest);
			}
			if (chest != null)
			{
				match.Rewards["chest"] = new JsonArray(chest);
			}
			if (match.TutorialId == null)
			{
				PlayerCalls.record_battle(account, match);
			}
			GameData.save_state();
			GameServerHost.write_log(string.Format("battle {0} over: {1} for {2} ({3:+0;-0;0} trophies)", match.Token, result == 1 ? "win" : result == 0 ? "loss" : "tie", account.PlayerName, trophies));
		}
	}
}
