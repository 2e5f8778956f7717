using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Shows the game's own interstitials: each placement has a waterfall of interstitial identifiers,
/// and the first one that can show is used.
/// </summary>
public static class InternalInterstitialAdapter
{
	public const string PROVIDER_NAME = "InternalInterstitial";

	private static Dictionary<string, string[]> s_waterfalls = new Dictionary<string, string[]>();
	private static Dictionary<string, InternalInterstitial> s_loaded = new Dictionary<string, InternalInterstitial>();
	private static List<InternalInterstitial> s_interstitials = null;

	private static List<InternalInterstitial> Interstitials
	{
		get
		{
			if (s_interstitials == null)
			{
				s_interstitials = typeof(InternalInterstitial).Assembly.GetTypes()
					.Where(x => x.IsSubclassOf(typeof(InternalInterstitial)) && !x.IsAbstract)
					.Select(x => (InternalInterstitial)Activator.CreateInstance(x))
					.ToList();
			}
			return s_interstitials;
		}
	}

	public static void add_placement(string placement, string[] waterfall)
	{
		s_waterfalls[placement] = waterfall ?? new string[0];
	}

	/// <summary>
	/// Picks the interstitial for an alias ("Placement_Internal" or "Placement_External_Internal");
	/// false when none of its placement's waterfall can show now.
	/// </summary>
	public static bool cache(string placement_alias)
	{
		string[] waterfall;
		if (!s_waterfalls.TryGetValue(get_placement(placement_alias), out waterfall))
		{
			return false;
		}
		for (int i = 0; i < waterfall.Length; ++i)
		{
			InternalInterstitial interstitial = Interstitials.Find(x => x.Identifier == waterfall[i]);
			if (interstitial != null && interstitial.can_show())
			{
				s_loaded[placement_alias] = interstitial;
				return true;
			}
		}
		return false;
	}

	public static bool show(string placement_alias)
	{
		InternalInterstitial interstitial;
		if (!s_loaded.TryGetValue(placement_alias, out interstitial))
		{
			return false;
		}
		s_loaded.Remove(placement_alias);
		interstitial.show(placement_alias, get_placement(placement_alias));
		return true;
	}

	private static string get_placement(string placement_alias)
	{
		int index = placement_alias.IndexOf('_');
		return index < 0 ? placement_alias : placement_alias.Substring(0, index);
	}
}
