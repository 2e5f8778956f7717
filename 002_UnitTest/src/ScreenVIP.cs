/*
 * Shows the player's VIP state. On show it toggles the locked, unlocked, default and max-level
 * displays and fills the points label and progress bar. It also builds a scrollable list of VIP
 * levels from the current level (at least 1) up to the maximum. One countdown is shared between
 * the remaining VIP time and the premium-currency sale. fetch_seconds chooses which timer and
 * label drive it, and on_timer_complete re-runs that choice by restarting the timer.
 */
using UnityEngine;
using System.Linq;

public class ScreenVIP : ScreenScrollable
{
	[SerializeField] private GameObject m_display_currency_premium_sale;
	[SerializeField] private GameObject m_display_vip_locked;
	[SerializeField] private GameObject m_display_vip_default;
	[SerializeField] private GameObject m_display_vip_max_level;
	[SerializeField] private GameObject m_display_vip_unlocked;
	[SerializeField] private UISprite m_progress_bar;
	[SerializeField] private UILabel m_label_expired;
	[SerializeField] private UILabel m_label_timer_sale;
	[SerializeField] private UILabel m_label_timer_vip;
	[SerializeField] private UILabel m_label_points;
	[SerializeField] private UILabel m_label_level_value;
	[SerializeField] private UILabel[] m_label_level;

	public void on_currency_premium_click()
	{
		// Closes this screen before opening the shop so the two are not stacked.
		dismiss();
		MonoBehaviourSingleton<ScreenManager>.Instance.@get<ScreenShop>().show(ProductIAPCurrencyPremium.Variant.One, UIShowSource.Untracked);
	}

	public void on_dismiss_click()
	{
		MonoBehaviourSingleton<ScreenManager>.Instance.go_back_to<ScreenHome>(null);
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		// Viewing the screen clears the new-level flag and suppresses VIP notices.
		MonoBehaviourSingleton<VIPManager>.Instance.IsNewLevel = false;
		MonoBehaviourSingleton<NoticeManager>.Instance.IsVIPSuppressed = true;
		NGUITools.SetActive(m_display_currency_premium_sale, CurrencyPremiumSale.IsAvailable);
		// At level 0 the locked display shows and the unlocked display hides, because the two
		// conditions are exact opposites.
		NGUITools.SetActive(m_display_vip_locked, MonoBehaviourSingleton<VIPManager>.Instance.Level == 0);
		NGUITools.SetActive(m_display_vip_max_level, MonoBehaviourSingleton<VIPManager>.Instance.IsMaxLevel);
		// Reads the max-level display's state as set on the line above, so these two lines must
		// stay in this order. The default display shows exactly when the max-level one does not.
		NGUITools.SetActive(m_display_vip_default, !m_display_vip_max_level.activeSelf);
		NGUITools.SetActive(m_display_vip_unlocked, MonoBehaviourSingleton<VIPManager>.Instance.Level > 0);
		// The expired label and the VIP timer label are mutually exclusive. At exactly 0 seconds
		// the expired label shows.
		NGUITools.SetActive(m_label_expired, MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining <= 0);
		NGUITools.SetActive(m_label_timer_vip, MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining > 0);
		m_label_level_value.text = MonoBehaviourSingleton<VIPManager>.Instance.Level.ToString();
		UIHelper.set_text(m_label_level, Localization.Format("LABEL_LEVEL", MonoBehaviourSingleton<VIPManager>.Instance.Level.ToString()));

		if (MonoBehaviourSingleton<VIPManager>.Instance.IsMaxLevel)
		{
			m_label_points.text = Localization.Get("LABEL_MAX");
			m_progress_bar.fillAmount = 1.0f;
		}
		else
		{
			// Shows current VIP points over the points needed for the next level. For example, 150
			// points at level 2 with 300 needed for level 3 reads "150/300".
			m_label_points.text = string.Format("{0}/{1}", MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.VIP), MonoBehaviourSingleton<VIPManager>.Instance.get_required_points(MonoBehaviourSingleton<VIPManager>.Instance.Level + 1));
			m_progress_bar.fillAmount = (float)MonoBehaviourSingleton<VIPManager>.Instance.Progress;
		}

		fetch_data();
		start_timer();
	}

	protected override void fetch_data()
	{
		// A screen that is not showing still reports data, as an empty array.
		if (!IsShowing)
		{
			on_data_available(new ISortable[0]);
		}
		else
		{
			int max_level = MonoBehaviourSingleton<VIPManager>.Instance.MaxLevel;
			var data = new System.Collections.Generic.List<WidgetScrollableVIP.WidgetData>(max_level);

			// Starts at level 1 when the player is level 0. With a max of 5, level 0 lists levels
			// 1 to 5 and level 3 lists 3 to 5. max_level is only the list's starting capacity.
			for (int i = Mathf.Max(1, MonoBehaviourSingleton<VIPManager>.Instance.Level); i <= max_level; ++i)
			{
				data.Add(new WidgetScrollableVIP.WidgetData(i));
			}

			on_data_available(data.ToArray());
		}
	}

	protected override void on_timer_changed()
	{
		base.on_timer_changed();
		// Re-checks on each tick so the sale display hides as soon as the sale ends.
		NGUITools.SetActive(m_display_currency_premium_sale, CurrencyPremiumSale.IsAvailable);
		
		if (MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining > 0.0)
		{
			m_label_timer_sale.text = StringDefinitions.build_timer(CurrencyPremiumSale.SecondsRemaining, 2);
		}
	}

	protected override void on_timer_complete()
	{
		base.on_timer_complete();
		NGUITools.SetActive(m_label_expired, MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining <= 0);
		NGUITools.SetActive(m_label_timer_vip, MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining > 0);
		// Restarting calls fetch_seconds again, so an expired VIP timer hands the countdown over
		// to the sale timer.
		start_timer();
	}

	/// <summary>
	/// Chooses the label and seconds for the base countdown. Remaining VIP time takes precedence
	/// over the sale.
	/// </summary>
	protected override void fetch_seconds()
	{
		if (MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining > 0.0)
		{
			m_label_timer = m_label_timer_vip;
			m_seconds = MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining;
		}
		else
		{
			m_label_timer = m_label_timer_sale;
			m_seconds = CurrencyPremiumSale.SecondsRemaining;
		}
	}
}
