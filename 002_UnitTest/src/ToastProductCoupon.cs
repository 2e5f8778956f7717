/*
 * Product coupon toast. It shows a BOGO or discount display with a live countdown label. It is
 * relevant while the coupon is available and either already showing, inside its last minute, or
 * past a cooldown since the last dismissal. A click records the dismissal and opens the shop. A
 * coupon start pushes the dismissal time forward so the toast holds off for a while.
 */
using System.Collections;
using UnityEngine;

public class ToastProductCoupon : ToastBase
{
	private const string SAVE_KEY_TIME_DISMISSED = "ToastProductCoupon::TimeDismissed";
	[SerializeField] private GameObject m_display_coupon_bogo;
	[SerializeField] private GameObject m_display_coupon_discount;
	[SerializeField] private UILabel m_label_timer;

	private double TimeDismissed
	{
		get
		{
			return SaveSystem.get_double(SAVE_KEY_TIME_DISMISSED);
		}
		set
		{
			SaveSystem.set_double(SAVE_KEY_TIME_DISMISSED, value);
		}
	}
	
	public override void on_click()
	{
		base.on_click();
		TimeDismissed = Main.CurrentTime;
		MonoBehaviourSingleton<ScreenManager>.Instance.@get<ScreenShop>().show(ProductIAPCurrencyPremium.Variant.One, UIShowSource.ToastProductCoupon);
	}

	/// <summary>
	/// The checks run in order. No coupon always means false. An active countdown keeps the toast
	/// up. The final 60 seconds override the cooldown.
	/// </summary>
	public override bool is_relevant()
	{
		if(!ProductCoupon.IsAvailable)
		{
			return false;
		}
		
		if(m_remaining_wait > 0.0f)
		{
			return true;
		}

		if(ProductCoupon.SecondsRemaining <= 60.0)
		{
			return true;
		}
		
		return Main.CurrentTime - TimeDismissed >= ABVariables.COUPON_TOAST_TIME_OFF.Value;
	}

	public override void add_listeners()
	{
		base.add_listeners();
		ProductCoupon.on_product_coupon_start_event += on_product_coupon_start_listener;
	}

	public override void show()
	{
		base.show();
		// The two displays are mutually exclusive by coupon type. Any other type hides both.
		NGUITools.SetActive(m_display_coupon_bogo, ProductCoupon.CouponType == CouponType.BOGO);
		NGUITools.SetActive(m_display_coupon_discount, ProductCoupon.CouponType == CouponType.Discount);
		m_label_timer.text = StringDefinitions.build_timer(ProductCoupon.SecondsRemaining, 2);
	}
	
	protected override int fetch_priority()
	{
		return ABVariables.TOAST_PRIORITY_PRODUCT_COUPON.Value;
	}
	
	protected override void on_show_tweens_finished()
	{
		base.on_show_tweens_finished();
		// With 60 s or less left, the toast stays until the coupon ends. For example, 45 s left
		// gives a 45 s wait.
		m_remaining_wait = ProductCoupon.SecondsRemaining <= 60.0 ? (float)ProductCoupon.SecondsRemaining : ABVariables.COUPON_TOAST_TIME_ON.Value;
		StartCoroutine(waiting_coroutine());
	}
	
	protected override IEnumerator on_wait()
	{
		// Refreshes the coupon timer label on every tick of at most 0.5 s.
		m_label_timer.text = StringDefinitions.build_timer(ProductCoupon.SecondsRemaining, 2);

		if (m_remaining_wait <= 0.0f)
		{
			TimeDismissed = Main.CurrentTime;
		}
		
		yield break;
	}

	private void on_product_coupon_start_listener()
	{
		// Stores a future time. With a time-off of 600, the cooldown check passes only 1200 s
		// after the coupon starts, unless the final minute comes first.
		TimeDismissed = Main.CurrentTime + ABVariables.COUPON_TOAST_TIME_OFF.Value;
	}
}
