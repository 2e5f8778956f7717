/*
 * Starts with initialize, which subscribes the static placement and currency callbacks once and
 * then connects. request creates a placement for an alias on first use, caches it and asks it for
 * content. is_ready and show read that cache, so an alias must be requested before it can show.
 * The callbacks pass each event to AdSystem with the provider name and the placement's name, and
 * show and dismiss also flip IsViewShowing.
 */
using System.Collections.Generic;
using TapjoyUnity;

/// <summary>
/// External ads (interstitials, videos and the offer wall) through Tapjoy placements named by the
/// ad system's aliases; it reports back to AdSystem.
/// </summary>
public static class TapjoyAdapter
{
	public const string PROVIDER_NAME = "Tapjoy";

	/// <summary>
	/// Keyed by alias; a placement is created once and reused by later requests for the same alias.
	/// </summary>
	private static Dictionary<string, TJPlacement> s_placements = new Dictionary<string, TJPlacement>();
	private static bool s_is_initialized = false;

	public static bool IsViewShowing { get; private set; }

	public static void initialize()
	{
		// Without this guard a second call would subscribe every listener again, so AdSystem would
		// get each event twice.
		if (s_is_initialized)
		{
			return;
		}
		s_is_initialized = true;
		TJPlacement.OnRequestSuccess += on_request_success_listener;
		TJPlacement.OnRequestFailure += on_request_failure_listener;
		TJPlacement.OnContentReady += on_content_ready_listener;
		TJPlacement.OnContentShow += on_content_show_listener;
		TJPlacement.OnContentDismiss += on_content_dismiss_listener;
		TJPlacement.OnVideoComplete += on_video_complete_listener;
		Tapjoy.OnEarnedCurrency += on_earned_currency_listener;
		Tapjoy.Connect();
	}

	public static void request(string placement_alias)
	{
		// AdManager.setup connects only while interstitials are enabled; videos connect here then.
		initialize();
		TJPlacement placement;
		if (!s_placements.TryGetValue(placement_alias, out placement))
		{
			placement = TJPlacement.CreatePlacement(placement_alias);
			s_placements[placement_alias] = placement;
		}
		placement.RequestContent();
	}

	public static bool is_ready(string placement_alias)
	{
		TJPlacement placement;
		return s_placements.TryGetValue(placement_alias, out placement) && placement.IsContentReady();
	}

	public static bool show(string placement_alias)
	{
		// An alias that was never requested, or whose content has not loaded yet, returns false
		// without showing anything.
		if (!is_ready(placement_alias))
		{
			return false;
		}
		s_placements[placement_alias].ShowContent();
		return true;
	}

	/// <summary>
	/// A request that finds no content is a failure (no fill).
	/// </summary>
	private static void on_request_success_listener(TJPlacement placement)
	{
		if (!placement.IsContentAvailable())
		{
			AdSystem.report_failed(PROVIDER_NAME, placement.GetName());
		}
	}

	private static void on_request_failure_listener(TJPlacement placement, string error)
	{
		AdSystem.report_failed(PROVIDER_NAME, placement.GetName());
	}

	private static void on_content_ready_listener(TJPlacement placement)
	{
		AdSystem.report_loaded(PROVIDER_NAME, placement.GetName());
	}

	private static void on_content_show_listener(TJPlacement placement)
	{
		// Stays true from the show callback until the dismiss callback.
		IsViewShowing = true;
		AdSystem.report_displayed(PROVIDER_NAME, placement.GetName());
	}

	private static void on_content_dismiss_listener(TJPlacement placement)
	{
		IsViewShowing = false;
		AdSystem.report_dismissed(PROVIDER_NAME, placement.GetName());
	}

	private static void on_video_complete_listener(TJPlacement placement)
	{
		AdSystem.report_video_completed(PROVIDER_NAME, placement.GetName());
	}

	private static void on_earned_currency_listener(string currency_name, int amount)
	{
		// The currency name is dropped; AdSystem gets only the amount.
		AdSystem.report_reward(PROVIDER_NAME, amount);
	}
}
