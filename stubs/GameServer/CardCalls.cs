// Stand-in for the game's servers: the card and deck calls of the REST server stand-in (card
// definitions, inventory, upgrade, deck list/save/activate, debug card award).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	internal static class CardCalls
	{
		public static void register(Action<string, bool, Func<Call, JsonObject>> add)
		{
			add("cards/card_get_all_cards", true, call => new JsonObject() { ["version"] = J.str(GameData.Defs, "version"), ["card_list"] = J.copy(GameData.def_obj("cards")) });
			add("cards/card_get_inventory", true, call => new JsonObject() { ["inventory"] = Rules.inventory(call.Player) });
			add("cards/card_upgrade", true, upgrade);
			add("cards/deck_get_list", true, decks);
			add("cards/deck_load", true, call => new JsonObject() { ["deck"] = Rules.deck(call.Player, deck_index(call)) });
			add("cards/deck_save", true, deck_save);
			add("cards/deck_activate", true, deck_activate);
			add("Debug/Cards/AwardCards", true, debug_award_cards);
		}

		private static JsonObject decks(Call call)
		{
			JsonArray decks = new JsonArray();
			for (int i = 0; i < call.Player.Decks.Count; ++i)
			{
				decks.Add(Rules.deck(call.Player, i));
			}
			return new JsonObject() { ["deck_active"] = call.Player.ActiveDeck, ["decks"] = decks };
		}

		private static int deck_index(Call call)
		{
			long index = call.num("deck_id");
			if (index < 0 || index >= call.Player.Decks.Count)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "no deck " + index);
			}
			return (int)index;
		}

		/// <summary>Spends the copies and soft currency the next level asks for and gives its xp.</summary>
		private static JsonObject upgrade(Call call)
		{
			PlayerState player = call.Player;
			string card_id = call.str("card_id");
			OwnedCard card;
			if (!player.Cards.TryGetValue(card_id, out card))
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "card not owned: " + card_id);
			}
			JsonObject next = Rules.next_level(card_id, card.Level);
			if (next == null)
			{
				throw new CallError(GameServerHost.CODE_NOT_ALLOWED, card_id + " is at max level");
			}
			long copies = J.num(next, "amount", 0);
			if (card.Amount < copies)
			{
				throw new CallError(GameServerHost.CODE_NOT_ALLOWED, string.Format("{0} needs {1} copies", card_id, copies));
			}
			Rules.spend(player, "soft", J.num(next, "soft", 0));
			card.Amount -= copies;
			card.Level++;
			player.CardsUpgraded++;
			long xp = J.num(next, "xp", 0);
			JsonObject answer = decks(call);
			answer["card_id"] = card_id;
			answer["card_info"] = Rules.card_info(player, card_id);
			answer["leveling"] = Rules.add_xp(player, xp);
			answer["currencies"] = Rules.currencies(player);
			answer["rewards_awarded"] = new JsonObject() { ["xp"] = xp };
			return answer;
		}

		/// <summary>A deck holds at most DECK_SIZE different owned cards.</summary>
		private static JsonObject deck_save(Call call)
		{
			int index = deck_index(call);
			JsonArray cards = call.Data["deck"] as JsonArray;
			if (cards == null)
			{
				throw new CallError(GameServerHost.CODE_MISSING_DATA, "missing deck");
			}
			List<string> ids = cards.Select(x => J.str(x as JsonObject, "id")).ToList();
			if (ids.Count > Rules.DECK_SIZE || ids.Distinct().Count() != ids.Count || ids.Any(x => x == null || !call.Player.Cards.ContainsKey(x)))
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "deck must hold up to " + Rules.DECK_SIZE + " different owned cards");
			}
			call.Player.Decks[index] = ids;
			return decks(call);
		}

		private static JsonObject deck_activate(Call call)
		{
			call.Player.ActiveDeck = deck_index(call);
			return decks(call);
		}

		private static JsonObject debug_award_cards(Call call)
		{
			string card_id = call.str("card_id");
			long amount = call.num("amount");
			if (GameData.card_def(card_id) == null || amount <= 0)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "cannot award " + card_id);
			}
			Rules.add_cards(call.Player, card_id, amount);
			return new JsonObject() { ["card_id"] = card_id, ["card_info"] = Rules.card_info(call.Player, card_id) };
		}
	}
}
