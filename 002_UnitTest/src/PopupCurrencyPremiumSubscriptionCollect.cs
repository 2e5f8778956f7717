/*
 * Shows the subscription's daily premium amount and the days left while a flag set elsewhere is
 * pending, then consumes all pending currency on collect. show_if_pending shows nothing while a
 * tutorial is active or collecting is not allowed, and it keeps the flag for a later try.
 */
using UnityEngine;

/// <summary>
/// Collects the daily premium currency of the subscription, which the server holds as pending
/// currency.
/// </summary>
public class PopupCurrencyPremiumSubscriptionCollect : PopupBase
{
	[SerializeField] private UILabel m_label_amount;
	[SerializeField] private UILabel m_label_days_remaining;

	public static bool Pending { get; set; }
	public static UIShowSource PendingSource { get; set; }

	public static bool show_if_pending()
	{
		if (!Pending || !CurrencyPremiumSubscription.CanCollect || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return false;
		}
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCurrencyPremiumSubscriptionCollect>().show(PendingSource);
		// Cleared only after showing, so the stored source is used once and then reset to
		// Untracked.
		Pending = false;
		PendingSource = UIShowSource.Untracked;
		return true;
	}

	public void on_collect_click()
	{
		Main.PendingItemsManager.consume_all(PendingItemType.Currency);
		dismiss();
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		m_label_amount.text = StringDefinitions.build_string(PlayerResourceType.CurrencyPremium, CurrencyPremiumSubscription.AmountPerDay);
		m_label_days_remaining.text = CurrencyPremiumSubscription.DaysRemaining.ToString();
	}
}
