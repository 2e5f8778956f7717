/*
 * Shows a coupon offer attached to a premium currency product. populate resets CouponType to
 * Invalid. From the static ProductCoupon state it then picks BOGO or Discount, shows the matching
 * display, fills the price and description labels and starts a countdown. In any other case it
 * hides itself with CouponType left Invalid, and WidgetProductIAP reads that value to decide
 * whether to show its own purchase button.
 */
using System.Collections;
using UnityEngine;

public class WidgetProductCoupon : MonoBehaviour
{
	[SerializeField] private GameObject m_display_coupon_bogo;
	[SerializeField] private GameObject m_display_coupon_discount;

	[SerializeField] private UILabel m_label_timer;
	[SerializeField] private UILabel m_label_price_discount;
	[SerializeField] private UILabel[] m_label_price_default;
	[SerializeField] private UILabel[] m_label_description;

	/// <summary>
	/// Invalid whenever the last populate hid the widget.
	/// </summary>
	public CouponType CouponType
	{
		get;
		private set;
	}
		
	public void populate(ProductIAPCurrencyPremium product_premium)
	{
		// Stops the previous countdown so that repeated populate calls never run two timers on the
		// same label.
		StopAllCoroutines();

		CouponType = CouponType.Invalid;

		// do nothing if our coupon is not available
		if (product_premium == null || !ProductCoupon.IsAvailable)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		// BOGO applies only when this product's variant equals the coupon's Target.
		if (ProductCoupon.CouponType == CouponType.BOGO && product_premium.ProductVariant == ProductCoupon.Target)
		{
			CouponType = CouponType.BOGO;

			NGUITools.SetActive(gameObject, true);
			NGUITools.SetActive(m_display_coupon_discount, false);
			NGUITools.SetActive(m_display_coupon_bogo, true);
		}
		else if (ProductCoupon.CouponType == CouponType.Discount && product_premium == ProductCoupon.DiscountProduct)
		{
			// Discount applies only when this product is the coupon's DiscountProduct.
			CouponType = CouponType.Discount;

			NGUITools.SetActive(gameObject, true);
			NGUITools.SetActive(m_display_coupon_bogo, false);
			NGUITools.SetActive(m_display_coupon_discount, true);
		}
		else
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		// Fetched for both coupon types; in the Discount case its price is shown as the regular
		// price that the discount is compared against.
		var product_bogo = MonoBehaviourSingleton<ProductManager>.Instance.get_product(ProductCoupon.Target);

		// set price text
		if (ProductCoupon.CouponType == CouponType.Discount)
		{
			m_label_price_discount.text = ProductCoupon.DiscountProduct.DisplayPrice; 
			UIHelper.set_text(m_label_price_default, Localization.Format("LABEL_AMOUNT_SALE", product_bogo.DisplayPrice));
			// Two lines: the discount product's premium amount, then a percent-off text built with
			// the fixed value "50".
			UIHelper.set_text(m_label_description, string.Format("{0}\n{1}",
				StringDefinitions.build_string(PlayerResourceType.CurrencyPremium, ProductCoupon.DiscountProduct.get_amount(PlayerResourceType.CurrencyPremium, true)),
				Localization.Format("LABEL_PERCENT_OFF", "50")));
			
		}
		else
		{
			// BOGO shows only the target's regular price; the discount price label is not set in
			// this branch.
			UIHelper.set_text(m_label_price_default, product_bogo.DisplayPrice);
			UIHelper.set_text(m_label_description, string.Format("{0}\n{1}",
				StringDefinitions.build_string(PlayerResourceType.CurrencyPremium, product_bogo.get_amount(PlayerResourceType.CurrencyPremium, true)),
				Localization.Get("LABEL_COUPON_BOGO")));
		
		}
		StartCoroutine(timer_coroutine());
	}

	IEnumerator timer_coroutine()
	{
		// SecondsRemaining is read once and then counted down locally by 0.5 per wait, subtracting
		// before display. From 10 the label shows 9.5, 9 and so on down to 0, then the loop ends.
		double seconds = ProductCoupon.SecondsRemaining;

		while (seconds > 0)
		{
			seconds -= 0.5;
			m_label_timer.text = StringDefinitions.build_timer(seconds);
			yield return UIManager.WAIT_FOR_TIMER;
		}
	}
}
