/*
 * Gates and shows the reward vault popup as an internal interstitial. On top of the shared popup
 * gates it requires a connection, a minimum player level and an elapsed saved cooldown. show
 * attaches an offer-wall click listener and a dismiss listener, opens the popup and pushes the
 * next allowed time a fixed day ahead, then calls the base show.
 */
using System;
using System.Diagnostics;

public class InternalInterstitialRewardVault : InternalInterstitialPopupBase
{
	#region Private properties
	const string SAVE_KEY_TIME_CAN_SHOW = "InternalInterstitialRewardVault::TimeCanShow";
	#endregion

	#region InternalInterstitial
	public override string Identifier
	{
		get { return "PopupRewardVault"; }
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

		// A player exactly at the required level passes.
		if (Main.MetaGamePlayer.Level < ABVariables.OFFER_WALL_INTTERSTITIAL_REQUIRED_LEVEL.Value)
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
		UIBase.on_offer_wall_clicked_event += on_offer_wall_clicked_listener;
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		PopupManager.Instance.get<PopupRewardVault>().show(UIShowSource.InternalInterstitial);
		// A fixed 86400 seconds rather than a remote value, so this show path cannot repeat within
		// a day unless debug_show_early moves the time.
		TimeCanShow = Main.CurrentTime + TimeSpan.FromDays(1.0d).TotalSeconds;

		base.show(placement_alias, placement_id);
	}
	#endregion

	#region Callbacks
	void on_offer_wall_clicked_listener(UIBase ui)
	{
		// Offer-wall clicks from other UI are ignored and leave the listener attached.
		if (ui is PopupRewardVault)
		{
			UIBase.on_offer_wall_clicked_event -= on_offer_wall_clicked_listener;
			on_click("OfferWallButton");
		}
	}

	void on_popup_dismiss_listener(PopupBase popup)
	{
		if (!(popup is PopupRewardVault))
		{
			return;
		}

		UIBase.on_offer_wall_clicked_event -= on_offer_wall_clicked_listener;
		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
		dismiss();
	}
	#endregion
}
