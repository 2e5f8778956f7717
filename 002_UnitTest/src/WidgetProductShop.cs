/*
 * Shows a per-user limited shop product. refresh marks the button available, fills the description
 * and sets the lock and new badges. A click marks the product as seen, then opens the
 * not-enough-currency popup, a confirmation at the threshold, or buys at once, and always raises a
 * static event. The confirmation uses the product's own title and two description texts.
 */
using System;
using UnityEngine;

public class WidgetProductShop : WidgetProductBase
{
	[SerializeField] protected UILabel m_label_description;
	[SerializeField] protected UILabel m_label_timer;

	[SerializeField] protected GameObject m_display_lock;
	[SerializeField] protected GameObject m_display_maxed;
	[SerializeField] protected GameObject m_display_new;

	// since these types of purchases are limited per user, they are for the most part untracked
	public override UIShowSource ProductShowSource
	{
		get
		{
			return UIShowSource.Untracked;
		}
	}
	public ProductShop Product { get { return Data as ProductShop; } }

	/// <summary>
	/// Static and raised on every click, including clicks that only open a popup.
	/// </summary>
	public static event Action<WidgetProductShop> on_purchase_click_event;

	public override bool is_product_valid(ProductBase product)
	{
		return product is ProductShop;
	}

	public override void refresh()
	{
		base.refresh();

		if (Product == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		if (m_button_purchase != null)
		{
			// Set to true right after base.refresh, so with a button assigned the lock stays
			// hidden unless IsAvailable reads back false.
			m_button_purchase.IsAvailable = true;
		}

		if (m_label_description != null)
		{
			m_label_description.text = StringDefinitions.build_product_shop_string(Product);
		}

		NGUITools.SetActive(m_display_lock, (m_button_purchase == null) || !m_button_purchase.IsAvailable);
		NGUITools.SetActive(m_display_new, Product.IsNewlyAvailable);
	}

	public override void on_purchase_click()
	{
		// Set before any check, even when the click ends at a popup.
		Product.WasAvailable = true;

		if (!MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(Product.Price))
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>().show(
				Product.Price, PlayerResourceSource.Invalid, null, ProductShowSource, purchase);
		}
		// confirm purchase when it's of considerable value
		else if (Product.Price.Amount >= ABVariables.SHOP_CONFIRM_THRESHOLD.Value)
		{
			// The threshold applies to any currency here, unlike the premium-only check in
			// WidgetProductPlayerResource.
			confirm_purchase(Product.Price);
		}
		else
		{
			purchase();
		}

		if (on_purchase_click_event != null)
		{
			on_purchase_click_event(this);
		}
	}

	protected override void confirm_purchase(PlayerResourceChangeData price)
	{
		// Title and two description parts come from the product; purchase runs when the player
		// confirms.
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmationPremium>().show(
			Product.ConfirmTitle,
			Product.ConfirmDescription00,
			Product.ConfirmDescription01,
			null,
			purchase, null, ProductShowSource);
	}

	protected override void set_price_text()
	{
		ProductShop product_shop = Product;
		// A product without a Price leaves the label untouched.
		if (product_shop == null || product_shop.Price == null)
		{
			return;
		}

		if (m_label_price != null)
		{
			m_label_price.text = product_shop.Price.Amount.ToString("N0");
		}
	}
}
