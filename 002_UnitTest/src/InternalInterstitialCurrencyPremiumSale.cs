/*
 * Decides when the premium-currency sale popup may appear as an internal interstitial, and shows
 * it. can_show adds its own gates on top of the shared popup gates: a connection, an available
 * sale and a saved per-popup cooldown. show subscribes two static event listeners, opens the popup
 * and stamps the next allowed time, then lets the base record the shared last-shown time. The
 * click listener reports one click, and the dismiss listener ends the interstitial when this popup
 * closes.
 */
using System.Diagnostics;

public class InternalInterstitialCurrencyPremiumSale : InternalInterstitialPopupBase
{
	#region Private properties
	const string SAVE_KEY_TIME_CAN_SHOW = "InternalInterstitialCurrencyPremiumSale::TimeCanShow";
	#endregion

	#region InternalInterstitial
	public override string Identifier
	{
		get { return "PopupCurrencyPremiumSale"; }
	}
	#endregion

	#region Properties
	public static double TimeCanShow
	{
		get { return SaveSystem.get_double(SAVE_KEY_TIME_CAN_SHOW, 0.0d); }
		private set { SaveSystem.set_double(SAVE_KEY_TIME_CAN_SHOW, value); }
	}

	/// <summary>
	/// Not clamped, so this goes negative once the cooldown has passed; for example, TimeCanShow
	/// 500 and CurrentTime 800 give -300.
	/// </summary>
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
		// The shared gates run first: no popup, tutorial or battle may be active, and the global
		// popup cooldown must have elapsed.
		if (!base.can_show())
		{
			return false;
		}

		if (!NetworkStateManager.isConnected)
		{
			return false;
		}

		if (!CurrencyPremiumSale.IsAvailable)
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
		PopupCurrencyPremiumSale.on_get_currency_click_event += on_get_currency_click_listener;
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		PopupManager.Instance.get<PopupCurrencyPremiumSale>().show(UIShowSource.InternalInterstitial);
		// Written right after opening, so the cooldown counts from this show however the popup
		// later ends.
		TimeCanShow = Main.CurrentTime + ABVariables.CURRENCY_PREMIUM_SALE_POPUP_COOLDOWN.Value;

		base.show(placement_alias, placement_id);
	}
	#endregion

	#region Callbacks
	void on_get_currency_click_listener()
	{
		PopupCurrencyPremiumSale.on_get_currency_click_event -= on_get_currency_click_listener;
		on_click("GetCurrencyButton");
	}

	void on_popup_dismiss_listener(PopupBase popup)
	{
		if (!(popup is PopupCurrencyPremiumSale))
		{
			return;
		}

		PopupCurrencyPremiumSale.on_get_currency_click_event -= on_get_currency_click_listener;
		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
		dismiss();
	}
	#endregion
}
