/*
 * Gates and shows the rewarded-video popup that offers premium currency as an internal
 * interstitial. After the shared popup gates and its own saved cooldown, it needs the feature
 * enabled remotely, a connection and a minimum level. Outside the editor, when caching is
 * required, it also needs a cached rewarded video. show wires decline, watch and dismiss listeners
 * and builds the premium-currency reward from a remote amount. It then opens the popup with that
 * reward and stamps the next allowed time before the base show.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class InternalInterstitialVideoIncent : InternalInterstitialPopupBase
{
	#region Private properties
	const string SAVE_KEY_TIME_CAN_SHOW = "InternalInterstitialVideoIncent::TimeCanShow";
	#endregion

	#region Properties
	public static string LastPlacementAlias { get; private set; }
	#endregion

	#region InternalInterstitial
	public override string Identifier
	{
		get { return "PopupVideoIncent"; }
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

		if (SecondsUntilCanShow > 0.0d)
		{
			return false;
		}

		// Evaluated left to right and stops at the first false; in the editor, or when caching is
		// not required, the cached-video query is never made.
		return ABVariables.VIDEO_INCENT_CURRENCY_PREMIUM_AVAILABLE.Value &&
			NetworkStateManager.isConnected &&
			Main.MetaGamePlayer.Level >= ABVariables.VIDEO_INCENT_CURRENCY_PREMIUM_REQUIRED_LEVEL.Value &&
			(Application.isEditor || !ABVariables.VIDEO_CACHE_REQUIRE.Value || AdSystem.has_cached_incentivized_default_video());
	}

	public override void show(string placement_alias, string placement_id)
	{
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		PopupVideoIncent.on_decline_click_event += on_decline_click_listener;
		PopupVideoIncent.on_watch_click_event += on_watch_click_listener;
		// The reward amount is read at show time, so a changed remote value applies from the next
		// show on.
		PlayerResourceChangeData reward = new PlayerResourceChangeData(PlayerResourceType.CurrencyPremium, ABVariables.VIDEO_INCENT_CURRENCY_PREMIUM_AMOUNT.Value);
		PopupManager.Instance.get<PopupVideoIncent>().show(reward, UIShowSource.InternalInterstitial);
		LastPlacementAlias = placement_alias;
		TimeCanShow = Main.CurrentTime + ABVariables.VIDEO_INCENT_CURRENCY_PREMIUM_COOLDOWN.Value;

		base.show(placement_alias, placement_id);
	}
	#endregion

	#region Callbacks
	void on_decline_click_listener()
	{
		PopupVideoIncent.on_decline_click_event -= on_decline_click_listener;
		// Each button listener removes itself first, so a button is reported at most once per
		// show.
		on_click("DeclineButton");
	}

	void on_watch_click_listener()
	{
		PopupVideoIncent.on_watch_click_event -= on_watch_click_listener;
		on_click("WatchButton");
	}

	void on_popup_dismiss_listener(PopupBase popup)
	{
		if (!(popup is PopupVideoIncent))
		{
			return;
		}

		// Detaches all three listeners so that none carries over to a later show.
		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
		PopupVideoIncent.on_decline_click_event -= on_decline_click_listener;
		PopupVideoIncent.on_watch_click_event -= on_watch_click_listener;
		dismiss();
	}
	#endregion
}
