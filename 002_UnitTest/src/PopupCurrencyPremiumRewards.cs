using UnityEngine;

/// <summary>
/// Shown after the offer wall: collects the premium currency that its offers left pending on the
/// server.
/// </summary>
public class PopupCurrencyPremiumRewards : PopupBase
{
	public static bool Pending { get; set; }

	public static bool show_if_pending()
	{
		if (!Pending || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return false;
		}
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCurrencyPremiumRewards>().show();
		Pending = false;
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

		// Rewards may not have reached the server list yet, so it is polled again now.
		Main.PendingItemsManager.check_for_items(PendingItemType.Currency);
	}
}
