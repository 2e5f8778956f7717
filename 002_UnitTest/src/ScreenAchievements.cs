/*
 * Shows achievement groups in a scrollable list, or a locked view when the static IsLocked is set.
 * When unlocked, on_show_start shows a loading indicator and calls fetch_data, which wraps each
 * group in widget data and sorts by weight. It then passes the result to on_data_available, which
 * snaps the list to the first claimable tier. A listener on ScreenBase's show event refreshes the
 * list once this screen has fully shown.
 */
using UnityEngine;
using System.Linq;

/*=========================================================================================================================================*\
|* %SCREEN%: Achievements
\*=========================================================================================================================================*/

public class ScreenAchievements : ScreenScrollable
{
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Static Vars                                                                                                                       |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	public static bool IsLocked{ get; set; }
		
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Inspector Vars                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/
	
	[SerializeField] private GameObject m_display_google_play;
	[SerializeField] private GameObject m_display_ios;
	/// <summary>
	/// Objects shown only while IsLocked is true. m_parent_unlocked holds the ones shown in the
	/// other case.
	/// </summary>
	[SerializeField] private GameObject[] m_parent_locked;
	[SerializeField] private GameObject[] m_parent_unlocked;

	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Public Methods                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	// Verify back navigation
	public override bool navigate_backwards()
	{
		// Back navigation depends only on InputDisabled here, not on the input-request count that
		// ScreenBase.navigate_backwards checks.
		return !InputDisabled;
	}
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Virtual/Abstract Method Overrides                                                                                                 |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	// Get achievements	
	protected override void fetch_data()
	{
		// Create an array of widget data achievement from each achievement group
		WidgetScrollableAchievement.WidgetData[] achievements = new WidgetScrollableAchievement.WidgetData[Main.AchievementManager.AchievementGroups.Count];
		// One entry per achievement group in the manager's order. The weight sort below decides
		// the display order.
		for(int i = 0; i < Main.AchievementManager.AchievementGroups.Count; i++)
			achievements[i] = new WidgetScrollableAchievement.WidgetData(Main.AchievementManager.AchievementGroups[i]);
		
		// Sort it all pretty
		SortingHelper.sort(achievements, SortType.Weight);
		
		// Send data for processing
		on_data_available(achievements);
	}

	// Got data
	protected override void on_data_available(ISortable[] data)
	{
		base.on_data_available(data);
		
		// Scroll to first newly claimable achievement (if any)
		{
			// Array.Find returns the first claimable entry in sorted order, or null when none is
			// claimable, in which case the scroll position is left as it is.
			ISortable first_newly_claimable_achievement = System.Array.Find(
				m_scrollable_base.Data,
				x => (x as WidgetScrollableAchievement.WidgetData).AchievementGroup.IsTierClaimable
			);
			
			if(first_newly_claimable_achievement != null)
				m_scrollable_base.snap_to_data(first_newly_claimable_achievement);
		}
	}

	// Show
	protected override void on_show_start()
	{
		base.on_show_start();
		
		NGUITools.SetActive(m_parent_locked, IsLocked);
		NGUITools.SetActive(m_parent_unlocked, !IsLocked);
		// The Google Play display is always hidden, while the iOS display follows Platforms.IsiOS.
		NGUITools.SetActive(m_display_google_play, false);
		NGUITools.SetActive(m_display_ios, Platforms.IsiOS);    // iOS Platform specific warning

		// Fetch data
		if(!IsLocked)
		{
			// In the locked state nothing is fetched and no loading indicator is shown.
			show_loading(true);
			fetch_data();
		}
	}
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Private Methods                                                                                                                   |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	protected override void add_listeners()
	{
		base.add_listeners();
		
		// ScreenBase raises this event from on_show_complete, after the screen manager has stopped
		// transitioning.
		ScreenBase.on_screen_show_event += on_screen_show_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		
		ScreenBase.on_screen_show_event -= on_screen_show_listener;
	}

	/// <summary>
	/// The event fires for every screen that finishes showing, so the identity check limits the
	/// refresh to this screen.
	/// </summary>
	private void on_screen_show_listener(ScreenBase screen)
	{
		// Check for an newly claimable achievements
		if(screen == this)
			m_scrollable_base.refresh();
	}
}
