/*
 * Shows an in-game resource product priced in soft or premium currency. refresh refreshes the
 * product, then sets the currency icons, the amount and the price along with the unaffordable
 * tween. A click takes the first path that applies, in order: an overflow error, the
 * not-enough-currency popup, a confirmation for premium prices at or above the threshold, or a
 * direct purchase.
 */
using UnityEngine;

public class WidgetProductPlayerResource : WidgetProductBase
{
	[SerializeField] protected GameObject m_icon_price_premium;
	[SerializeField] protected GameObject[] m_icons_price_soft;

	public ProductStandardPlayerResource Product { get { return Data as ProductStandardPlayerResource; } }

	public override bool is_product_valid(ProductBase product)
	{
		return product is ProductStandardPlayerResource;
	}

	public override void refresh()
	{
		// Virtual dispatch means base.refresh already runs this class's set_price_text once,
		// before Product.refresh.
		base.refresh();

		if (Product == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		// Runs before Price and Amount are read so that the icons and labels use the refreshed
		// values.
		Product.refresh();

		// display apt price currency icon
		for (int iter = 0; iter < m_icons_price_soft.Length; ++iter)
		{
			if (m_icons_price_soft[iter] != null)
			{
				// Each assigned soft icon is shown only when the price is in soft currency.
				m_icons_price_soft[iter].SetActive(Product.Price.PlayerResourceType == PlayerResourceType.CurrencySoft);
			}
		}

		if (m_icon_price_premium != null)
		{
			m_icon_price_premium.SetActive(Product.Price.PlayerResourceType == PlayerResourceType.CurrencyPremium);
		}

		if (m_label_amount != null)
		{
			m_label_amount.text = StringDefinitions.double_to_string(Product.Amount.Amount);
		}

		set_price_text();
	}

	public override void on_purchase_click()
	{
		// make sure we don't overflow our storage
		if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(Product.Amount.PlayerResourceType) >
			(int.MaxValue - Product.Amount.Amount))
		{
			// Reached when the held amount passes int.MaxValue minus the product amount. For
			// example, a product of 500 allows at most 2,147,483,147 held.
			string description = Localization.Format("DESCRIPTION_PLAYER_RESOURCE_OVERFLOW",
				StringDefinitions.DESCRIPTIONS_PLAYER_RESOURCE[Product.Amount.PlayerResourceType]);

			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(
				Localization.Get("TITLE_ERROR"), description, null, UIShowSource.Untracked);
		}
		else if (!MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(Product.Price))
		{
			// purchase is handed to the popup as its callback.
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>().show(
				Product.Price, PlayerResourceSource.Invalid, null, ProductShowSource, purchase);
		}
		// confirm purchase when it's of considerable value
		else if (Product.Price.PlayerResourceType == PlayerResourceType.CurrencyPremium &&
			Product.Price.Amount >= ABVariables.SHOP_CONFIRM_THRESHOLD.Value)
		{
			// Only premium prices are confirmed, e.g. with a threshold of 100 a price of 100 asks
			// first while 99 buys directly; soft prices never ask.
			confirm_purchase(Product.Price);
		}
		else
		{
			purchase();
		}
	}

	protected override void set_price_text()
	{
		// don't display when we don't actually have a reference to purchase (this is for ranking customization items)
		if (Product == null || m_label_price == null)
		{
			return;
		}

		// Formats through double_to_string rather than the base class's "N0".
		m_label_price.text = StringDefinitions.double_to_string(Product.Price.Amount);

		// tween if we don't have enough resources to buy this offer
		if (m_tween_unaffordable != null)
		{
			UIHelper.play_tween(m_tween_unaffordable, !MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(Product.Price), false);
		}
	}
}
