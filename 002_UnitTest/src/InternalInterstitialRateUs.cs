/*
 * Gates and shows the rate-us popup as an internal interstitial. Beyond the shared popup gates it
 * needs a connection, an elapsed saved cooldown, a minimum session number and fewer saved views
 * than a remote maximum. show subscribes four listeners, opens the popup, counts the view,
 * remembers the placement alias and stamps the next allowed time, then the base records the shared
 * time. Each click listener reports its button once; the dismiss listener detaches all four and
 * ends the interstitial.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class InternalInterstitialRateUs : InternalInterstitialPopupBase
{
	#region Private properties
	const string SAVE_KEY_TIME_CAN_SHOW = "InternalInterstitialRateUs::TimeCanShow";
	const string SAVE_KEY_VIEW_COUNT = "PopupRateUs::ViewCount{0}";
	#endregion

	#region Properties
	/// <summary>
	/// Set on every show and not cleared on dismissal, so it keeps the alias of the latest rate-us
	/// show.
	/// </summary>
	public static string LastPlacementAlias { get; private set; }
	#endregion

	#region InternalInterstitial
	public override string Identifier
	{
		get { return "PopupRateUs"; }
	}
	#endregion

	#region Properties
	public static double TimeCanShow
	{
		get { return SaveSystem.get_double(SAVE_KEY_TIME_CAN_SHOW, 0.0d); }
		set { SaveSystem.set_double(SAVE_KEY_TIME_CAN_SHOW, value); }
	}

	public static int ViewCount
	{
		get { return SaveSystem.get_int(SAVE_KEY_VIEW_COUNT, 0); }
		private set { SaveSystem.set_int(SAVE_KEY_VIEW_COUNT, value); }
	}

	public static double SecondsUntilCanShow { get { return Math.Max(0.0d, TimeCanShow - Main.CurrentTime); } }
	#endregion

	#region Public methods
	[Conditional("UNITY_EDITOR"), Conditional("DEBUG")]
	public static void debug_show_early(double seconds)
	{
		TimeCanShow = Main.CurrentTime + seconds;
	}
	#endregion

	#region Public methods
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

		if (SecondsUntilCanShow > 0.0d)
		{
			return false;
		}

		if (Main.Session < ABVariables.RATE_US_SESSION_REQUIREMENT.Value)
		{
			return false;
		}

		if (ViewCount >= ABVariables.RATE_US_MAX_VIEWS.Value)
		{
			return false;
		}

		return true;
	}

	public override void show(string placement_alias, string placement_id)
	{
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		PopupRateUs.on_decline_click_event += on_rate_us_decline_click_listener;
		UIBase.on_feedback_click_event += on_rate_us_feedback_click_listener;
		PopupRateUs.on_rate_click_event += on_rate_us_rate_click_listener;
		PopupManager.Instance.get<PopupRateUs>().show(UIShowSource.InternalInterstitial);
		// Counted when the popup is shown, not when it is dismissed, so a show that ends without
		// any click still uses up one view.
		ViewCount++;
		LastPlacementAlias = placement_alias;
		TimeCanShow = Main.CurrentTime + ABVariables.RATE_US_POPUP_COOLDOWN.Value;

		base.show(placement_alias, placement_id);
	}
	#endregion

	#region Callbacks
	void on_rate_us_decline_click_listener()
	{
		PopupRateUs.on_decline_click_event -= on_rate_us_decline_click_listener;
		on_click("DeclineButton");
	}

	void on_rate_us_feedback_click_listener(UIBase ui)
	{
		// The feedback event is shared by all UI, so only clicks from the rate-us popup are
		// reported.
		if (ui is PopupRateUs)
		{
			UIBase.on_feedback_click_event -= on_rate_us_feedback_click_listener;
			on_click("FeedbackButton");
		}
	}

	void on_rate_us_rate_click_listener()
	{
		// Saturates the view count so that the ViewCount check blocks every later show; for
		// example, a maximum of 3 and a count of 1 become 3, and 3 >= 3 fails.
		ViewCount = ABVariables.RATE_US_MAX_VIEWS.Value;

		PopupRateUs.on_rate_click_event -= on_rate_us_rate_click_listener;
		on_click("RateButton");
	}

	void on_popup_dismiss_listener(PopupBase popup)
	{
		if (!(popup is PopupRateUs))
		{
			return;
		}

		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
		PopupRateUs.on_decline_click_event -= on_rate_us_decline_click_listener;
		UIBase.on_feedback_click_event -= on_rate_us_feedback_click_listener;
		PopupRateUs.on_rate_click_event -= on_rate_us_rate_click_listener;
		dismiss();
	}
	#endregion
}
