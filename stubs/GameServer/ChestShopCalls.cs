// Stand-in for the game's servers: the chest, shop and pending-item calls of the REST server
// stand-in (chest definitions and slots, chest opening, daily card shop, chest and gold offers,
// store purchase consumption).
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

		public static void register(Action<string, bool, Func<Call, JsonObject>> add)
		{
			add("chest/get_chests_info", true, call => new JsonObject() { ["chests"] = J.copy(GameData.def_arr("chests")) });
			add("chest/get_all_chests", true, call => new JsonObject() { ["chests"] = chests(call.Player) });
			add("chest/award_items", true, award_items);
			add("chest/get_pending_chests", true, call => new JsonObject() { ["pending_chests"] = new JsonObject() });
			add("currency/get_pending_currency", true, call => new JsonObject() { ["pending_currencies"] = new JsonObject() });
			add("currency/consume_pending_currency", true, call => new JsonObject() { ["bad_ids"] = J.copy(call.Data["pending_ids"]) ?? new JsonArray(), ["currencies"] = Rules.currencies(call.Player) });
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
			long slots = J.num(GameData.Defs, "ranked_chest_slots", 4);
			for (int i = 0; i < slots; ++i)
			{
				ranked["slot" + i] = null;
			}
			JsonArray quest = new JsonArray();
			if (player.Quest != null)
			{
				quest.Add(Rules.chest_json(player.Quest));
			}
			return new JsonObject() { ["free"] = free, ["ranked"] = ranked, ["quest"] = quest };
		}

		/// <summary>
		/// Opens a free chest whose time has come (a new one starts its timer after the last) or a
		/// finished quest chest (a new quest follows). Ranked chests come from battles only.
		/// </summary>
		private static JsonObject award_items(Call call)
		{
			PlayerState player = call.Player;
			string chest_id = call.str("chest_id");
			ChestState chest = player.FreeChests.Find(x => x.ChestId == chest_id);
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
			else
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "no such chest: " + chest_id);
			}
			return Rules.open_chest(player, chest.Type, chest.Arena);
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
