// Stand-in for the game's servers: the player calls of the REST server stand-in (game data init,
// currencies, level, ranking, profile, tutorials, leaderboards, battle history) and the debug
// awards and tutorial toggle of the game's debug menu.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	internal static class PlayerCalls
	{
		private const string KEY_TUTORIALS_COMPLETE_AWARD = "TutorialManager::TutorialsCompleteAward";

		public static void register(Action<string, bool, Func<Call, JsonObject>> add)
		{
			add("account/init_game_data", true, call => new JsonObject());
			add("Account/get_countries", true, call => new JsonObject() { ["countries"] = J.copy(GameData.def_obj("countries")) });
			add("currency/currency_get_all", true, call => new JsonObject() { ["currencies"] = Rules.currencies(call.Player) });
			add("currency/exchange_currency", true, exchange_currency);
			add("profile/get_level", true, call => new JsonObject() { ["leveling"] = Rules.leveling(call.Player, call.Player.Level) });
			add("profile/level_up", true, call => new JsonObject() { ["leveling"] = Rules.leveling(call.Player, call.Player.Level), ["currencies"] = Rules.currencies(call.Player) });
			add("ranks/get_player_ranking", true, call => new JsonObject() { ["ranking"] = Rules.ranking(call.Player) });
			add("profile/get_profile", true, get_profile);
			add("profile/name_change", true, name_change);
			add("ftue/get_npgp", true, get_npgp);
			add("ftue/npgp_check", true, get_npgp);
			add("ftue/npgp_completed", true, set_tutorials);
			add("ftue/npgp_toggle", true, set_tutorials);
			add("debug/ftue/npgp_toggle", true, set_tutorials);
			add("leaderboards/get_list", true, leaderboards);
			add("activity/get_battle_history", true, battle_history);
			add("Debug/Currency/AwardCurrency", true, debug_award_currency);
			add("debug/experience/award_experience", true, call => new JsonObject() { ["leveling"] = Rules.add_xp(call.Player, call.num("amount")) });
			add("debug/trophies/award_trophies", true, debug_award_trophies);
		}

		/// <summary>Gems for the soft currency that item_cost (the total a purchase needs) lacks, at the definitions' rate; exchange "false" only quotes.</summary>
		private static JsonObject exchange_currency(Call call)
		{
			string from = call.str("exchange_from");
			string to = call.str("exchange_to");
			long item_cost = call.num("item_cost");
			long per_gem = J.num(GameData.Defs, "exchange_soft_per_gem", 10);
			if (from != "gems" || to != "soft" || item_cost <= 0 || per_gem <= 0)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, string.Format("cannot exchange {0} to {1}", from, to));
			}
			long amount = Math.Max(0, item_cost - call.Player.Soft);
			long cost = (amount + per_gem - 1) / per_gem;
			if (J.flag(call.Data, "exchange") != true)
			{
				return new JsonObject() { ["exchange_cost"] = new JsonObject() { [from] = cost }, ["receive_amount"] = new JsonObject() { [to] = amount } };
			}
			Rules.spend(call.Player, from, cost);
			call.Player.Soft += amount;
			return new JsonObject()
			{
				["exchanged"] = new JsonObject() { [from] = cost },
				["received"] = new JsonObject() { [to] = amount },
				["currencies"] = Rules.currencies(call.Player),
			};
		}

		private static JsonObject profile(Account account)
		{
			PlayerState player = account.Player;
			JsonObject level = Rules.leveling(player, player.Level);
			ClanState clan = GameData.clan_of(account);
			List<BattleRecord> ranked = player.History.Where(x => !x.Training).ToList();
			JsonObject clan_info = clan == null ? new JsonObject() : new JsonObject() { ["clan_id"] = clan.Id, ["icon"] = clan.Icon, ["name"] = clan.Name, ["clan_role"] = ClanCalls.role(clan, account), ["clan_tag"] = clan.Tag };
			return new JsonObject()
			{
				["profile"] = new JsonObject()
				{
					["arena_id"] = Rules.arena_id(player),
					["max_arena_id"] = player.MaxArena,
					["deck"] = Rules.deck(player, player.ActiveDeck),
					["level"] = player.Level,
					["xp"] = player.Xp,
					["tower_hp"] = J.num(level, "tower_hp", 0),
					["coin_hp"] = J.num(level, "coin_hp", 0),
					["display_name"] = account.PlayerName ?? string.Empty,
					["player_tag"] = account.PlayerTag,
					["trophies"] = player.Trophies,
					["clan"] = clan_info,
					["stats"] = new JsonObject()
					{
						["clan"] = new JsonObject() { ["cards_gifted_all_time"] = 0, ["cards_gifted_this_week"] = 0, ["iap_gifted_all_time"] = 0, ["iap_gifted_this_week"] = 0 },
						["legendary"] = new JsonObject() { ["best_season_trophies"] = 0, ["last_season_trophies"] = 0, ["total_trophies_earned"] = 0 },
						["standard"] = new JsonObject() { ["battles_won"] = player.BattlesWon, ["cards_found"] = player.Cards.Count, ["highest_trophy_count"] = Math.Max(player.Trophies, ranked.Select(x => Math.Max(x.Trophies, x.Trophies + x.TrophyDelta)).DefaultIfEmpty(0).Max()), ["towers_destroyed"] = ranked.Count(x => x.OpponentTower <= 0) },
						["tournament"] = new JsonObject() { ["cards_won"] = 0, ["tournament_played"] = 0, ["tournament_won"] = 0 },
					},
				},
			};
		}

		private static JsonObject get_profile(Call call)
		{
			string tag = call.str("player_tag", false);
			Account account = string.IsNullOrEmpty(tag) ? call.Account : GameData.find_by_tag(tag);
			if (account == null)
			{
				throw new CallError(GameServerHost.CODE_USER_NOT_EXISTS, "no player " + tag);
			}
			return profile(account);
		}

		private static JsonObject name_change(Call call)
		{
			string name = call.str("name").Trim();
			if (name.Length == 0)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "empty name");
			}
			call.Account.PlayerName = name;
			return profile(call.Account);
		}

		private static JsonObject get_npgp(Call call)
		{
			JsonObject ftue = new JsonObject();
			foreach (KeyValuePair<string, bool> entry in call.Player.Ftue)
			{
				ftue[entry.Key] = entry.Value;
			}
			return new JsonObject() { ["ftue"] = ftue, ["rewards"] = new JsonObject() { [KEY_TUTORIALS_COMPLETE_AWARD] = J.num(GameData.Defs, "tutorial_reward_gems", 0) } };
		}

		/// <summary>Stores the sent tutorial flags (items: a JSON object, or one as text); the first completion award pays gems.</summary>
		private static JsonObject set_tutorials(Call call)
		{
			JsonObject items = call.Data["items"] as JsonObject;
			try
			{
				items = items ?? JsonNode.Parse(call.str("items")) as JsonObject;
			}
			catch (Exception)
			{
				items = null;
			}
			if (items == null)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "items is not a JSON object");
			}
			PlayerState player = call.Player;
			bool awarded = player.Ftue.ContainsKey(KEY_TUTORIALS_COMPLETE_AWARD) && player.Ftue[KEY_TUTORIALS_COMPLETE_AWARD];
			foreach (KeyValuePair<string, JsonNode> item in items)
			{
				player.Ftue[item.Key] = J.flag(items, item.Key) == true;
			}
			JsonObject answer = get_npgp(call);
			if (!awarded && player.Ftue.ContainsKey(KEY_TUTORIALS_COMPLETE_AWARD) && player.Ftue[KEY_TUTORIALS_COMPLETE_AWARD])
			{
				player.Gems += J.num(GameData.Defs, "tutorial_reward_gems", 0);
				answer["currencies"] = Rules.currencies(player);
			}
			return answer;
		}

		private static string clan_name(Account account)
		{
			ClanState clan = GameData.clan_of(account);
			return clan == null ? string.Empty : clan.Name;
		}

		/// <summary>Players and clans by trophies: every one, and those of the caller's country (local).</summary>
		private static JsonObject leaderboards(Call call)
		{
			string country = call.Account.Country;
			return new JsonObject()
			{
				["clans_global"] = ClanCalls.leaderboard(null),
				["clans_local"] = ClanCalls.leaderboard(country),
				["players_global"] = player_board(GameData.State.Accounts),
				["players_local"] = player_board(GameData.State.Accounts.Where(x => x.Country == country)),
			};
		}

		private static JsonArray player_board(IEnumerable<Account> accounts)
		{
			List<Account> ranked = accounts.OrderByDescending(x => x.Player.Trophies).ThenBy(x => x.PlayerTag).Take(100).ToList();
			JsonArray players = new JsonArray();
			for (int i = 0; i < ranked.Count; ++i)
			{
				players.Add(new JsonObject() { ["rank"] = i + 1, ["display_name"] = ranked[i].PlayerName, ["clan_name"] = clan_name(ranked[i]), ["trophies"] = ranked[i].Player.Trophies, ["player_tag"] = ranked[i].PlayerTag });
			}
			return players;
		}

		/// <summary>The caller's finished battles, newest first, as BattleInfo reads them (names as "name#tag", decks as JSON text).</summary>
		private static JsonObject battle_history(Call call)
		{
			JsonArray history = new JsonArray();
			foreach (BattleRecord battle in Enumerable.Reverse(call.Player.History))
			{
				history.Add(new JsonObject()
				{
					["id"] = battle.Id,
					["battle_token"] = battle.BattleToken,
					["battle_type"] = battle.Training ? "training" : "rank",
					["result"] = battle.Result,
					["battle_ended"] = battle.Ended,
					["battle_trophies"] = battle.TrophyDelta,
					["player_name"] = call.Account.PlayerName + "#" + call.Account.PlayerTag,
					["clan_name"] = clan_name(call.Account),
					["trophies"] = battle.Trophies,
					["tower"] = battle.Tower,
					["cards"] = battle.Cards,
					["opponent_name"] = battle.OpponentName + "#",
					["opponent_clan_name"] = string.Empty,
					["opponent_trophies"] = battle.OpponentTrophies,
					["opponent_tower"] = battle.OpponentTower,
					["opponent_cards"] = battle.OpponentCards,
				});
			}
			return new JsonObject() { ["history"] = history };
		}

		/// <summary>Keeps a finished ranked or training battle for the battle history (the battle server calls this with its result).</summary>
		internal static void record_battle(Account account, BattleMatch match)
		{
			BattleGame game = match.Game;
			BattleSide bot = game.Sides[1];
			List<BattleRecord> history = account.Player.History;
			long delta = J.num(match.Rewards, "trophies", 0);
			history.Add(new BattleRecord()
			{
				Id = history.Count == 0 ? 1 : history[history.Count - 1].Id + 1,
				BattleToken = match.Token,
				Training = match.Training,
				Result = (int)J.num(match.Rewards, "battleResults", 0),
				Ended = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
				Trophies = account.Player.Trophies - delta,
				TrophyDelta = delta,
				Tower = game.tower(game.Player).Hp,
				Cards = deck_text(game.Player),
				OpponentName = bot.Name,
				OpponentTrophies = bot.Trophies,
				OpponentTower = game.tower(bot).Hp,
				OpponentCards = deck_text(bot),
			});
		}

		/// <summary>A side's cards (hand, draw pile, tower) as the JSON text of a deck list.</summary>
		private static string deck_text(BattleSide side)
		{
			IEnumerable<BattleCard> cards = side.Hand.Concat(side.Pile).Concat(new BattleCard[] { side.Tower }).Where(x => x != null);
			return J.text(new JsonArray(cards.Select(x => (JsonNode)new JsonObject() { ["id"] = x.Id, ["lvl"] = x.Level }).ToArray()));
		}

		private static JsonObject debug_award_currency(Call call)
		{
			string type = call.str("type");
			long amount = call.num("amount");
			if (type == "soft")
			{
				call.Player.Soft = Math.Max(0, call.Player.Soft + amount);
			}
			else if (type == "gems")
			{
				call.Player.Gems = Math.Max(0, call.Player.Gems + amount);
			}
			else
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "unknown currency " + type);
			}
			return new JsonObject() { ["currencies"] = Rules.currencies(call.Player) };
		}

		private static JsonObject debug_award_trophies(Call call)
		{
			call.Player.Trophies = Math.Max(0, call.num("trophies"));
			call.Player.MaxArena = Math.Max(call.Player.MaxArena, Rules.arena_id(call.Player));
			return new JsonObject() { ["ranking"] = Rules.ranking(call.Player) };
		}
	}
}
