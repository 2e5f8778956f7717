/*
 * Drives a tutorial that points the player at a ranked chest on the home screen until a chest is
 * opened. The static register method subscribes to tutorial-dismiss, heartbeat and screen-show
 * events, and each of these calls unsubscribe_and_show. That method shows the tutorial once all of
 * its conditions hold, after removing those static listeners. While the tutorial is shown,
 * instance listeners on chest, popup, screen and matchmaking events call refresh, which activates
 * at most one of three pointers for the target chest. Any chest-open event completes the tutorial,
 * and the start of matchmaking dismisses it.
 */
using UnityEngine;
using System.Linq;

public class TutorialUnlockChest : TutorialInteractionHighlight
{
	[SerializeField]
	private PositionUpdater m_parent_tap_chest_open;
	[SerializeField]
	private PositionUpdater m_parent_tap_chest_slot;
	[SerializeField]
	private PositionUpdater m_parent_tap_chest_unlock;

	#region Registration/Trigger Methods

	/// <summary>
	/// Registers for sync events to trigger the tutorial
	/// </summary>
	public static void register()
	{
		// A completed tutorial subscribes to nothing, so none of the static listeners below can
		// show it again.
		if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockChest>())
		{
			return;
		}

		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event += on_tutorial_heartbeat_listener;

		// The screen dismiss listener stays subscribed until a ScreenChestOpen is dismissed;
		// unsubscribe_and_show removes it, and showing the tutorial, which locks the bottom HUD,
		// subscribes it again to unlock it.
		ScreenBase.on_screen_show_event += static_on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event += static_on_screen_dismiss_listener;
	}

	#endregion

	/// <summary>
	/// Picks the widget anchor from the target chest's state. A locked chest with an active
	/// PopupChestRanked uses the popup's Anchor. A chest that is both unlocking and locked, with no
	/// popup, gets null. Every other case uses the home screen slot whose Chest matches.
	/// </summary>
	protected override Transform fetch_widget_transform()
	{
		ChestRanked chest = get_target_chest();

		PopupChestRanked popup = MonoBehaviourSingleton<PopupManager>.Instance.get_active<PopupChestRanked>();
		if (chest.IsLocked && popup != null)
		{
			return popup.Anchor;
		}
		else
		{
			ScreenHome screen = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>();
			if (chest.IsUnlocking)
			{
				if (chest.IsLocked)
				{
					// show it in the popup only
					return null;
				}
			}
			return screen.RankedChestSlots.FirstOrDefault(x => x.Chest == chest).transform;
		}
	}

	/// <summary>
	/// Shows the bottom HUD locked to ScreenHome and sets the Home navigation hint. It then calls
	/// refresh at once, so the pointers match the current state before any event arrives.
	/// </summary>
	protected override void on_show_start()
	{
		base.on_show_start();

		UIManager.HUDBottom.show(UIShowSource.Untracked);
		UIManager.HUDBottom.tutorial_lock<ScreenHome>();
		ScreenBase.on_screen_dismiss_event += static_on_screen_dismiss_listener;
		MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.Home);

		refresh();
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		// Clears the navigation hint that on_show_start set to Home.
		MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.None);
	}

	#region Listeners

	/// <summary>
	/// Each subscription here has a matching removal in remove_listeners. Keep the two lists in
	/// step, or the static events keep invoking handlers on this instance after it is gone.
	/// </summary>
	protected override void add_listeners()
	{
		base.add_listeners();

		ChestBase.on_chest_open_event += on_chest_open_listener;
		ChestRanked.on_chest_ranked_status_change_event += on_chest_ranked_status_change_listener;
		BattleManager.on_match_making_begin_event += on_match_making_begin_listener;

		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		PopupBase.on_popup_show_event += on_popup_show_listener;

		ScreenBase.on_screen_show_event += on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		ChestBase.on_chest_open_event -= on_chest_open_listener;
		ChestRanked.on_chest_ranked_status_change_event -= on_chest_ranked_status_change_listener;
		BattleManager.on_match_making_begin_event -= on_match_making_begin_listener;

		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
		PopupBase.on_popup_show_event -= on_popup_show_listener;

		ScreenBase.on_screen_show_event -= on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event -= on_screen_dismiss_listener;
	}

	/// <summary>
	/// Only ScreenHome appearing triggers an attempt to show.
	/// </summary>
	private static void static_on_screen_show_listener(ScreenBase screen)
	{
		if (screen is ScreenHome)
		{
			unsubscribe_and_show();
		}
	}

	/// <summary>
	/// Unlocks the bottom HUD after ScreenChestOpen closes. It then removes itself, so it runs once
	/// for each time it is subscribed.
	/// </summary>
	private static void static_on_screen_dismiss_listener(ScreenBase screen)
	{
		if (screen is ScreenChestOpen)
		{
			UIManager.HUDBottom.unlock_all_buttons();
			ScreenBase.on_screen_dismiss_event -= static_on_screen_dismiss_listener;
		}
	}

	private static void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		unsubscribe_and_show();
	}

	private static void on_tutorial_heartbeat_listener()
	{
		unsubscribe_and_show();
	}

	/// <summary>
	/// Each failed guard returns with the static listeners still attached, so the next heartbeat,
	/// tutorial dismiss or ScreenHome show tries again. Showing requires all of these: not in
	/// battle, a main screen showing, the UI not busy, TutorialBattle01 completed, at least one
	/// ranked chest, and ScreenHome active.
	/// </summary>
	private static void unsubscribe_and_show()
	{
		if (Main.BattleManager.IsInBattle)
		{
			return;
		}

		if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
		{
			return;
		}

		if (MonoBehaviourSingleton<TutorialManager>.Instance.is_ui_busy())
		{
			return;
		}

		if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialBattle01>())
		{
			return;
		}

		if (MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChests == 0)
		{
			return;
		}

		if (!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>())
		{
			return;
		}

		// Listeners are removed before show_tutorial, so later events cannot request the tutorial
		// a second time.
		TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event -= on_tutorial_heartbeat_listener;

		ScreenBase.on_screen_show_event -= static_on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event -= static_on_screen_dismiss_listener;

		MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialUnlockChest>();
	}

	#endregion

	#region Callbacks

	/// <summary>
	/// Chooses the chest by priority: the first non-null chest that is not locked, then the first
	/// that is unlocking, then element 0. For example, with [locked, unlocking, unlocked] it
	/// returns the third chest; with [locked, unlocking] it returns the second.
	/// </summary>
	private ChestRanked get_target_chest()
	{
		ChestRanked chest = MonoBehaviourSingleton<ChestManager>.Instance.RankedChests.FirstOrDefault(x => x != null && !x.IsLocked);
		if (chest == null)
		{
			chest = MonoBehaviourSingleton<ChestManager>.Instance.RankedChests.FirstOrDefault(x => x != null && x.IsUnlocking);
		}
		if (chest == null)
		{
			chest = MonoBehaviourSingleton<ChestManager>.Instance.RankedChests[0];
		}
		return chest;
	}

	private void on_chest_open_listener(ChestBase chest, ChestRewardData data)
	{
		complete();
	}

	private void on_chest_ranked_status_change_listener(ChestRanked chest)
	{
		refresh();
	}

	private void on_match_making_begin_listener()
	{
		dismiss();
	}

	private void on_popup_dismiss_listener(PopupBase popup)
	{
		refresh();

		// The anchor chosen in fetch_widget_transform depends on whether a PopupChestRanked is
		// active, so the widget is restored and pulled again when that popup closes.
		if (popup is PopupChestRanked)
		{
			restore_widget_parent();
			pull_interaction_widget();
		}
	}

	private void on_popup_show_listener(PopupBase popup)
	{
		refresh();

		PopupChestRanked ranked_popup = popup as PopupChestRanked;
		if (ranked_popup != null)
		{
			// Every ranked chest popup shown while the tutorial is up is flagged TutorialLocked,
			// and the widget is moved for the new anchor.
			ranked_popup.TutorialLocked = true;

			restore_widget_parent();
			pull_interaction_widget();
		}
	}

	private void on_screen_show_listener(ScreenBase screen)
	{
		refresh();
	}

	private void on_screen_dismiss_listener(ScreenBase screen)
	{
		refresh();
	}

	#endregion

	#region Refresh Methods

	/// <summary>
	/// can_show requires at least one ranked chest and an active ScreenHome. When it is false, all
	/// three pointers are turned off.
	/// </summary>
	private void refresh()
	{
		bool can_show = MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChests > 0 && MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>();
		bool unlock_popup_active = MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupChestRanked>();

		ChestRanked chest = get_target_chest();

		// Slot targets are bound only while unset, from the active home screen. Once bound, they
		// are not rebound if the target chest changes.
		if (m_parent_tap_chest_open.Target == null || m_parent_tap_chest_slot.Target == null)
		{
			ScreenHome screen = MonoBehaviourSingleton<ScreenManager>.Instance.get_active<ScreenHome>();
			if (screen != null)
			{
				WidgetChestSlotRanked slot = screen.RankedChestSlots.FirstOrDefault(x => x.Chest == chest);
				if (slot != null)
				{
					m_parent_tap_chest_open.Target = slot.transform;
					m_parent_tap_chest_slot.Target = slot.transform;
				}
			}
		}

		if (m_parent_tap_chest_unlock.Target == null)
		{
			PopupChestRanked popup = MonoBehaviourSingleton<PopupManager>.Instance.get_active<PopupChestRanked>();
			if (popup != null)
			{
				m_parent_tap_chest_unlock.Target = popup.DisplayUnlockAvailable.transform;
			}
		}

		// At most one pointer is active, and none while the chest is unlocking. For example, a
		// locked chest with its popup open shows only the unlock pointer; closing the popup
		// switches to the slot pointer. An unlocked chest shows the open pointer.
		NGUITools.SetActive(m_parent_tap_chest_open, can_show && !chest.IsUnlocking && !chest.IsLocked);
		NGUITools.SetActive(m_parent_tap_chest_slot, can_show && !chest.IsUnlocking && chest.IsLocked && !unlock_popup_active);
		NGUITools.SetActive(m_parent_tap_chest_unlock, can_show && !chest.IsUnlocking && chest.IsLocked && unlock_popup_active);
	}

	#endregion
}
