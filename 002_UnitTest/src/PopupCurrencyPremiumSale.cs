/*
 * Announces the premium currency sale with a countdown and, on click, opens the shop at the sale
 * link from ABVariables. show_if_pending shows the popup only while Pending is set, the sale is
 * available and no tutorial runs, and clears Pending so it shows once per request. The timer takes
 * its seconds from CurrencyPremiumSale and dismisses the popup when it completes.
 */
using System;
using UnityEngine;

/// <summary>
/// Announces the premium currency sale and leads to the shop.
/// </summary>
public class PopupCurrencyPremiumSale : PopupBase
{
	public static event Action on_get_currency_click_event;

	[SerializeField] private UILabel m_label_cta;

	public static bool Pending { get; set; }

	public static bool show_if_pending()
	{
		if (!Pending || !CurrencyPremiumSale.IsAvailable || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return false;
		}
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCurrencyPremiumSale>().show();
		Pending = false;
		return true;
	}

	public void on_get_currency_click()
	{
		dismiss();
		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenShop>().show(ABVariables.SHOP_HYPERLINK_SALE_CURRENCY_PREMIUM.Value, UIShowSource.PopupCurrencyPremiumSaleButton);

		// Raised after the shop has been shown, so listeners run with the shop already open.
		if (on_get_currency_click_event != null)
		{
			on_get_currency_click_event();
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		m_label_cta.text = ABVariables.CURRENCY_PREMIUM_SALE_CTA.Value;
		start_timer();
	}

	protected override void fetch_seconds()
	{
		m_seconds = CurrencyPremiumSale.SecondsRemaining;
	}

	/// <summary>
	/// The sale is over, so there is nothing left to offer.
	/// </summary>
	protected override void on_timer_complete()
	{
		base.on_timer_complete();
		dismiss();
	}
}
