// Stand-in for the game's servers: the chest, shop and pending-item calls of the REST server
// stand-in (chest definitions and slots, ranked chest timers and unlocks, chest opening, pending
// currency and chests, daily card shop, chest and gold offers, store purchase consumption).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	internal static class ChestShopCalls
	{
		private const int STATUS_CONSUMED = 0;
		private const int STATUS_BAD = 1;
		private const int STATUS_ALREADY_CONSUMED = 3;
		/// <summary>The shop's day starts at 04:00 UTC, as the client's Main.Midnight does.</summary>
		private const long SHOP_DAY_OFFSET = 4 * 3600;
		private const string PENDING_CURRENCY = "currency";
		private const string PENDING_CHEST = "chest";

		public static void register(Action<string, bool, Func<Call, JsonObject>> add)
		{
			add("chest/get_chests_info", true, call => new JsonObject() { ["chests"] = J.copy(GameData.def_arr("chests")) });
			add("chest/get_all_chests", true, call => new JsonObject() { ["chests"] = chests(call.Player) });
			add("chest/award_items", true, award_items);
			add("chest/start_chest_timer", true, start_chest_timer);
			add("chest/unlock_chest", true, unlock_chest);
			add("chest/get_pending_chests", true, call => new JsonObject() { ["pending_chests"] = pending(call.Player, PENDING_CHEST) });
			add("currency/get_pending_currency", true, call => new JsonObject() { ["pending_currencies"] = pending(call.Player, PENDING_CURRENCY) });
			add("currency/consume_pending_currency", true, consume_pending);
			add("shop/shop_info", true, call => new JsonObject() { ["shop_info"] = shop_info(call) });
			add("shop/set_cards_flipped", true, set_cards_flipped);
			add("shop/buy_item", true, buy_item);
			add("shop/consume_iap", true, consume_iap);
		}

		private static JsonObject chests(PlayerState player)
		{
			JsonObject free = new JsonObject();
			for (int i = 0; i < player.FreeChests.Count; ++i)
			{
				free[i.ToString()] = Rules.chest_json(player.FreeChests[i]);
			}
			JsonObject ranked = new JsonObject();
			List<ChestState> slots = ranked_slots(player);
			for (int i = 0; i < slots.Count; ++i)
			{
				ranked["slot" + i] = slots[i] == null ? null : Rules.chest_json(slots[i], i);
			}
			JsonArray quest = new JsonArray();
			if (player.Quest != null)
			{
				quest.Add(Rules.chest_json(player.Quest));
			}
			return new JsonObject() { ["free"] = free, ["ranked"] = ranked, ["quest"] = quest };
		}

		/// <summary>The ranked chest slots, as many as the definitions name; null where a slot is free.</summary>
		private static List<ChestState> ranked_slots(PlayerState player)
		{
			long count = J.num(GameData.Defs, "ranked_chest_slots", 4);
			while (player.RankedChests.Count < count)
			{
				player.RankedChests.Add(null);
			}
			return player.RankedChests;
		}

		/// <summary>
		/// Puts a new ranked chest (the definitions' ranked_chest type, else the type given, its timer
		/// not started) of the battle's arena into the first free slot; answers it as BattleRewards
		/// reads it, null when every slot is taken. The battle server calls this for a won ranked
		/// battle, and with the tutorial's chest type for a tutorial battle's first win.
		/// </summary>
		internal static JsonObject award_ranked_chest(PlayerState player, int arena, string battle_token, string type = null)
		{
			List<ChestState> slots = ranked_slots(player);
			int slot = slots.IndexOf(null);
			if (slot < 0)
			{
				return null;
			}
			ChestState chest = Rules.new_chest(type ?? J.str(GameData.Defs, "ranked_chest"), "ranked", arena, -1);
			chest.BattleToken = battle_token;
			slots[slot] = chest;
			return Rules.chest_json(chest, slot);
		}

		private static ChestState ranked_chest(Call call)
		{
			ChestState chest = ranked_slots(call.Player).Find(x => x != null && x.ChestId == call.str("chest_id"));
			if (chest == null)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "no ranked chest " + call.str("chest_id"));
			}
			return chest;
		}

		/// <summary>Starts a ranked chest's unlock timer; one ranked chest unlocks at a time.</summary>
		private static JsonObject start_chest_timer(Call call)
		{
			List<ChestState> slots = ranked_slots(call.Player);
			ChestState chest = ranked_chest(call);
			if (chest.DisplayAt >= 0)
			{
				throw new CallError(GameServerHost.CODE_NOT_ALLOWED, "timer already started");
			}
			if (slots.Any(x => x != null && x.DisplayAt > call.Now))
			{
				throw new CallError(GameServerHost.CODE_NOT_ALLOWED, "another ranked chest is unlocking");
			}
			chest.DisplayAt = call.Now + J.num(Rules.chest_definition(chest.Arena, chest.Type), "timer", 0);
			return new JsonObject() { ["chest"] = Rules.chest_json(chest, slots.IndexOf(chest)) };
		}

		/// <summary>
		/// Unlocks a ranked chest at once for gems: the client's price (ChestRanked.UnlockCost),
		/// ceil((seconds left / interval) ^ (1 / exponent)) in floats, the full timer before it runs.
		/// The client then opens it with chest/award_items.
		/// </summary>
		private static JsonObject unlock_chest(Call call)
		{
			List<ChestState> slots = ranked_slots(call.Player);
			ChestState chest = ranked_chest(call);
			JsonObject costs = GameData.def_obj("chest_unlock_cost");
			long seconds = chest.DisplayAt < 0 ? J.num(Rules.chest_definition(chest.Arena, chest.Type), "display_timer", 0) : Math.Max(0, chest.DisplayAt - call.Now);
			long cost = seconds <= 0 ? 0 : (long)Math.Ceiling(MathF.Pow((float)seconds / (float)J.real(costs, "time_interval", 300), 1.0f / (float)J.real(costs, "exponent", 1)));
			Rules.spend(call.Player, "gems", cost);
			if (chest.DisplayAt < 0 || chest.DisplayAt > call.Now)
			{
				chest.DisplayAt = call.Now;
			}
			return new JsonObject() { ["chest"] = Rules.chest_json(chest, slots.IndexOf(chest)), ["currencies"] = Rules.currencies(call.Player) };
		}

		/// <summary>
		/// Opens a free chest whose time has come (a new one starts its timer after the last), a
		/// finished quest chest (a new quest follows) or an unlocked ranked chest (its slot is freed).
		/// </summary>
		private static JsonObject award_items(Call call)
		{
			PlayerState player = call.Player;
			string chest_id = call.str("chest_id");
			ChestState chest = player.FreeChests.Find(x => x.ChestId == chest_id);
			List<ChestState> slots = ranked_slots(player);
			int slot = slots.FindIndex(x => x != null && x.ChestId == chest_id);
			if (chest != null)
			{
				if (chest.DisplayAt > call.Now)
				{
					throw new CallError(GameServerHost.CODE_NOT_ALLOWED, "free chest is still locked");
				}
				player.FreeChests.Remove(chest);
				long timer = J.num(GameData.def_obj("free_chests"), "timer", 14400);
				long last = player.FreeChests.Select(x => x.DisplayAt).DefaultIfEmpty(call.Now).Max();
				player.FreeChests.Add(Rules.new_chest("free", "free", Rules.arena_id(player), Math.Max(last, call.Now) + timer));
			}
			else if (player.Quest != null && player.Quest.ChestId == chest_id)
			{
				chest = player.Quest;
				if (chest.Objectives.Any(x => x.Current < x.Target))
				{
					throw new CallError(GameServerHost.CODE_NOT_ALLOWED, "quest is not finished");
				}
				player.Quest = Rules.new_quest(Rules.arena_id(player));
			}
			else if (slot >= 0)
			{
				chest = slots[slot];
				if (chest.DisplayAt < 0 || chest.DisplayAt > call.Now)
				{
					throw new CallError(GameServerHost.CODE_NOT_ALLOWED, "ranked chest is still locked");
				}
				slots[slot] = null;
			}
			else
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "no such chest: " + chest_id);
			}
			return Rules.open_chest(player, chest.Type, chest.Arena);
		}

		private static JsonObject pending(PlayerState player, string kind)
		{
			JsonObject items = new JsonObject();
			foreach (PendingItem item in player.Pending.Where(x => x.Kind == kind && !x.Consumed))
			{
				items[item.Id] = kind == PENDING_CURRENCY ? new JsonObject() { ["type"] = item.Type, ["amount"] = item.Amount } : new JsonObject() { ["type"] = item.Type };
			}
			return items;
		}

		/// <summary>
		/// Gives each pending item of the caller once: currency is added, a chest opened. Unknown
		/// and already consumed ids come back as bad ids (the client sends every id it still holds).
		/// </summary>
		private static JsonObject consume_pending(Call call)
		{
			PlayerState player = call.Player;
			JsonArray bad_ids = new JsonArray();
			foreach (JsonNode node in call.Data["pending_ids"] as JsonArray ?? new JsonArray())
			{
				string id = node == null ? null : node.ToString();
				PendingItem item = player.Pending.Find(x => x.Id == id);
				if (item == null || item.Consumed)
				{
					bad_ids.Add(id);
					continue;
				}
				item.Consumed = true;
				if (item.Kind == PENDING_CHEST)
				{
					Rules.open_chest(player, item.Type, Rules.arena_id(player));
				}
				else if (item.Type == "soft")
				{
					player.Soft += item.Amount;
				}
				else
				{
					player.Gems += item.Amount;
				}
			}
			return new JsonObject() { ["bad_ids"] = bad_ids, ["currencies"] = Rules.currencies(player) };
		}

		/// <summary>The day's card offers: card_slots cards of the player's arenas, picked per player and day.</summary>
		private static void refresh_shop_cards(Call call)
		{
			PlayerState player = call.Player;
			long day = (call.Now - SHOP_DAY_OFFSET) / 86400;
			if (player.ShopDay == day)
			{
				return;
			}
			JsonObject shop = GameData.def_obj("shop");
			Random random = new Random((int)day ^ call.Account.GcId.GetHashCode());
			List<string> pool = Rules.arena_cards(Rules.arena_id(player)).OrderBy(x => random.Next()).ToList();
			player.ShopDay = day;
			player.CardsFlipped = false;
			player.ShopCards = pool.Take((int)J.num(shop, "card_slots", 6)).Select(x =>
			{
				long inventory = J.num(shop["card_inventory"] as JsonObject, Rules.rarity(x), 1);
				return new ShopCard() { CardId = x, Inventory = inventory, StartingInventory = inventory };
			}).ToList();
		}

		private static long card_price(string card_id)
		{
			return J.num(GameData.def_obj("shop")["card_prices"] as JsonObject, Rules.rarity(card_id), 1);
		}

		private static JsonObject shop_info(Call call)
		{
			refresh_shop_cards(call);
			JsonObject shop = GameData.def_obj("shop");
			JsonArray cards = new JsonArray(call.Player.ShopCards.Select(x => (JsonNode)new JsonObject()
			{
				["id"] = x.CardId,
				["inventory"] = x.Inventory,
				["startingInventory"] = x.StartingInventory,
				["price"] = card_price(x.CardId),
				["bulk_price"] = card_price(x.CardId) * Math.Max(1, x.Inventory),
			}).ToArray());
			return new JsonObject()
			{
				["cards"] = cards,
				["chests"] = J.copy(shop["chests"]) ?? new JsonArray(),
				["gold"] = J.copy(shop["gold"]) ?? new JsonArray(),
				["iap"] = J.copy(shop["iap"]) ?? new JsonArray(),
				["cards_flipped"] = call.Player.CardsFlipped,
			};
		}

		private static JsonObject set_cards_flipped(Call call)
		{
			refresh_shop_cards(call);
			call.Player.CardsFlipped = true;
			return new JsonObject();
		}

		private static JsonObject offer(string list, string package_id)
		{
			JsonArray offers = GameData.def_obj("shop")[list] as JsonArray ?? new JsonArray();
			JsonObject found = offers.Select(x => x as JsonObject).FirstOrDefault(x => J.str(x, "packageID") == package_id);
			if (found == null)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, string.Format("no {0} offer {1}", list, package_id));
			}
			return found;
		}

		/// <summary>Cards (product_id: the offer's position or card id) cost soft currency; chests and gold cost gems.</summary>
		private static JsonObject buy_item(Call call)
		{
			PlayerState player = call.Player;
			string category = call.str("category");
			string product_id = call.str("product_id");
			long amount = Math.Max(1, J.num(call.Data, "amount", 1));
			JsonObject answer;
			if (string.Equals(category, "Cards", StringComparison.OrdinalIgnoreCase))
			{
				refresh_shop_cards(call);
				int index;
				ShopCard card = int.TryParse(product_id, out index) && index >= 0 && index < player.ShopCards.Count ? player.ShopCards[index] : player.ShopCards.Find(x => x.CardId == product_id);
				if (card == null || card.Inventory < amount)
				{
					throw new CallError(GameServerHost.CODE_NOT_ALLOWED, "card offer not available: " + product_id);
				}
				Rules.spend(player, "soft", card_price(card.CardId) * amount);
				card.Inventory -= amount;
				Rules.add_cards(player, card.CardId, amount);
				answer = new JsonObject() { ["cardInventory"] = Rules.inventory(player, new string[] { card.CardId }) };
			}
			else if (string.Equals(category, "Chest", StringComparison.OrdinalIgnoreCase))
			{
				JsonObject chest = offer("chests", product_id);
				Rules.spend(player, "gems", J.num(chest, "price", 0));
				JsonObject opened = Rules.open_chest(player, J.str(chest, "type"), Rules.arena_id(player));
				answer = new JsonObject() { ["cardInventory"] = J.copy(opened["card_inventory"]), ["items"] = J.copy(opened["items"]) };
			}
			else if (string.Equals(category, "Gold", StringComparison.OrdinalIgnoreCase))
			{
				JsonObject gold = offer("gold", product_id);
				Rules.spend(player, "gems", J.num(gold, "price", 0) * amount);
				player.Soft += J.num(gold, "amount", 0) * amount;
				answer = new JsonObject();
			}
			else
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "unknown category " + category);
			}
			answer["currencies"] = Rules.currencies(player);
			answer["shop_info"] = shop_info(call);
			return answer;
		}

		/// <summary>Pays the gems of each validated, unconsumed receipt of the caller once.</summary>
		private static JsonObject consume_iap(Call call)
		{
			JsonObject statuses = new JsonObject();
			foreach (JsonNode node in call.Data["guids"] as JsonArray ?? new JsonArray())
			{
				string receipt_id = node == null ? null : node.ToString();
				Receipt receipt;
				if (string.IsNullOrEmpty(receipt_id) || statuses.ContainsKey(receipt_id))
				{
					continue;
				}
				if (!GameData.State.Receipts.TryGetValue(receipt_id, out receipt) || !receipt.Valid || receipt.GcId != call.Account.GcId)
				{
					statuses[receipt_id] = new JsonObject() { ["status"] = STATUS_BAD };
				}
				else if (receipt.Consumed)
				{
					statuses[receipt_id] = new JsonObject() { ["status"] = STATUS_ALREADY_CONSUMED };
				}
				else
				{
					long gems = J.num(offer("iap", receipt.Sku), "gems", 0);
					receipt.Consumed = true;
					call.Player.Gems += gems;
					statuses[receipt_id] = new JsonObject() { ["status"] = STATUS_CONSUMED, ["currencyType"] = "gems", ["amount"] = gems };
				}
			}
			return new JsonObject() { ["guids"] = statuses };
		}
	}
}
