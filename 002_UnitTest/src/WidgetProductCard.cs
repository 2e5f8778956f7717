/*
 * Shows a card product. populate requires a ProductCard whose card the slot accepts and otherwise
 * hides the widget. It tints the background from the rarity table. refresh works out the maxed,
 * sold-out, new and price states from the card and the inventory, and the purchase button is
 * available only while the price is shown. A click opens the card product popup instead of buying
 * at once.
 */
using UnityEngine;

public class WidgetProductCard : WidgetProductBase
{
	[SerializeField] private WidgetCardSlotInventory m_card_slot;

	[SerializeField] private GameObject m_display_maxed;
	[SerializeField] private GameObject m_display_new;
	[SerializeField] private GameObject m_display_price;
	[SerializeField] private GameObject m_display_sold_out;

	[SerializeField] private UISprite m_sprite_background;

	/// <summary>
	/// Array.Find returns the first entry with a matching rarity, so a later duplicate rarity is
	/// never used.
	/// </summary>
	[SerializeField] private RarityGradient[] m_rarity_gradients;

	/// <summary>
	/// Always empty, so the card confirmation popup has a title but no description.
	/// </summary>
	public string ConfirmDescription { get { return string.Empty; } }
	public override UIShowSource ProductShowSource
	{
		get
		{
			return UIShowSource.Untracked;
		}
	}
	public ProductCard Product { get { return Data as ProductCard; } }

	public override bool is_product_valid(ProductBase product)
	{
		return product is ProductCard;
	}

	public override void populate(object data)
	{
		base.populate(data);

		var product_card = data as ProductCard;
		// Short-circuit evaluation means set_card is never called for non-card data; the widget
		// also hides when the slot rejects the card.
		if (product_card == null || !m_card_slot.set_card(product_card.CardReference))
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		CardRarity rarity = product_card.CardDefinition.Rarity;
		// RarityGradient is a class, so Find yields null when no entry matches the rarity.
		RarityGradient gradient = System.Array.Find(m_rarity_gradients, x => x.m_rarity == rarity);

		// Set on every populate, so a gradient from an earlier product does not stay on when the
		// new rarity has no entry.
		m_sprite_background.applyGradient = (gradient != null);
		if (m_sprite_background.applyGradient)
		{
			m_sprite_background.gradientBottom = gradient.m_color_bottom;
			m_sprite_background.gradientTop = gradient.m_color_top;
		}
	}

	public override void refresh()
	{
		// Runs first so that the availability set below overrides the base reset to true.
		base.refresh();

		if (Product == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		ProductCard product = Product;

		// inventory/price display states
		bool is_maxed = product.CardReference.IsMaxLevel;
		bool is_sold_out = (product.Inventory == 0);
		// For example, a maxed card shows only the maxed badge. An unmaxed card with Inventory 0
		// shows sold out and no price. Only an unmaxed card with stock shows the price.
		bool is_display_price = !is_sold_out && !is_maxed;

		NGUITools.SetActive(m_display_maxed, is_maxed);
		NGUITools.SetActive(m_display_new, product.IsNewlyAvailable && !is_maxed);
		NGUITools.SetActive(m_display_price, is_display_price);
		NGUITools.SetActive(m_display_sold_out, is_sold_out && !is_maxed);

		// since we can buy the same card over and over, don't display it if we already have it
		if (Main.CardManager.Inventory.ContainsKey(product.CardDefinition.BaseID))
		{
			// When the card's base ID is not in the inventory, the slot controller's active state
			// is not changed here.
			NGUITools.SetActive(m_card_slot.Controller, is_display_price);
		}

		if (m_button_purchase != null)
		{
			// Not available when the card is sold out or maxed.
			m_button_purchase.IsAvailable = is_display_price;
		}
	}

	public override void on_purchase_click()
	{
		// Opens the card popup with this product rather than calling purchase directly.
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupProductCard>().show(Product);
	}

	protected override void confirm_purchase(PlayerResourceChangeData price)
	{
		// Uses the product name as the title and the empty ConfirmDescription as the text.
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmationPremium>().show(
			Product.DisplayName, ConfirmDescription, purchase, null, ProductShowSource);
	}

	// nested types
	[System.Serializable] private class RarityGradient
	{
		/// <summary>
		/// An entry left at Invalid matches only cards whose rarity is also Invalid; both colors
		/// default to white.
		/// </summary>
		[SerializeField] public CardRarity m_rarity = CardRarity.Invalid;
		[SerializeField] public Color m_color_bottom = Color.white;
		[SerializeField] public Color m_color_top = Color.white;
	} 
}
