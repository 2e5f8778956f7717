/*
 * Base of the game's own interstitials. show records the placement, marks the interstitial as
 * showing, raises on_show_event and reports the display to AdSystem. dismiss reports the matching
 * dismissal.
 */
using System;
using UnityEngine;

/// <summary>
/// One of the game's own interstitials (a popup offer) that InternalInterstitialAdapter shows for
/// an ad placement.
/// </summary>
public abstract class InternalInterstitial
{
	public static event Action<InternalInterstitial> on_show_event = null;

	public abstract string Identifier { get; }

	public string PlacementAlias { get; private set; }
	public string PlacementID { get; private set; }
	public bool IsShowing { get; private set; }

	public virtual bool can_show()
	{
		return true;
	}

	public virtual void show(string placement_alias, string placement_id)
	{
		PlacementAlias = placement_alias;
		PlacementID = placement_id;
		IsShowing = true;
		if (on_show_event != null)
		{
			on_show_event(this);
		}
		AdSystem.report_displayed(InternalInterstitialAdapter.PROVIDER_NAME, placement_alias);
	}

	public void dismiss()
	{
		// The guard means a repeated dismiss, or one without a show, reports nothing to AdSystem.
		if (!IsShowing)
		{
			return;
		}
		IsShowing = false;
		AdSystem.report_dismissed(InternalInterstitialAdapter.PROVIDER_NAME, PlacementAlias);
	}

	public void on_click(string button_name)
	{
		Debug.Log(string.Format("InternalInterstitial {0} ({1}): {2} clicked", Identifier, PlacementID, button_name));
	}
}
