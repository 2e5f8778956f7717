using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Interstitials and incentivized ads by placement alias. Aliases ending "_Internal" show the
/// game's own interstitials; other aliases go to the ad network first, and "_External_Internal"
/// ones fall back to the game's own when the network has nothing.
/// </summary>
public static class AdSystem
{
	public delegate void RewardEventHandler(ref RewardInfo info);

	private const string SUFFIX_INTERNAL = "_Internal";
	private const string SUFFIX_EXTERNAL_INTERNAL = "_External_Internal";
	private const string ALIAS_OFFER_WALL = "offer_wall";
	private const string ALIAS_DEFAULT_VIDEO = "default_video";

	public static event Action<string, string> OnInterstitialLoadedEvent = null;
	public static event Action<string, string> OnInterstitialDisplayedEvent = null;
	public static event Action<string, string> OnInterstitialFailedEvent = null;
	public static event Action<string, string> OnInterstitialDismissedEvent = null;
	public static event Action OnInterstitialQuitCancelledEvent = null;
	public static event Action<string, string> OnIncentivizedFailedEvent = null;
	public static event Action<string, string> OnIncentivizedDismissedEvent = null;
	public static event RewardEventHandler OnRewardGrantedEvent = null;
	public static event RewardEventHandler OnRewardFailedToGrantEvent = null;

	public static string quit_interstitial_placement { get; set; }

	private static Dictionary<string, string> s_loaded_providers = new Dictionary<string, string>();
	private static string s_active_interstitial_alias = null;
	private static string s_active_interstitial_provider = null;
	private static string s_active_incentivized_alias = null;
	private static string s_last_incentivized_alias = null;
	private static bool s_is_quitting = false;

	/// <summary>
	/// True while an ad network's interstitial or an incentivized ad is on screen or being fetched;
	/// the game's own interstitials are popups, whose buttons may start a video.
	/// </summary>
	public static bool IsBusy
	{
		get { return (is_interstitial_active() && s_active_interstitial_provider != InternalInterstitialAdapter.PROVIDER_NAME) || s_active_incentivized_alias != null; }
	}

	public static void initialize()
	{
		TapjoyAdapter.initialize();
	}

	public static void cache_interstitial(string placement_alias)
	{
		if (is_internal_only(placement_alias))
		{
			cache_internal(placement_alias);
		}
		else
		{
			TapjoyAdapter.request(placement_alias);
		}
	}

	public static void show_interstitial(string placement_alias, string placement_id)
	{
		string provider;
		if (!s_loaded_providers.TryGetValue(placement_alias, out provider))
		{
			report_failed(InternalInterstitialAdapter.PROVIDER_NAME, placement_alias);
			return;
		}
		s_loaded_providers.Remove(placement_alias);
		bool shown = provider == InternalInterstitialAdapter.PROVIDER_NAME
			? InternalInterstitialAdapter.show(placement_alias)
			: TapjoyAdapter.show(placement_alias);
		if (!shown)
		{
			report_failed(provider, placement_alias);
		}
	}

	public static bool is_interstitial_active()
	{
		return s_active_interstitial_alias != null;
	}

	/// <summary>
	/// Shows the quit placement's ad when the network has one ready and quits once it closes;
	/// otherwise quits at once.
	/// </summary>
	public static void quit_game()
	{
		if (!string.IsNullOrEmpty(quit_interstitial_placement) && TapjoyAdapter.show(quit_interstitial_placement))
		{
			s_is_quitting = true;
			return;
		}
		Application.Quit();
	}

	public static void show_incentivized(string placement_alias)
	{
		s_active_incentivized_alias = placement_alias;
		s_last_incentivized_alias = placement_alias;
		if (!TapjoyAdapter.show(placement_alias))
		{
			TapjoyAdapter.request(placement_alias);
		}
	}

	public static bool has_cached_incentivized_default_video()
	{
		return TapjoyAdapter.is_ready(ALIAS_DEFAULT_VIDEO);
	}

	#region Provider reports
	public static void report_loaded(string provider, string placement_alias)
	{
		if (placement_alias == s_active_incentivized_alias)
		{
			TapjoyAdapter.show(placement_alias);
			return;
		}
		s_loaded_providers[placement_alias] = provider;
		if (OnInterstitialLoadedEvent != null)
		{
			OnInterstitialLoadedEvent(provider, placement_alias);
		}
	}

	public static void report_failed(string provider, string placement_alias)
	{
		if (placement_alias == s_active_incentivized_alias)
		{
			s_active_incentivized_alias = null;
			if (OnIncentivizedFailedEvent != null)
			{
				OnIncentivizedFailedEvent(placement_alias, null);
			}
			return;
		}
		if (provider != InternalInterstitialAdapter.PROVIDER_NAME && placement_alias.EndsWith(SUFFIX_EXTERNAL_INTERNAL))
		{
			cache_internal(placement_alias);
			return;
		}
		if (OnInterstitialFailedEvent != null)
		{
			OnInterstitialFailedEvent(provider, placement_alias);
		}
	}

	public static void report_displayed(string provider, string placement_alias)
	{
		if (placement_alias == s_active_incentivized_alias)
		{
			return;
		}
		s_active_interstitial_alias = placement_alias;
		s_active_interstitial_provider = provider;
		if (OnInterstitialDisplayedEvent != null)
		{
			OnInterstitialDisplayedEvent(provider, placement_alias);
		}
	}

	public static void report_dismissed(string provider, string placement_alias)
	{
		if (placement_alias == s_active_incentivized_alias)
		{
			s_active_incentivized_alias = null;
			if (OnIncentivizedDismissedEvent != null)
			{
				OnIncentivizedDismissedEvent(placement_alias, null);
			}
			if (placement_alias == ALIAS_OFFER_WALL)
			{
				// Closing the offer wall ends its redirect as the game's own decline does: a grant of nothing.
				report_reward(provider, 0);
			}
			return;
		}
		s_active_interstitial_alias = null;
		if (OnInterstitialDismissedEvent != null)
		{
			OnInterstitialDismissedEvent(provider, placement_alias);
		}
		if (s_is_quitting)
		{
			Application.Quit();
		}
	}

	/// <summary>
	/// A video watched to the end on the incentivized placement earns one point, as the game's own
	/// grant for a finished video does (PopupManager.create_video_reward); interstitials' videos and
	/// the offer wall (paid by earned currency) earn nothing here.
	/// </summary>
	public static void report_video_completed(string provider, string placement_alias)
	{
		if (placement_alias == s_active_incentivized_alias && placement_alias != ALIAS_OFFER_WALL)
		{
			report_reward(provider, 1);
		}
	}

	/// <summary>
	/// Rewards belong to the last incentivized ad; nothing earned counts as a failed grant.
	/// </summary>
	public static void report_reward(string provider, int amount)
	{
		RewardInfo info = new RewardInfo(provider, s_last_incentivized_alias, null, s_last_incentivized_alias == ALIAS_OFFER_WALL, amount, amount > 0 ? null : "No reward");
		if (amount > 0)
		{
			if (OnRewardGrantedEvent != null)
			{
				OnRewardGrantedEvent(ref info);
			}
		}
		else if (OnRewardFailedToGrantEvent != null)
		{
			OnRewardFailedToGrantEvent(ref info);
		}
	}
	#endregion

	private static bool is_internal_only(string placement_alias)
	{
		return placement_alias.EndsWith(SUFFIX_INTERNAL) && !placement_alias.EndsWith(SUFFIX_EXTERNAL_INTERNAL);
	}

	private static void cache_internal(string placement_alias)
	{
		if (InternalInterstitialAdapter.cache(placement_alias))
		{
			report_loaded(InternalInterstitialAdapter.PROVIDER_NAME, placement_alias);
		}
		else if (OnInterstitialFailedEvent != null)
		{
			OnInterstitialFailedEvent(InternalInterstitialAdapter.PROVIDER_NAME, placement_alias);
		}
	}
}
