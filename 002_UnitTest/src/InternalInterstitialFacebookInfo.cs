/*
 * Gates and shows the social info popup as an internal interstitial. It reuses the shared popup
 * gates and adds checks for social availability, a connection and a saved per-popup cooldown. show
 * wires a purchase-click listener and a dismiss listener, opens the popup and sets the next
 * allowed time from a remote cooldown value, then calls the base show. The click listener removes
 * itself after reporting one click; the dismiss listener removes both and ends the interstitial.
 */
using System;
using System.Diagnostics;

public class InternalInterstitialFacebookInfo : InternalInterstitialPopupBase
{
	#region Private properties
	const string SAVE_KEY_TIME_CAN_SHOW = "InternalInterstitialFacebookInfo::TimeCanShow";
	#endregion

	#region InternalInterstitial
	public override string Identifier
	{
		get { return "PopupFacebookInfo"; }
	}
	#endregion

	#region Properties
	public static double TimeCanShow
	{
		get { return SaveSystem.get_double(SAVE_KEY_TIME_CAN_SHOW, 0.0d); }
		set { SaveSystem.set_double(SAVE_KEY_TIME_CAN_SHOW, value); }
	}

	/// <summary>
	/// Clamped to zero, so a time already passed reads as 0 and the &gt; 0 test in can_show lets
	/// the popup through.
	/// </summary>
	public static double SecondsUntilCanShow { get { return Math.Max(0.0d, TimeCanShow - Main.CurrentTime); } }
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

		if (!SocialManager.Instance.IsSocialAvailable)
		{
			return false;
		}

		if (!NetworkStateManager.isConnected)
		{
			return false;
		}

		if (SecondsUntilCanShow > 0.0d)
		{
			return false;
		}

		return true;
	}

	public override void show(string placement_alias, string placement_id)
	{
		WidgetProductIAP.on_purchase_click_event += on_purchase_click_listener;
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		PopupManager.Instance.get<PopupFacebookInfo>().show(UIShowSource.InternalInterstitial);
		TimeCanShow = Main.CurrentTime + ABVariables.STARTER_PACK_POPUP_COOLDOWN.Value;

		base.show(placement_alias, placement_id);
	}
	#endregion

	#region Callbacks
	void on_purchase_click_listener(WidgetProductIAP product)
	{
		// Unsubscribes before reporting, so repeated purchase clicks are reported only once per
		// show.
		WidgetProductIAP.on_purchase_click_event -= on_purchase_click_listener;
		on_click("PurchaseButton");
	}

	void on_popup_dismiss_listener(PopupBase popup)
	{
		if (!(popup is PopupFacebookInfo))
		{
			return;
		}

		WidgetProductIAP.on_purchase_click_event -= on_purchase_click_listener;
		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
		dismiss();
	}
	#endregion
}
