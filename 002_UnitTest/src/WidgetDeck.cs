using UnityEngine;

/// <summary>
/// Shows the cards of a deck, one card per slot in deck order.
/// </summary>
public class WidgetDeck : MonoBehaviour
{
	[SerializeField] private WidgetCardSlot[] m_card_slots = null;

	/// <summary>
	/// Slots beyond the deck's cards, or all of them for a null deck, are emptied.
	/// </summary>
	public void populate(Deck deck)
	{
		for (int i = 0; i < m_card_slots.Length; ++i)
		{
			m_card_slots[i].set_card(deck != null && deck.Cards.is_index_valid(i) ? deck.Cards[i] : null);
		}
	}
}
