/*
 * Rating prompt whose two labels come from A/B-configured localization keys. Both buttons close
 * the popup and raise their own static event; rating also opens the market URL from Main.
 */
using UnityEngine;
using System;

/// <summary>
/// Description of PopupRateUs.
/// </summary>
public class PopupRateUs : PopupBase
{
	/*============================================================================*/
	/* PUBLIC DELEGATES                                                           */
	/*============================================================================*/

	public static event Action on_decline_click_event;
	/// <summary>
	/// Static events, so listeners hear clicks from any instance; both are raised after dismiss.
	/// </summary>
	public static event Action on_rate_click_event;

	/*============================================================================*/
	/* PUBLIC                                                                     */
	/*============================================================================*/

	public void on_decline_click()
	{
		dismiss();

		if (on_decline_click_event != null)
		{
			on_decline_click_event();
		}
	}

	public void on_rate_us_click()
	{
		dismiss();

		if (on_rate_click_event != null)
		{
			on_rate_click_event();
		}

		// The URL opens only after the rate listeners have been notified.
		MonoBehaviourSingleton<UIManager>.Instance.open_url(Main.MarketURL);
	}

	/*============================================================================*/
	/* PROTECTED                                                                  */
	/*============================================================================*/

	protected override void on_show_start()
	{
		base.on_show_start();

		// The A/B values are localization keys, not display text.
		m_label_feedback.text = Localization.Get(ABVariables.RATE_US_FEEDBACK_LOCALIZATION_KEY.Value);
		m_label_rate_us.text = Localization.Get(ABVariables.RATE_US_RATE_LOCALIZATION_KEY.Value);
	}

	/*============================================================================*/
	/* PRIVATE VARIABLES                                                          */
	/*============================================================================*/

	[SerializeField] private UILabel m_label_feedback = null;
	[SerializeField] private UILabel m_label_rate_us = null;
}
