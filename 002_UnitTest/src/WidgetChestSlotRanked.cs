/*
 * Shows one ranked chest slot, which may be empty, locked, unlocking or open. populate stores the
 * chest and calls refresh. refresh keeps the pooled chest model if it matches the chest type,
 * toggles the displays and labels, moves the model under the animation for the state and plays the
 * spawn, ready or idle clip. While the chest is unlocking, timer_coroutine updates the timer and
 * cost labels and calls refresh when time runs out. The status event, subscribed only while
 * enabled, refreshes the slot holding that chest, and OnDisable clears the chest and returns the
 * model.
 */
using System.Collections;
using UnityEngine;

public class WidgetChestSlotRanked : MonoBehaviour
{
	[SerializeField]
	private Animation m_animation_chest_locked;
	[SerializeField]
	private Animation m_animation_chest_open;
	[SerializeField]
	private Animation m_animation_chest_unlocking;
	[SerializeField]
	private AnimationClip m_animation_clip_chest_idle;
	[SerializeField]
	private AnimationClip m_animation_clip_chest_ready;
	[SerializeField]
	private GameObject m_display_empty;
	[SerializeField]
	private GameObject m_display_locked;
	[SerializeField]
	private GameObject m_display_open;
	[SerializeField]
	private GameObject m_display_tap_to_unlock;
	[SerializeField]
	private GameObject m_display_unlocking;
	[SerializeField]
	private Transform m_flyoff_destination;
	[SerializeField]
	private UILabel m_label_timer_locked;
	[SerializeField]
	private UILabel m_label_timer_unlocking;
	[SerializeField]
	private UILabel[] m_label_unlock_cost;
	
	private ChestRanked m_chest;
	private WidgetChest m_widget_chest;
	
	/// <summary>
	/// Set from outside this class; play_spawn_animation plays this clip when a chest is populated
	/// with was_pending set.
	/// </summary>
	public AnimationClip AnimationClipChestSpawn { get; set; }
	
	public ChestRanked Chest
	{
		get
		{
			return this.m_chest;
		}
	}
	
	public Transform FlyoffDestination
	{
		get
		{
			return this.m_flyoff_destination;
		}
	}
	
	public void on_click()
	{
		if (this.m_chest == null)
		{
			return;
		}
		
		// A locked chest opens the unlock popup. Any other chest opens at once, with top-screen
		// input turned off for five seconds.
		if (this.m_chest.IsLocked)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupChestRanked>().show(this.m_chest);
		}
		else
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, false);
			GameHelper.wait_to_call(this, delegate
			{
				MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, true);
			}, 5f);
			this.m_chest.open(false);
		}
	}
	
	/// <summary>
	/// was_pending marks a chest just placed in the slot. Its model starts hidden, the spawn clip
	/// plays, and the tap-to-unlock prompt waits until that clip's delay has passed.
	/// </summary>
	public void populate(ChestRanked chest, bool was_pending = false)
	{
		this.m_chest = chest;
		this.refresh(was_pending);
		
		// Only an unlocking chest needs the running countdown; for a locked chest, refresh sets
		// the timer label once.
		if (this.m_chest != null && this.m_chest.IsUnlocking)
		{
			this.StartCoroutine(this.timer_coroutine());
		}
	}
	
	private void refresh(bool was_pending = false)
	{
		ResourceID newChestResourceId = (this.m_chest != null) ? MonoBehaviourSingleton<ChestManager>.Instance.get_chest_resource_id(this.m_chest.ChestType) : null;
		
		// The model is kept when its pool resource ID equals the new chest type's resource ID.
		// Otherwise it returns to the pool, which also happens when the slot becomes empty.
		if (this.m_widget_chest != null)
		{
			if (newChestResourceId == null || this.m_widget_chest.PoolResourceInt != newChestResourceId.ID)
			{
				this.m_widget_chest.return_to_pool();
				this.m_widget_chest = null;
			}
		}
		
		// The empty display shows with no chest, open when the chest is not locked, unlocking
		// while it unlocks, and locked only when it is locked and not unlocking.
		NGUITools.SetActive(this.m_display_empty, this.m_chest == null);
		NGUITools.SetActive(this.m_display_open, this.m_chest != null && !this.m_chest.IsLocked);
		NGUITools.SetActive(this.m_display_unlocking, this.m_chest != null && this.m_chest.IsUnlocking);
		NGUITools.SetActive(this.m_display_locked, this.m_chest != null && this.m_chest.IsLocked && !this.m_chest.IsUnlocking);
		// The tap prompt is held back for a pending chest, because play_spawn_animation turns it
		// on later, and it is never shown for a tutorial chest.
		NGUITools.SetActive(this.m_display_tap_to_unlock, this.m_chest != null && this.m_chest.IsLocked && !was_pending && !this.m_chest.IsTutorialChest);
		
		if (this.m_chest != null && this.m_chest.IsLocked)
		{
			UIHelper.set_text(this.m_label_unlock_cost, this.m_chest.UnlockCost.ToString());
			this.m_label_timer_locked.text = StringDefinitions.build_timer(this.m_chest.UnlockSecondsRemaining, 1);
		}
		
		// When the chest type has no resource ID, no model is placed and no clip plays.
		if (this.m_chest == null || newChestResourceId == null)
		{
			return;
		}

		Animation anim = null;
		// Unlocking is checked before locked, so a chest that is both uses the unlocking
		// animation.
		if (this.m_chest.IsUnlocking)
		{
			anim = this.m_animation_chest_unlocking;
		}
		else if (this.m_chest.IsLocked)
		{
			anim = this.m_animation_chest_locked;
		}
		else
		{
			anim = this.m_animation_chest_open;
		}
		
		if (this.m_widget_chest == null)
		{
			this.m_widget_chest = WidgetChest.create(this.m_chest.ChestType, anim.transform);
		}
		else
		{
			// A kept model is moved under the transform of the animation for the current state
			// instead of being created again.
			UIHelper.reparent(this.m_widget_chest, anim.transform, true);
		}
		
		if (was_pending)
		{
			// The model stays hidden until the deferred call plays the spawn clip.
			this.m_widget_chest.gameObject.SetActive(false);
			GameHelper.wait_to_call(this, delegate
			{
				this.play_spawn_animation(anim);
			}, 0f);
		}
		else if (!this.m_chest.IsLocked)
		{
			GameHelper.wait_to_call(this, delegate
			{
				anim.Play(this.m_animation_clip_chest_ready.name);
			}, 0f);
		}
		else
		{
			GameHelper.wait_to_call(this, delegate
			{
				anim.Play(this.m_animation_clip_chest_idle.name);
			}, 0f);
		}
	}
	
	private void play_spawn_animation(Animation anim)
	{
		// The delay returned for the spawn clip decides when the tap prompt turns on.
		float delay = UIHelper.play_animation(anim, this.AnimationClipChestSpawn);
		
		if (!this.m_chest.IsTutorialChest)
		{
			GameHelper.wait_to_call(this, delegate
			{
				NGUITools.SetActive(this.m_display_tap_to_unlock, true);
			}, delay);
		}
	}
	
	private IEnumerator timer_coroutine()
	{
		// Both the timer and the cost labels are set again from the chest on each pass.
		while (this.m_chest.UnlockSecondsRemaining > 0.0)
		{
			this.m_label_timer_unlocking.text = StringDefinitions.build_timer(this.m_chest.UnlockSecondsRemaining, 2);
			UIHelper.set_text(this.m_label_unlock_cost, this.m_chest.UnlockCost.ToString());
			
			yield return UIManager.WAIT_FOR_TIMER;
		}
		
		this.refresh(false);
		yield break;
	}
	
	private void on_chest_ranked_status_change_listener(ChestRanked chest)
	{
		// Events about other chests are ignored, and so are events while the slot is inactive in
		// the hierarchy.
		if (chest != this.m_chest || base.gameObject.activeInHierarchy == false)
		{
			return;
		}
		
		this.refresh(false);
		
		if (chest.IsUnlocking)
		{
			this.StartCoroutine(this.timer_coroutine());
		}
	}
	
	private void OnEnable()
	{
		ChestRanked.on_chest_ranked_status_change_event += on_chest_ranked_status_change_listener;
	}
	
	private void OnDisable()
	{
		ChestRanked.on_chest_ranked_status_change_event -= on_chest_ranked_status_change_listener;
		// After this the slot holds no chest until populate is called again, and the model has
		// gone back to the pool.
		this.m_chest = null;
		
		if (this.m_widget_chest != null)
		{
			this.m_widget_chest.return_to_pool();
			this.m_widget_chest = null;
		}
	}
}
