using UnityEngine;
using System;

/// <summary>
/// Description of PopupProductCoupon.
/// </summary>
public class PopupProductCoupon : PopupBase
{
	/*============================================================================*/
	/* PUBLIC DELEGATES                                                           */
	/*============================================================================*/

	/// <summary>
	/// Called when a player clicks on the 'Get Currency Now' button from this 
	/// popup.
	/// </summary>
	public static event Action on_get_currency_click_event;

	/*============================================================================*/
	/* PUBLIC PROPERTIES                                                          */
	/*============================================================================*/

	/// <summary>
	/// Indicates whether this popup is pending.
	/// </summary>
	public static bool Pending { get; set; }

	/*============================================================================*/
	/* PUBLIC                                                                     */
	/*============================================================================*/

	/// <summary>
	/// If this popup is pending and we can show it, go ahead and do so.
	/// </summary>
	/// <returns>Whether this popup was or will be shown.</returns>
	public static bool show_if_pending()
	{
		// A coupon that is no longer available clears the pending flag, so it will not show later.
		if (ProductCoupon.IsAvailable == false)
		{
			Pending = false;
		}

		// Each false return below leaves Pending set, so a later call can still show the popup.
		if (Pending == false || TutorialManager.Instance.is_any_active() == true)
		{
			return false;
		}
		else if (ScreenManager.Instance.is_active<ScreenShop>() == false)
		{
			return false;
		}
		else if (ProductManager.PendingCurrencyPremium > 0.0)
		{
			return false;
		}

		// The flag is cleared only once the popup is actually shown.
		PopupManager.Instance.@get<PopupProductCoupon>().show();
		Pending = false;

		return true;
	}

	/// <summary>
	/// Response function for a click event on the 'Get Currency Now' button found
	/// in this popup.
	/// </summary>
	public void on_get_currency_click()
	{
		dismiss();
		ScreenManager.Instance.@get<ScreenShop>().show(ProductIAPCurrencyPremium.Variant.One, UIShowSource.PopupProductCouponButton);

		if (on_get_currency_click_event != null)
		{
			on_get_currency_click_event();
		}
	}

	/*============================================================================*/
	/* PROTECTED                                                                  */
	/*============================================================================*/

	protected override void on_show_start()
	{
		base.on_show_start();

		// Any other coupon source leaves the description label unchanged from its last text.
		switch (ProductCoupon.CouponSource)
		{
			case CouponSource.Debug: m_label_description.text = Localization.Get("DESCRIPTION_COUPON_ACQUIRED_IAP"); break;
			case CouponSource.IAP: m_label_description.text = Localization.Get("DESCRIPTION_COUPON_ACQUIRED_IAP"); break;
		}

		// Discount coupons carry their own product; otherwise the target product is looked up, and
		// the cast gives null if it is not a premium-currency IAP.
		ProductIAPCurrencyPremium product = ProductCoupon.CouponType == CouponType.Discount ?
			ProductCoupon.DiscountProduct :
			ProductManager.Instance.get_product(ProductCoupon.Target) as ProductIAPCurrencyPremium;

		m_widget_product.populate(product);

		// The A/B flag picks one layout: a direct buy button or a link to the shop, never both.
		NGUITools.SetActive(m_button_purchase, ABVariables.COUPON_LAYOUT_BUY.Value);
		NGUITools.SetActive(m_button_shop, !ABVariables.COUPON_LAYOUT_BUY.Value);
	}

	/*============================================================================*/
	/* PRIVATE VARIABLES                                                          */
	/*============================================================================*/

	[SerializeField] private WidgetProductIAP m_widget_product = null;
	[SerializeField] private UILabel m_label_description = null;
	[SerializeField] private UIButton[] m_button_purchase = null;
	[SerializeField] private UIButton[] m_button_shop = null;
}
