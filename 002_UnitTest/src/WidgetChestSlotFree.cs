/*
 * Shows the free-chest slot: whether any free chest is waiting, one indicator per slot, and a
 * countdown to the next one. OnEnable subscribes to the chest manager's free-chest change event
 * and calls refresh, which toggles the displays and restarts the countdown coroutine. The
 * coroutine calls refresh again when its count reaches zero. Clicking opens the first waiting
 * chest, or shows a flyoff with the wait in hours when none is waiting.
 */
using UnityEngine;
using System;

public class WidgetChestSlotFree : MonoBehaviour
{
	[SerializeField]
	private GameObject m_display_available;
	[SerializeField]
	private GameObject m_display_unavailable;
	[SerializeField]
	private Transform m_flyoff_origin;
	[SerializeField]
	private UILabel m_label_timer;
	[SerializeField]
	private Slot[] m_slots;
	
	public void on_click()
	{
		if (MonoBehaviourSingleton<ChestManager>.Instance.NumFreeChests > 0)
		{
			// Top-screen input is turned off while the chest opens and turned back on by a delayed
			// call five seconds later, so taps are ignored in between.
			MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, false);
			GameHelper.wait_to_call(this, delegate
			{
				MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, true);
			}, 5f);
			MonoBehaviourSingleton<ChestManager>.Instance.FreeChests.first().open(false);
		}
		else
		{
			// Seconds are rounded up to whole hours; for example 5400 seconds gives 1.5, which is
			// shown as 2.
			int hours = Mathf.CeilToInt((float)MonoBehaviourSingleton<ChestManager>.Instance.FreeChestDuration / 3600f);
			Choreography.Options options = new Choreography.Options();
			options.ShowDelay = 0f;
			options.ChoreographyOrigin = m_flyoff_origin;
			options.Text = Localization.Format("DESCRIPTION_CHEST_FREE_UNAVAILABLE", new object[]
			{
				hours
			});
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffScreenTextUpLarge>(options);
		}
	}
	
	private void refresh()
	{
		int count = MonoBehaviourSingleton<ChestManager>.Instance.NumFreeChests;
		
		NGUITools.SetActive(this.m_display_available, count > 0);
		NGUITools.SetActive(this.m_display_unavailable, count == 0);
		
		if (MonoBehaviourSingleton<ChestManager>.Instance.NextFreeChestSecondsRemaining > 0f)
		{
			// Stopping first keeps a single countdown running when refresh is called again by an
			// event or by the coroutine itself.
			this.StopAllCoroutines();
			this.StartCoroutine(this.timer_coroutine());
		}
		
		// Slot i counts as available while the count is greater than i; with two free chests and
		// three slots, slots 0 and 1 show available and slot 2 shows unavailable.
		for (int i = 0; i < this.m_slots.Length; i++)
		{
			NGUITools.SetActive(this.m_slots[i].m_display_unavailable, count <= i);
			NGUITools.SetActive(this.m_slots[i].m_display_available, count > i);
		}
	}
	
	private System.Collections.IEnumerator timer_coroutine()
	{
		// The loop counts a local copy down by half a second per wait, but the label reads the
		// live remaining time from the manager on each pass. The label only updates while no free
		// chest is waiting.
		float seconds = MonoBehaviourSingleton<ChestManager>.Instance.NextFreeChestSecondsRemaining;
		
		while (seconds > 0f)
		{
			if (MonoBehaviourSingleton<ChestManager>.Instance.NumFreeChests == 0)
			{
				this.m_label_timer.text = StringDefinitions.build_timer((double)MonoBehaviourSingleton<ChestManager>.Instance.NextFreeChestSecondsRemaining, 2);
			}
			
			yield return UIManager.WAIT_FOR_TIMER;
			seconds -= 0.5f;
		}
		
		this.refresh();
	}
	
	private void on_free_chest_change_listener()
	{
		this.refresh();
	}
	
	private void OnEnable()
	{
		// OnDisable removes this handler, so a disabled widget does not refresh on chest changes.
		ChestManager.on_free_chest_change_event += on_free_chest_change_listener;
		this.refresh();
	}
	
	private void OnDisable()
	{
		ChestManager.on_free_chest_change_event -= on_free_chest_change_listener;
	}
	
	[Serializable]
	private class Slot
	{
		[SerializeField]
		internal GameObject m_display_available;
		[SerializeField]
		internal GameObject m_display_unavailable;
	}
}
