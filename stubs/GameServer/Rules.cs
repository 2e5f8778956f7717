// Stand-in for the game's servers: the rules the server stand-in computes answers with (levels,
// arenas, card levels, chest rewards) and the answer sections the client's managers read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	internal static class Rules
	{
		public const int DECK_COUNT = 3;
		public const int DECK_SIZE = 11;

		private static readonly Random s_random = new Random();

		#region Currencies, level, ranking

		public static JsonObject currencies(PlayerState player)
		{
			return new JsonObject() { ["soft"] = player.Soft, ["gems"] = player.Gems };
		}

		public static void spend(PlayerState player, string currency, long amount)
		{
			if (amount < 0)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "negative amount");
			}
			if (currency == "soft" && player.Soft >= amount)
			{
				player.Soft -= amount;
			}
			else if (currency == "gems" && player.Gems >= amount)
			{
				player.Gems -= amount;
			}
			else
			{
				throw new CallError(GameServerHost.CODE_NOT_ALLOWED, string.Format("not enough {0} (needs {1})", currency, amount));
			}
		}

		private static JsonObject level_def(int level)
		{
			JsonArray levels = GameData.def_arr("player_levels");
			return levels[Math.Clamp(level - 1, 0, levels.Count - 1)] as JsonObject;
		}

		private static bool is_max_level(int level)
		{
			return level >= GameData.def_arr("player_levels").Count;
		}

		/// <summary>The "leveling" section; level_up_data holds the new level's values after a level-up.</summary>
		public static JsonObject leveling(PlayerState player, int level, JsonObject level_up_data = null)
		{
			JsonObject def = level_def(level);
			long threshold = J.num(def, "xp", 0);
			return new JsonObject()
			{
				["level"] = level,
				["xp"] = player.Xp,
				["next_level_xp"] = threshold,
				["incremental_xp"] = player.Xp,
				["for_next_level_xp"] = threshold,
				["tower_hp"] = J.num(def, "tower_hp", 0),
				["coin_hp"] = J.num(def, "coin_hp", 0),
				["level_up_data"] = level_up_data ?? (JsonNode)new JsonArray(),
			};
		}

		/// <summary>Adds xp, levelling up while the threshold is reached; answers the leveling section.</summary>
		public static JsonObject add_xp(PlayerState player, long amount)
		{
			int old_level = player.Level;
			player.Xp += Math.Max(0, amount);
			while (!is_max_level(player.Level) && player.Xp >= J.num(level_def(player.Level), "xp", long.MaxValue))
			{
				player.Xp -= J.num(level_def(player.Level), "xp", 0);
				player.Level++;
			}
			if (player.Level == old_level)
			{
				return leveling(player, player.Level);
			}
			JsonObject def = level_def(player.Level);
			JsonObject level_up = new JsonObject()
			{
				["level"] = player.Level,
				["coin_hp"] = J.num(def, "coin_hp", 0),
				["tower_base_hp"] = J.num(def, "tower_hp", 0),
			};
			return leveling(player, old_level, level_up);
		}

		public static JsonObject ranking(PlayerState player)
		{
			return new JsonObject()
			{
				["battles_won"] = player.BattlesWon,
				["battles_lost"] = player.BattlesLost,
				["battles_tied"] = player.BattlesTied,
				["trophies"] = player.Trophies,
				["trueSkill"] = player.TrueSkill,
				["winStreak"] = player.WinStreak,
			};
		}

		/// <summary>The highest arena whose trophy range starts at or below the player's trophies.</summary>
		public static int arena_id(PlayerState player)
		{
			int arena = 0;
			foreach (JsonNode node in GameData.def_arr("arenas"))
			{
				JsonObject info = node["info"] as JsonObject;
				long start = J.num(info, "trophies_start", -1);
				if (start >= 0 && player.Trophies >= start)
				{
					arena = (int)J.num(info, "arena_id", 0);
				}
			}
			return arena;
		}

		#endregion

		#region Cards and decks

		public static string rarity(string card_id)
		{
			return (J.str(GameData.card_def(card_id), "rarity") ?? "common").ToLowerInvariant();
		}

		public static int max_level(string card_id)
		{
			return (int)J.num(GameData.card_def(card_id), "max_card_levels", 1);
		}

		/// <summary>What the next level of a card costs: {amount (copies), soft, xp}; null at max level.</summary>
		public static JsonObject next_level(string card_id, int level)
		{
			JsonArray levels = GameData.def_obj("card_levels")[rarity(card_id)] as JsonArray;
			if (levels == null || level >= max_level(card_id) || level - 1 >= levels.Count)
			{
				return null;
			}
			return levels[level - 1] as JsonObject;
		}

		/// <summary>One inventory entry: level, amount and, below max level, next_card_level_info.</summary>
		public static JsonObject card_info(PlayerState player, string card_id)
		{
			OwnedCard card = player.Cards[card_id];
			JsonObject info = new JsonObject() { ["level"] = card.Level, ["amount"] = card.Amount, ["show_card"] = true };
			JsonObject next = next_level(card_id, card.Level);
			if (next != null)
			{
				info["next_card_level_info"] = new JsonObject()
				{
					["amount"] = J.num(next, "amount", 0),
					["currencies"] = new JsonArray(new JsonObject() { ["type"] = "soft", ["amount"] = J.num(next, "soft", 0) }),
					["currentCardLevel"] = card.Level,
					["card_level_rewards"] = new JsonObject() { ["xp"] = J.num(next, "xp", 0) },
				};
			}
			return info;
		}

		public static JsonObject inventory(PlayerState player, IEnumerable<string> card_ids = null)
		{
			JsonObject inventory = new JsonObject();
			foreach (string card_id in card_ids ?? player.Cards.Keys)
			{
				inventory[card_id] = card_info(player, card_id);
			}
			return inventory;
		}

		public static void add_cards(PlayerState player, string card_id, long amount)
		{
			OwnedCard card;
			if (!player.Cards.TryGetValue(card_id, out card))
			{
				card = new OwnedCard();
				player.Cards[card_id] = card;
			}
			card.Amount += amount;
		}

		public static JsonArray deck(PlayerState player, int index)
		{
			JsonArray deck = new JsonArray();
			if (index < 0 || index >= player.Decks.Count)
			{
				return deck;
			}
			foreach (string card_id in player.Decks[index].Where(x => player.Cards.ContainsKey(x)))
			{
				deck.Add(new JsonObject() { ["id"] = card_id, ["lvl"] = player.Cards[card_id].Level });
			}
			return deck;
		}

		/// <summary>The cards of every arena up to the given one.</summary>
		public static List<string> arena_cards(int arena)
		{
			List<string> cards = new List<string>();
			foreach (JsonNode node in GameData.def_arr("arenas"))
			{
				if (J.num(node["info"] as JsonObject, "arena_id", 0) <= arena)
				{
					cards.AddRange((node["cards"] as JsonArray ?? new JsonArray()).Select(x => (string)x));
				}
			}
			return cards.Where(x => GameData.card_def(x) != null).Distinct().ToList();
		}

		#endregion

		#region Chests

		public static ChestState new_chest(string type, string category, int arena, long display_at)
		{
			return new ChestState() { ChestId = Guid.NewGuid().ToString("N"), Type = type, Category = category, Arena = arena, DisplayAt = display_at };
		}

		public static ChestState new_quest(int arena)
		{
			ChestState quest = new_chest("quest", "quest", arena, -1);
			quest.Objectives = new List<ObjectiveState>();
			foreach (JsonNode node in GameData.def_obj("quest")["objectives"] as JsonArray ?? new JsonArray())
			{
				quest.Objectives.Add(new ObjectiveState() { Name = J.str(node as JsonObject, "name"), Type = J.str(node as JsonObject, "type"), Target = J.num(node as JsonObject, "target", 1) });
			}
			return quest;
		}

		public static JsonObject chest_definition(int arena, string type)
		{
			JsonArray chests = GameData.def_arr("chests");
			JsonObject arena_chests = chests.Count == 0 ? null : chests[Math.Clamp(arena, 0, chests.Count - 1)] as JsonObject;
			return arena_chests == null ? null : arena_chests[type] as JsonObject;
		}

		public static JsonObject chest_json(ChestState chest, int slot = -1)
		{
			JsonObject json = new JsonObject()
			{
				["chest_id"] = chest.ChestId,
				["arena"] = chest.Arena,
				["category"] = chest.Category,
				["type"] = chest.Type,
				["display_at"] = chest.DisplayAt,
				["opens_at"] = chest.DisplayAt,
			};
			if (slot >= 0)
			{
				json["index"] = "slot" + slot;
			}
			if (chest.BattleToken != null)
			{
				json["battle_token"] = chest.BattleToken;
			}
			if (chest.Objectives != null)
			{
				json["objectives"] = new JsonArray(chest.Objectives.Select(x => (JsonNode)new JsonObject()
				{
					["name"] = x.Name,
					["type"] = x.Type,
					["current"] = Math.Min(x.Current, x.Target),
					["target"] = x.Target,
					["finished"] = x.Current >= x.Target,
				}).ToArray());
			}
			return json;
		}

		/// <summary>
		/// Gives the player what a chest of this type holds in this arena: currencies between the
		/// definition's bounds and total_cards copies: the cards the definition names (a tutorial chest's), then the
		/// arena's cards, rarity minimums first.
		/// Answers {currencies, card_inventory, items} as the client's chest and shop code read them.
		/// </summary>
		public static JsonObject open_chest(PlayerState player, string type, int arena)
		{
			JsonObject def = chest_definition(arena, type);
			if (def == null)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, string.Format("no {0} chest in arena {1}", type, arena));
			}
			long soft = between(J.num(def, "soft_min", 0), J.num(def, "soft_max", 0));
			long gems = between(J.num(def, "premium_min", 0), J.num(def, "premium_max", 0));
			player.Soft += soft;
			player.Gems += gems;

			List<string> pool = arena_cards(arena);
			Dictionary<string, long> cards = new Dictionary<string, long>();
			long remaining = J.num(def, "total_cards", 0);
			foreach (KeyValuePair<string, JsonNode> card in def["cards"] as JsonObject ?? new JsonObject())
			{
				cards[card.Key] = (long)card.Value;
				remaining -= (long)card.Value;
			}
			foreach (string rarity_name in new string[] { "legendary", "epic", "rare" })
			{
				long count = Math.Min(remaining, J.num(def, rarity_name + "_min_total", 0));
				string card_id = pick(pool, rarity_name);
				if (count > 0 && card_id != null)
				{
					cards[card_id] = (cards.ContainsKey(card_id) ? cards[card_id] : 0) + count;
					remaining -= count;
				}
			}
			for (int stack = 2; remaining > 0 && pool.Count > 0; --stack)
			{
				long count = stack <= 1 ? remaining : (remaining + 1) / 2;
				string card_id = pick(pool, "common") ?? pool[s_random.Next(pool.Count)];
				cards[card_id] = (cards.ContainsKey(card_id) ? cards[card_id] : 0) + count;
				remaining -= count;
			}
			foreach (KeyValuePair<string, long> card in cards)
			{
				add_cards(player, card.Key, card.Value);
			}
			player.ChestsOpened++;

			JsonObject items = new JsonObject()
			{
				["currencies"] = new JsonObject() { ["soft"] = soft, ["gems"] = gems },
				["cards"] = new JsonArray(cards.Select(x => (JsonNode)new JsonObject() { ["id"] = x.Key, ["amount"] = x.Value }).ToArray()),
			};
			return new JsonObject()
			{
				["currencies"] = currencies(player),
				["card_inventory"] = inventory(player, cards.Keys),
				["items"] = items,
			};
		}

		private static long between(long min, long max)
		{
			return max <= min ? min : min + (long)(s_random.NextDouble() * (max - min + 1));
		}

		private static string pick(List<string> pool, string rarity_name)
		{
			List<string> matching = pool.Where(x => string.Equals(rarity(x), rarity_name, StringComparison.OrdinalIgnoreCase)).ToList();
			return matching.Count == 0 ? null : matching[s_random.Next(matching.Count)];
		}

		#endregion
	}
}
