/*
 * Sells a single chest product. A purchase click goes to the not-enough-currency popup when the
 * player can't afford it, to a confirmation step when the price reaches an A/B-configured
 * threshold, and otherwise straight to purchase, which closes the popup before buying. show sets
 * both the product and the chest definition used by the base class before showing.
 */
using UnityEngine;

/// <summary>
/// Description of PopupProductChest.
/// </summary>
public class PopupProductChest : PopupChestBase
{
	/*============================================================================*/
	/* PUBLIC																	  */
	/*============================================================================*/

	public void on_purchase_click()
	{
		if (PlayerResourceManager.Instance.has_amount(m_product.Price) == false)
		{
			PopupManager.Instance.
				@get<PopupNotEnoughCurrency>().
				show(m_product.Price, PlayerResourceSource.Invalid, null, UIShowSource.Untracked, purchase);
		}
		else if (m_product.Price.Amount >= ABVariables.SHOP_CONFIRM_THRESHOLD.Value)
		{
			confirm_purchase(m_product.DisplayName, m_product.Price, UIShowSource.Untracked);
		}
		else
		{
			purchase();
		}
	}

	public void show(ProductChest product)
	{
		// A null product leaves the previous product in place and doesn't show anything.
		if (product == null)
		{
			return;
		}

		m_product = product;
		m_chest_definition = product.Chest;

		show();
	}

	/*============================================================================*/
	/* PROTECTED																  */
	/*============================================================================*/

	protected override void refresh()
	{
		base.refresh();

		m_label_price.text = m_product.Price.Amount.ToString();
		// The button's availability tracks whether the player can afford the price now, recomputed
		// on each refresh.
		m_button_purchase.IsAvailable = PlayerResourceManager.Instance.has_amount(m_product.Price);
	}

	protected override void purchase()
	{
		dismiss();
		m_product.purchase(ProductSource.Shop);
	}

	/*============================================================================*/
	/* PRIVATE VARIABLES														  */
	/*============================================================================*/

	[SerializeField] private UIButton m_button_purchase = null;

	[SerializeField] private UILabel m_label_price = null;

	private ProductChest m_product = null;
}
