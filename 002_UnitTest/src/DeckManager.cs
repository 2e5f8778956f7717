/*
 * Keeps up to three server decks and tracks which one is active. setup must run first to allocate
 * the Decks array. load then requests the list once the card manager is set up, and the reply
 * fills the decks, marks the manager set up and reports through on_loaded_event. Activation
 * replies from any deck update ActiveDeck through the static Deck event.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class DeckManager : IServerDataManager
{
	public event Action<IServerDataManager, bool> on_loaded_event;

	public const int MAX_DECKS = 3;

	private const string KEY_DECK_ACTIVE = "deck_active";
	private const string KEY_DECKS = "decks";

	public Deck ActiveDeck { get; private set; }
	public Deck[] Decks { get; private set; }
	public bool IsSetup { get; private set; }

	public bool IsReadyToLoad { get { return Main.CardManager.IsSetup; } }

	/// <summary>
	/// Every slot is refilled, and a slot with no matching list entry becomes an empty deck.
	/// Without a deck_active key the index is -1, so ActiveDeck keeps its previous value.
	/// </summary>
	public void apply_data(IDictionary data)
	{
		if (!data.Contains(KEY_DECKS))
		{
			return;
		}

		int deck_active = data.Contains(KEY_DECK_ACTIVE) ? Convert.ToInt32(data[KEY_DECK_ACTIVE]) : -1;
		var cards = data[KEY_DECKS] as IList;
		for (int i = 0; i < MAX_DECKS; ++i)
		{
			if (Decks[i] == null)
			{
				Decks[i] = new Deck();
			}

			Decks[i].apply_data(i < cards.Count ? cards[i] as IList : null, i);
			if (i == deck_active)
			{
				ActiveDeck = Decks[i];
			}
		}
	}

	/// <summary>
	/// Does nothing once set up, so calling it again after a successful load sends no request.
	/// </summary>
	public void load()
	{
		if (IsSetup || !IsReadyToLoad)
		{
			return;
		}

		RESTfulServerCallManager.send(RESTfulActionType.CardsDeckGetList, on_get_list_result);
	}

	public void setup()
	{
		if (IsSetup)
		{
			return;
		}

		Decks = new Deck[MAX_DECKS];
		add_listeners();
		IsSetup = false;
	}

	public void shutdown()
	{
		remove_listeners();
		IsSetup = false;
		Decks = null;
		ActiveDeck = null;
	}

	private void add_listeners()
	{
		Deck.on_deck_activated_event += on_deck_activated_listener;
	}

	private void remove_listeners()
	{
		Deck.on_deck_activated_event -= on_deck_activated_listener;
	}

	private void on_get_list_result(object obj)
	{
		var response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response, KEY_DECK_ACTIVE, KEY_DECKS))
		{
			if (on_loaded_event != null)
			{
				on_loaded_event(this, false);
			}

			return;
		}

		apply_data(response.ResponseData);
		IsSetup = true;

		if (on_loaded_event != null)
		{
			on_loaded_event(this, true);
		}
	}

	private void on_deck_activated_listener(Deck deck)
	{
		ActiveDeck = deck;
	}
}
