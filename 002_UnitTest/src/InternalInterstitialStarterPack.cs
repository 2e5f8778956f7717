/*
 * Gates and shows the starter pack popup as an internal interstitial. After the shared popup gates
 * it requires a connection, an available starter pack, a minimum player level and an elapsed saved
 * cooldown. show listens for a purchase click and for dismissal, opens the popup and stamps the
 * next allowed time from a remote cooldown, then lets the base record the shared last-shown time.
 */
using System;
using System.Diagnostics;

public class InternalInterstitialStarterPack : InternalInterstitialPopupBase
{
	#region Private properties
	const string SAVE_KEY_TIME_CAN_SHOW = "InternalInterstitialStarterPack::TimeCanShow";
	#endregion

	#region InternalInterstitial
	public override string Identifier
	{
		get { return "PopupStarterPack"; }
	}
	#endregion

	#region Properties
	public static double TimeCanShow
	{
		get { return SaveSystem.get_double(SAVE_KEY_TIME_CAN_SHOW, 0.0d); }
		set { SaveSystem.set_double(SAVE_KEY_TIME_CAN_SHOW, value); }
	}

	public static double SecondsUntilCanShow { get { return Math.Max(0.0d, TimeCanShow - Main.CurrentTime); } }
	#endregion

	#region Public methods
	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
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

		if (!StarterPack.IsAvailable)
		{
			return false;
		}

		if (Main.MetaGamePlayer.Level < ABVariables.STARTER_PACK_REQUIRED_LEVEL.Value)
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
		PopupManager.Instance.get<PopupStarterPack>().show(UIShowSource.InternalInterstitial);
		// Set at show time, so closing the popup without buying still waits out the full cooldown.
		TimeCanShow = Main.CurrentTime + ABVariables.STARTER_PACK_POPUP_COOLDOWN.Value;

		base.show(placement_alias, placement_id);
	}
	#endregion

	#region Callbacks
	void on_purchase_click_listener(WidgetProductIAP product)
	{
		WidgetProductIAP.on_purchase_click_event -= on_purchase_click_listener;
		on_click("PurchaseButton");
	}

	void on_popup_dismiss_listener(PopupBase popup)
	{
		// Dismissals of other popups are skipped, and the listener stays attached until this popup
		// closes.
		if (!(popup is PopupStarterPack))
		{
			return;
		}

		// Removed here as well, because the popup can close without a purchase click having
		// detached it.
		WidgetProductIAP.on_purchase_click_event -= on_purchase_click_listener;
		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
		dismiss();
	}
	#endregion
}
