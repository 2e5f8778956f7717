using UnityEngine;

/// <summary>
/// Base for popups that present one chest: its model and what it may hold.
/// </summary>
public abstract class PopupChestBase : PopupBase
{
	[SerializeField] protected Transform m_chest_anchor;
	[SerializeField] protected UILabel m_label_name;
	[SerializeField] protected UILabel m_label_cards;
	[SerializeField] protected UILabel m_label_currency_soft;
	[SerializeField] protected UILabel m_label_currency_premium;

	protected ChestDefinition m_chest_definition = null;

	private WidgetChest m_widget_chest = null;

	protected override void on_show_start()
	{
		base.on_show_start();

		refresh();
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		pool_chest();
	}

	/// <summary>
	/// Shows the chest of m_chest_definition; the model is created again on every refresh.
	/// </summary>
	protected virtual void refresh()
	{
		pool_chest();
		m_widget_chest = WidgetChest.create(m_chest_definition.ChestType, m_chest_anchor);

		m_label_name.text = m_chest_definition.DisplayName;
		m_label_cards.text = m_chest_definition.TotalCards.ToString();
		m_label_currency_soft.text = string.Format("{0}-{1}", m_chest_definition.CurrencySoftMin, m_chest_definition.CurrencySoftMax);
		m_label_currency_premium.text = string.Format("{0}-{1}", m_chest_definition.CurrencyPremiumMin, m_chest_definition.CurrencyPremiumMax);
	}

	private void pool_chest()
	{
		if (m_widget_chest != null)
		{
			m_widget_chest.return_to_pool();
			m_widget_chest = null;
		}
	}
}
