/*
 * Gates and shows the premium-currency subscription offer as an internal interstitial. On top of
 * the shared popup gates it needs a connection, an available offer, no remaining subscription time
 * and an elapsed saved per-popup cooldown. show listens for popup dismissal, opens the offer and
 * stamps the next allowed time, then defers to the base, which records the shared last-shown time.
 */
using System.Diagnostics;

public class InternalInterstitialCurrencyPremiumSubscription : InternalInterstitialPopupBase
{
	#region Private properties
	const string SAVE_KEY_TIME_CAN_SHOW = "InternalInterstitialCurrencyPremiumSubscription::TimeCanShow";
	#endregion

	#region InternalInterstitial
	public override string Identifier
	{
		get { return "PopupCurrencyPremiumSubscriptionOffer"; }
	}
	#endregion

	#region Properties
	public static double TimeCanShow
	{
		get { return SaveSystem.get_double(SAVE_KEY_TIME_CAN_SHOW, 0.0d); }
		private set { SaveSystem.set_double(SAVE_KEY_TIME_CAN_SHOW, value); }
	}

	public static float SecondsUntilCanShow { get { return (float)(TimeCanShow - Main.CurrentTime); } }
	#endregion

	#region Public methods
	[Conditional("UNITY_EDITOR"), Conditional("DEBUG")]
	public static void debug_show_early(double seconds)
	{
		TimeCanShow = Main.CurrentTime + seconds;
	}
	#endregion

	#region InternalInterstitial
	public override bool can_show()
	{
		if (!base.can_show())
		{
			return false;
		}

		if (!NetworkStateManager.isConnected)
		{
			return false;
		}

		if (!CurrencyPremiumSubscription.IsAvailable)
		{
			return false;
		}

		// Any remaining subscription time blocks the offer; only a value of zero or less lets it
		// through.
		if (CurrencyPremiumSubscription.SecondsRemaining > 0.0d)
		{
			return false;
		}

		if (Main.CurrentTime < TimeCanShow)
		{
			return false;
		}

		return true;
	}

	public override void show(string placement_alias, string placement_id)
	{
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		PopupManager.Instance.get<PopupCurrencyPremiumSubscriptionOffer>().show(UIShowSource.InternalInterstitial);
		TimeCanShow = Main.CurrentTime + ABVariables.CURRENCY_PREMIUM_SUBSCRIPTION_INTERSTITIAL_COOLDOWN.Value;

		base.show(placement_alias, placement_id);
	}

	void on_popup_dismiss_listener(PopupBase popup)
	{
		// The dismiss event is static and fires for every popup, so other popups are ignored and
		// the listener stays attached.
		if (!(popup is PopupCurrencyPremiumSubscriptionOffer))
		{
			return;
		}

		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
		dismiss();
	}
	#endregion
}
