/*
 * Shows one card product in a popup with single and bulk purchase buttons. Each button first
 * checks the player's currency. If the player is short, it opens the not-enough-currency popup
 * with a callback that retries the same purchase. A purchase disables both buttons and asks the
 * product to buy. The static purchased and purchase-failed events then call refresh, which
 * re-enables the buttons and rebuilds the prices, stock label and a stack of pooled card widgets
 * behind the slot. show(product) must store the product before the base show reaches
 * on_show_start. Dismissing returns every stacked card to its pool.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Description of PopupProductCard.
/// </summary>
public class PopupProductCard : PopupBase
{
	/*============================================================================*/
	/* PUBLIC																	  */
	/*============================================================================*/

	public void on_purchase_bulk()
	{
		// The bulk button is checked against PriceBulk and buys the entire current Inventory in
		// one call.
		if (PlayerResourceManager.Instance.has_amount(m_product.PriceBulk) == true)
		{
			purchase(m_product.Inventory);
		}
		else
		{
			// The lambda reads Inventory when it runs, not now, so it buys whatever stock remains
			// once the player has the currency.
			PopupManager.Instance.
				@get<PopupNotEnoughCurrency>().
				show(m_product.PriceBulk, PlayerResourceSource.CardPurchase, m_product.CardDefinition.BaseID, UIShowSource.Untracked, () => { purchase(m_product.Inventory); });
		}
	}

	public void on_purchase_single()
	{
		if (PlayerResourceManager.Instance.has_amount(m_product.Price) == true)
		{
			purchase(1);
		}
		else
		{
			// The method group binds to the parameterless purchase override, which buys exactly
			// one card.
			PopupManager.Instance.
				@get<PopupNotEnoughCurrency>().
				show(m_product.Price, PlayerResourceSource.CardPurchase, m_product.CardDefinition.BaseID, UIShowSource.Untracked, purchase);
		}
	}

	/// <summary>
	/// A null product leaves the popup hidden, but m_product is still overwritten with null.
	/// </summary>
	public void show(ProductCard product)
	{
		m_product = product;

		if (m_product != null)
		{
			show();
		}
	}

	/*============================================================================*/
	/* PROTECTED																  */
	/*============================================================================*/

	protected override void add_listeners()
	{
		base.add_listeners();

		// These events are static and shared by all products, so the listeners refresh after any
		// product's purchase, not only this popup's.
		ProductBase.on_purchased_event += on_purchased_listener;
		ProductBase.on_purchase_failed_event += on_purchase_failed_listener;
		WidgetCardSlot.on_card_slot_clicked_event += on_card_slot_clicked_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		// Must mirror add_listeners; the static events would otherwise keep calling refresh on
		// this popup after it closes.
		ProductBase.on_purchased_event -= on_purchased_listener;
		ProductBase.on_purchase_failed_event -= on_purchase_failed_listener;
		WidgetCardSlot.on_card_slot_clicked_event -= on_card_slot_clicked_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		// If the slot rejects the card, the popup closes at once, before refresh touches the
		// product.
		if (m_card_slot.set_card(m_product.CardReference) == false)
		{
			dismiss();
			return;
		}

		refresh();

		// A product already sold out on opening has its sold-out tweens reset rather than played.
		if (m_product.Inventory == 0)
		{
			UIHelper.reset_tweens(m_tweens_sold_out);
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		// Empties the stack completely, so the next show rebuilds it from zero.
		while (m_card_stack.Count > 0)
		{
			WidgetCardExternalBase card = m_card_stack.pop();
			card.return_to_pool();
		}
	}

	/// <summary>
	/// The base class's purchase entry point buys a single card.
	/// </summary>
	protected override void purchase()
	{
		purchase(1);
	}

	/*============================================================================*/
	/* PRIVATE																	  */
	/*============================================================================*/

	private void purchase(int amount)
	{
		// Both buttons stay disabled until a purchased or purchase-failed event runs refresh, so a
		// second purchase can't start while one is in flight.
		m_button_purchase_bulk.isEnabled = false;
		m_button_purchase_single.isEnabled = false;

		m_product.purchase(ProductSource.Shop, amount);
	}

	private void refresh()
	{
		// Only the display matching the price's currency type is shown; any other type hides both.
		NGUITools.SetActive(m_display_price_premium, m_product.Price.PlayerResourceType == PlayerResourceType.CurrencyPremium);
		NGUITools.SetActive(m_display_price_soft, m_product.Price.PlayerResourceType == PlayerResourceType.CurrencySoft);

		NGUITools.SetActive(m_button_purchase_bulk, m_product.Inventory > 0);
		NGUITools.SetActive(m_button_purchase_single, m_product.Inventory > 0);
		NGUITools.SetActive(m_display_sold_out, m_product.Inventory == 0);

		// The slot card stands for one copy, so the stack shows Inventory minus one, capped at the
		// number of anchors. For example, Inventory 5 with 3 anchors gives 3, and Inventory 0 or 1
		// gives 0.
		int stack_size = Mathf.Clamp(m_product.Inventory - 1, 0, m_card_stack_anchors.Length);

		// Excess widgets are popped from the end, and the loop below only creates widgets past the
		// current count, so existing widgets are reused.
		while (m_card_stack.Count > stack_size)
		{
			WidgetCardExternalBase card_stack = m_card_stack.pop();
			card_stack.return_to_pool();
		}

		for (int i = m_card_stack.Count; i < stack_size; ++i)
		{
			Transform anchor = m_card_stack_anchors[i];
			WidgetCardExternalBase card_stack = WidgetCardExternalBase.create(m_product.CardReference, anchor, false, false);

			// A null result is skipped, so the stack can hold fewer widgets than stack_size.
			if (card_stack != null)
			{
				// Stacked copies are decoration only: no collider, no dragging, no mana cost, and
				// scaled to the slot card's size.
				card_stack.ColliderEnabled = false;
				card_stack.IsDragEnabled = false;
				card_stack.LocalScale = m_card_slot.CardSize;
				card_stack.set_mana_cost_display_active(false);

				m_card_stack.Add(card_stack);
			}
		}

		// Re-enabling here ends the lock set in purchase(int).
		m_button_purchase_bulk.isEnabled = true;
		m_button_purchase_single.isEnabled = true;

		PlayerResourceChangeData price_bulk = m_product.PriceBulk;
		// IsAvailable reflects affordability only and is separate from isEnabled; the click
		// handlers route a short balance to the currency popup.
		m_button_purchase_bulk.IsAvailable = PlayerResourceManager.Instance.has_amount(price_bulk);
		m_button_purchase_single.IsAvailable = PlayerResourceManager.Instance.has_amount(m_product.Price);

		m_label_price_bulk.text = price_bulk.Amount.ToString();
		m_label_price_one.text = m_product.Price.Amount.ToString();

		m_label_purchase_bulk.text = Localization.Format("PHRASE_PURCHASE_BULK_CARDS", m_product.Inventory);
		m_label_stock.text = m_product.Inventory.ToString();
		m_label_title.text = m_product.DisplayName;
	}

	private void on_card_slot_clicked_listener(WidgetCardSlot slot)
	{
		// The click event is static, so clicks on other slots arrive here too; only this popup's
		// own slot opens card info.
		if (slot == m_card_slot)
		{
			PopupManager.Instance.
				@get<PopupCardInfo>().
				show(slot.CardReference, false, null);
		}
	}

	private void on_purchased_listener(ProductBase product, ProductSource source)
	{
		refresh();

		// The sold-out tweens play only when a purchase made while this popup is open empties the
		// stock.
		if (m_product.Inventory == 0)
		{
			UIHelper.play_tweens(m_tweens_sold_out, true, true);
		}
	}

	private void on_purchase_failed_listener(ProductBase product, ProductSource source)
	{
		// A failed purchase still refreshes, which brings the disabled buttons back.
		refresh();
	}

	/*============================================================================*/
	/* MONOBEHAVIOUR															  */
	/*============================================================================*/

	protected override void Awake()
	{
		base.Awake();

		// Cached once here and reused by the reset and play calls.
		m_tweens_sold_out = m_display_sold_out.GetComponentsInChildren<UITweener>();
	}

	/*============================================================================*/
	/* PRIVATE VARIABLES														  */
	/*============================================================================*/

	private List<WidgetCardExternalBase> m_card_stack = new List<WidgetCardExternalBase>();

	[SerializeField] private UIButton m_button_purchase_bulk = null;
	[SerializeField] private UIButton m_button_purchase_single = null;

	[SerializeField] private WidgetCardSlotInventory m_card_slot = null;
	[SerializeField] private Transform[] m_card_stack_anchors = null;

	[SerializeField] private GameObject[] m_display_price_premium = null;
	[SerializeField] private GameObject[] m_display_price_soft = null;
	[SerializeField] private GameObject m_display_sold_out = null;

	[SerializeField] private UILabel m_label_price_bulk = null;
	[SerializeField] private UILabel m_label_price_one = null;
	[SerializeField] private UILabel m_label_purchase_bulk = null;
	[SerializeField] private UILabel m_label_stock = null;
	[SerializeField] private UILabel m_label_title = null;

	private ProductCard m_product = null;

	private UITweener[] m_tweens_sold_out = null;
}
