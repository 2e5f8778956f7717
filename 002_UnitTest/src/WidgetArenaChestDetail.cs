/*
 * Writes a chest definition's name, card total, currency ranges and per-rarity minimums into
 * labels, and on click raises a static event carrying this widget so a listener can close it.
 */
using System;
using UnityEngine;

/// <summary>
/// What a chest may hold: cards, currency ranges and guaranteed rarities. Clicking it closes it.
/// </summary>
public class WidgetArenaChestDetail : ResourceBase
{
	/// <summary>
	/// Shared by every instance; handlers tell widgets apart by the argument, reading its
	/// ChestDefinition.
	/// </summary>
	public static event Action<WidgetArenaChestDetail> on_widget_arena_chest_detail_clicked_event;

	[SerializeField] private UILabel m_label_name = null;
	[SerializeField] private UILabel m_label_cards = null;
	[SerializeField] private UILabel m_label_currency_soft = null;
	[SerializeField] private UILabel m_label_currency_premium = null;
	[SerializeField] private UILabel m_label_rare = null;
	[SerializeField] private UILabel m_label_epic = null;
	[SerializeField] private UILabel m_label_legendary = null;

	public ChestDefinition ChestDefinition { get; private set; }

	public void populate(ChestDefinition chest_definition)
	{
		ChestDefinition = chest_definition;

		m_label_name.text = chest_definition.DisplayName;
		m_label_cards.text = chest_definition.TotalCards.ToString();
		// Each range shows as min-max, e.g. a minimum of 10 and maximum of 40 reads "10-40".
		m_label_currency_soft.text = string.Format("{0}-{1}", chest_definition.CurrencySoftMin, chest_definition.CurrencySoftMax);
		m_label_currency_premium.text = string.Format("{0}-{1}", chest_definition.CurrencyPremiumMin, chest_definition.CurrencyPremiumMax);
		m_label_rare.text = chest_definition.get_card_total_min(CardRarity.Rare).ToString();
		m_label_epic.text = chest_definition.get_card_total_min(CardRarity.Epic).ToString();
		m_label_legendary.text = chest_definition.get_card_total_min(CardRarity.Legendary).ToString();
	}

	public void OnClick()
	{
		// An event with no subscribers is null, and invoking it would throw.
		if (on_widget_arena_chest_detail_clicked_event != null)
		{
			on_widget_arena_chest_detail_clicked_event(this);
		}
	}
}
