// Stand-in for the game's servers: the achievement calls (the achievements relay's get/post/reset/
// progress and the REST grouped list and claim) and the arena list of the server stand-in.
// Progress comes from the player's state (the stat a group names) or from what the client posted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	internal static class AchievementArenaCalls
	{
		private const int CARD_LOCKED = 1;
		private const int CARD_UNLOCKED_BUT_UNSEEN = 3;
		private const int CARD_UNLOCKED = 4;

		public static void register(Action<string, bool, Func<Call, JsonObject>> add)
		{
			add("achievements/get_achievements", true, get_achievements);
			add("achievements/post", true, post);
			add("achievements/reset_achievement", true, reset);
			add("achievements/progress_achievement", true, progress);
			add("achievements/get_achievements_grouped", true, get_grouped);
			add("achievements/claim_achievement", true, claim);
			add("arenas/get_arenas_info", true, arenas);
		}

		private static IEnumerable<JsonObject> groups()
		{
			return GameData.def_arr("achievements").Select(x => x as JsonObject).Where(x => x != null);
		}

		private static List<JsonObject> tiers(JsonObject group)
		{
			return (group["tiers"] as JsonArray ?? new JsonArray()).Select(x => x as JsonObject).Where(x => x != null).ToList();
		}

		private static long stat(PlayerState player, string name)
		{
			switch (name)
			{
				case "cards_owned": return player.Cards.Count;
				case "cards_upgraded": return player.CardsUpgraded;
				case "chests_opened": return player.ChestsOpened;
				case "battles_won": return player.BattlesWon;
			}
			return 0;
		}

		private static AchievementState state(PlayerState player, string identifier)
		{
			AchievementState state;
			if (!player.Achievements.TryGetValue(identifier, out state))
			{
				state = new AchievementState();
				player.Achievements[identifier] = state;
			}
			return state;
		}

		private static double amount(PlayerState player, JsonObject group, JsonObject tier)
		{
			double target = J.num(tier, "target", 1);
			double posted = player.Achievements.ContainsKey(J.str(tier, "identifier")) ? player.Achievements[J.str(tier, "identifier")].Posted : 0;
			return Math.Min(target, Math.Max(stat(player, J.str(group, "stat")), posted));
		}

		private static JsonObject known_tier(string identifier)
		{
			JsonObject tier = groups().SelectMany(tiers).FirstOrDefault(x => J.str(x, "identifier") == identifier);
			if (tier == null)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "unknown achievement " + identifier);
			}
			return tier;
		}

		private static JsonObject get_achievements(Call call)
		{
			JsonArray list = new JsonArray();
			foreach (JsonObject group in groups())
			{
				// AchievementTier reads each reward amount as a double, as it does progress and target.
				JsonObject reward = new JsonObject();
				foreach (KeyValuePair<string, JsonNode> amount in group["reward"] as JsonObject ?? new JsonObject())
				{
					reward[amount.Key] = J.dbl(J.num(group["reward"] as JsonObject, amount.Key, 0));
				}
				string additional_data = J.text(new JsonObject() { ["reward"] = reward });
				foreach (JsonObject tier in tiers(group))
				{
					string identifier = J.str(tier, "identifier");
					list.Add(new JsonObject()
					{
						["identifier"] = identifier,
						["name"] = J.str(group, "name"),
						["description"] = J.str(tier, "description"),
						["progress"] = J.dbl(amount(call.Player, group, tier)),
						["target"] = J.dbl(J.num(tier, "target", 1)),
						["hidden"] = false,
						["claimed"] = call.Player.Achievements.ContainsKey(identifier) && call.Player.Achievements[identifier].Claimed,
						["additional_data"] = additional_data,
					});
				}
			}
			return new JsonObject() { ["achievements"] = list };
		}

		private static JsonObject post(Call call)
		{
			foreach (JsonNode node in call.Data["achievements"] as JsonArray ?? new JsonArray())
			{
				JsonObject posted = node as JsonObject;
				string identifier = J.str(posted, "identifier");
				if (identifier != null && groups().SelectMany(tiers).Any(x => J.str(x, "identifier") == identifier))
				{
					state(call.Player, identifier).Posted = J.num(posted, "progress", 0);
				}
			}
			return new JsonObject();
		}

		private static JsonObject reset(Call call)
		{
			string identifier = J.str(known_tier(call.str("identifier")), "identifier");
			call.Player.Achievements.Remove(identifier);
			return new JsonObject();
		}

		private static JsonObject progress(Call call)
		{
			string identifier = J.str(known_tier(call.str("identifier")), "identifier");
			state(call.Player, identifier).Posted = call.num("amount");
			return new JsonObject();
		}

		private static JsonObject get_grouped(Call call)
		{
			JsonArray list = new JsonArray();
			foreach (JsonObject group in groups())
			{
				List<JsonObject> group_tiers = tiers(group);
				list.Add(new JsonObject()
				{
					["name"] = J.str(group, "name"),
					["group_name"] = J.str(group, "group_name"),
					["group_id"] = J.num(group, "group_id", 0).ToString(),
					["levels"] = group_tiers.Count.ToString(),
					["reward"] = J.text(group["reward"] ?? new JsonObject()),
					["achievement_completed"] = group_tiers.All(x => call.Player.Achievements.ContainsKey(J.str(x, "identifier")) && call.Player.Achievements[J.str(x, "identifier")].Claimed),
				});
			}
			return new JsonObject() { ["achievements"] = list };
		}

		/// <summary>Claims the group's first unclaimed tier when it is complete and pays the group's reward.</summary>
		private static JsonObject claim(Call call)
		{
			long group_id = call.num("group_id");
			JsonObject group = groups().FirstOrDefault(x => J.num(x, "group_id", -1) == group_id);
			if (group == null)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "unknown achievement group " + group_id);
			}
			PlayerState player = call.Player;
			JsonObject tier = tiers(group).FirstOrDefault(x => !(player.Achievements.ContainsKey(J.str(x, "identifier")) && player.Achievements[J.str(x, "identifier")].Claimed));
			if (tier == null || amount(player, group, tier) < J.num(tier, "target", 1))
			{
				throw new CallError(GameServerHost.CODE_NOT_ALLOWED, "nothing to claim in group " + group_id);
			}
			state(player, J.str(tier, "identifier")).Claimed = true;
			JsonObject reward = group["reward"] as JsonObject;
			long xp = J.num(reward, "xp", 0);
			long gems = J.num(reward, "gems", 0);
			player.Gems += gems;
			return new JsonObject()
			{
				["leveling"] = Rules.add_xp(player, xp),
				["currencies"] = Rules.currencies(player),
				["rewarded"] = new JsonObject() { ["xp"] = xp, ["gems"] = gems },
			};
		}

		private static JsonObject arenas(Call call)
		{
			PlayerState player = call.Player;
			player.MaxArena = Math.Max(player.MaxArena, Rules.arena_id(player));
			JsonArray arenas = new JsonArray();
			foreach (JsonNode node in GameData.def_arr("arenas"))
			{
				JsonObject info = node["info"] as JsonObject;
				bool locked = J.num(info, "arena_id", 0) > player.MaxArena;
				JsonObject cards = new JsonObject();
				foreach (JsonNode card in node["cards"] as JsonArray ?? new JsonArray())
				{
					cards[(string)card] = locked ? CARD_LOCKED : (player.Cards.ContainsKey((string)card) ? CARD_UNLOCKED : CARD_UNLOCKED_BUT_UNSEEN);
				}
				arenas.Add(new JsonObject() { ["info"] = J.copy(info), ["loot"] = J.copy(node["loot"]), ["locked"] = locked, ["cards"] = cards });
			}
			return new JsonObject() { ["max_time_per_request"] = J.num(GameData.Defs, "max_time_per_request", 28800), ["arenas"] = arenas };
		}
	}
}
