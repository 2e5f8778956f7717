/*
 * Holds one numbered deck of card references built from server card lists, and talks to the server
 * to save it or make it active. apply_data rebuilds Cards from entries that carry both an id and a
 * level. copy replaces the cards with inventory cards and then saves. Each server reply that
 * validates is reported through a static event, which every listener receives whichever deck sent
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class Deck
{
	public static event System.Action<Deck> on_deck_activated_event;
	public static event System.Action<Deck> on_deck_saved_event;

	public const int DECK_SIZE_NO_TOWER = 10;
	public const int DECK_SIZE = DECK_SIZE_NO_TOWER + 1;

	private const string KEY_DECK_ID = "deck_id";
	private const string KEY_DECK = "deck";
	private const string KEY_ID = "id";
	private const string KEY_LVL = "lvl";

	public int ID { get; private set; }
	public List<CardReferenceBase> Cards { get; private set; }

	/// <summary>
	/// Reuses the existing list, so holders of the Cards reference see the refill. Entries missing
	/// id or lvl, or whose id and level the card manager cannot resolve, are dropped, so Cards can
	/// end up shorter than DECK_SIZE.
	/// </summary>
	public void apply_data(IList cards, int id = -1)
	{
		if (Cards == null)
		{
			Cards = new List<CardReferenceBase>();
		}
		else
		{
			Cards.Clear();
		}

		ID = id;

		if (cards == null)
		{
			return;
		}

		foreach (IDictionary card_data in cards)
		{
			if (!card_data.Contains(KEY_ID))
			{
				continue;
			}

			if (!card_data.Contains(KEY_LVL))
			{
				continue;
			}

			string card_id = card_data[KEY_ID] as string;
			int level = Convert.ToInt32(card_data[KEY_LVL]);

			var card = Main.CardManager.get_card_reference(card_id, level);
			if (card == null)
			{
				continue;
			}

			Cards.Add(card);
		}
	}

	public void activate_deck()
	{
		var dict_data = new Dictionary<string, object>();

		dict_data[KEY_DECK_ID] = ID;
		RESTfulServerCallManager.send(RESTfulActionType.CardsDeckActivate, dict_data, on_activate_deck_result);
	}

	/// <summary>
	/// Sums integer costs, then divides as floats: costs 3, 4 and 4 give 11 / 3 ≈ 3.67. An empty
	/// deck returns 0 instead of dividing by zero.
	/// </summary>
	public float calculate_average_mana_cost()
	{
		int num_cards = Cards.Count;
		if (num_cards == 0)
		{
			return 0f;
		}

		int total_cost = 0;
		for (int i = 0; i < num_cards; ++i)
		{
			total_cost += Cards[i].ManaCost;
		}

		return (float)total_cost / (float)num_cards;
	}

	/// <summary>
	/// Looks up each card's inventory entry by BaseID, so the copied cards come from the inventory
	/// rather than from other. If any card is missing, the copy is abandoned with Cards untouched
	/// and nothing saved.
	/// </summary>
	public void copy(Deck other)
	{
		var cards = new List<CardReferenceBase>(other.Cards.Count);
		for (int i = 0; i < other.Cards.Count; ++i)
		{
			var card = other.Cards[i];
			CardInventory card_inventory = null;
			if (!Main.CardManager.Inventory.TryGetValue(card.BaseID, out card_inventory))
			{
				return;
			}

			cards.Add(card_inventory.Card);
		}

		Cards = cards;
		save();
	}

	public void save()
	{
		var dict_data = new Dictionary<string, object>();

		dict_data[KEY_DECK_ID] = ID;
		var cards = new List<Dictionary<string, object>>();
		foreach (var card in Cards)
		{
			cards.Add(new Dictionary<string, object>
			{
				{ KEY_ID, card.BaseID },
				{ KEY_LVL, card.Level }
			});
		}

		dict_data[KEY_DECK] = cards;
		RESTfulServerCallManager.send(RESTfulActionType.CardsDeckSave, dict_data, on_save_deck_result);
	}

	private void on_activate_deck_result(object obj)
	{
		var response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response))
		{
			return;
		}

		if (on_deck_activated_event != null)
		{
			on_deck_activated_event(this);
		}
	}

	private void on_save_deck_result(object obj)
	{
		var response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response))
		{
			return;
		}

		if (on_deck_saved_event != null)
		{
			on_deck_saved_event(this);
		}
	}
}
