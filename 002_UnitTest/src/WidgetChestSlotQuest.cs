/*
 * Shows the quest chest slot as locked with a countdown, in progress with its objectives, or open
 * and ready. OnEnable subscribes to the manager's quest-chest change event and passes the current
 * chest to populate. With no chest, populate shows the locked display and counts down to midnight;
 * otherwise it calls refresh. refresh returns any pooled chest model, toggles the displays, fills
 * the objective widgets and places a new model under the animation for that state. The timer
 * coroutine calls refresh when time runs out, and OnDisable clears the chest and returns the model
 * to the pool.
 */
using System.Collections;
using UnityEngine;

public class WidgetChestSlotQuest : MonoBehaviour
{
	[SerializeField]
	private Animation m_animation_chest_open;
	[SerializeField]
	private Animation m_animation_chest_in_progress;
	[SerializeField]
	private GameObject m_display_locked;
	[SerializeField]
	private GameObject m_display_open;
	[SerializeField]
	private GameObject m_display_progress;
	[SerializeField]
	private Transform m_flyoff_origin;
	[SerializeField]
	private UILabel m_label_timer;
	[SerializeField]
	private WidgetQuestObjective[] m_widgets_quest_objective;
	
	private ChestQuest m_chest;
	private WidgetChest m_widget_chest;
	
	/// <summary>
	/// When there is no chest, the countdown targets midnight, so the locked view still has a time
	/// to show.
	/// </summary>
	private double UnlockSecondsRemaining
	{
		get
		{
			if (this.m_chest == null)
			{
				return Main.SecondsUntilMidnight;
			}
			return this.m_chest.UnlockSecondsRemaining;
		}
	}
	
	public void on_click()
	{
		if (this.m_chest != null && this.m_chest.IsReadyToOpen)
		{
			// Top-screen input is turned off while the chest opens and turned back on five seconds
			// later by a delayed call.
			MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, false);
			GameHelper.wait_to_call(this, delegate
			{
				MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, true);
			}, 5f);
			this.m_chest.open(false);
			return;
		}
		// text stays null when an unlocked chest has every objective finished, and then no flyoff
		// is shown.
		string text = null;
		if (this.m_chest == null || this.m_chest.IsLocked)
		{
			text = Localization.Format("DESCRIPTION_CHEST_QUEST_UNAVAILABLE", new object[0]);
		}
		else
		{
			// Only the first unfinished objective, in list order, is named in the flyoff.
			QuestObjective questObjective = this.m_chest.Objectives.Find((QuestObjective x) => !x.IsFinished);
			if (questObjective != null)
			{
				text = Localization.Format("PHRASE_CHEST_UNLOCK_REQUIREMENT", new object[]
				{
					questObjective.DisplayName
				});
			}
		}
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(text, this.m_flyoff_origin);
	}
	
	private void populate(ChestQuest chest)
	{
		this.m_chest = chest;
		if (this.m_chest == null)
		{
			NGUITools.SetActive(this.m_display_locked, true);
			NGUITools.SetActive(this.m_display_open, false);
			NGUITools.SetActive(this.m_display_progress, false);
			this.StopAllCoroutines();
			this.StartCoroutine(this.timer_coroutine());
		}
		else
		{
			this.refresh();
		}
	}
	
	private void refresh()
	{
		// The previous model goes back to the pool first, so each refresh leaves at most one model
		// under the animations.
		if (this.m_widget_chest != null)
		{
			this.m_widget_chest.return_to_pool();
			this.m_widget_chest = null;
		}
		bool isInProgress = this.m_chest.IsInProgress;
		
		NGUITools.SetActive(this.m_display_locked, this.m_chest.IsLocked);
		NGUITools.SetActive(this.m_display_progress, isInProgress);
		// This reads the two displays just set, so these lines must stay in this order; the open
		// display shows only when the chest is neither locked nor in progress.
		NGUITools.SetActive(this.m_display_open, !this.m_display_locked.activeSelf && !this.m_display_progress.activeSelf);
		
		if (isInProgress)
		{
			for (int i = 0; i < this.m_widgets_quest_objective.Length; i++)
			{
				// Widgets past the end of the objective list get null; with three widgets and two
				// objectives, the third is populated with null.
				QuestObjective objective = this.m_chest.Objectives.is_index_valid(i) ? this.m_chest.Objectives[i] : null;
				this.m_widgets_quest_objective[i].populate(objective);
			}
		}
		else if (this.m_chest.IsLocked)
		{
			// A locked chest gets no model. Instead the countdown restarts and calls refresh again
			// when it reaches zero.
			this.StopAllCoroutines();
			this.StartCoroutine(this.timer_coroutine());
			return;
		}
		
		ResourceID chestResourceId = MonoBehaviourSingleton<ChestManager>.Instance.get_chest_resource_id(this.m_chest.ChestType);
		
		if (chestResourceId == null)
		{
			return;
		}
		
		Animation anim = null;
		if (isInProgress)
		{
			anim = this.m_animation_chest_in_progress;
		}
		else
		{
			anim = this.m_animation_chest_open;
		}
		
		if (anim == null)
		{
			return;
		}
		
		this.m_widget_chest = WidgetChest.create(this.m_chest.ChestType, anim.transform);
		// Play runs through a zero-delay call instead of in the same step that creates the model.
		GameHelper.wait_to_call(this, delegate
		{
			anim.Play();
		}, 0f);
	}
	
	private IEnumerator timer_coroutine()
	{
		// Remaining time is read fresh on each pass, so the label follows either the chest or
		// midnight.
		while (this.UnlockSecondsRemaining > 0.0)
		{
			this.m_label_timer.text = StringDefinitions.build_timer(this.UnlockSecondsRemaining, 2);
			
			yield return UIManager.WAIT_FOR_TIMER;
		}
		
		this.refresh();
		yield break;
	}
	
	private void on_quest_chest_change_listener()
	{
		// A different chest object, or no chest at all, needs a full populate; the same one just refreshes.
		if (this.m_chest == null || this.m_chest != MonoBehaviourSingleton<ChestManager>.Instance.QuestChest)
		{
			this.populate(MonoBehaviourSingleton<ChestManager>.Instance.QuestChest);
			return;
		}
		
		this.refresh();
	}
	
	private void OnEnable()
	{
		ChestManager.on_quest_chest_change_event += on_quest_chest_change_listener;
		this.populate(MonoBehaviourSingleton<ChestManager>.Instance.QuestChest);
	}
	
	private void OnDisable()
	{
		ChestManager.on_quest_chest_change_event -= on_quest_chest_change_listener;
		// Clearing the chest makes the next OnEnable build the slot again from the manager's
		// current quest chest.
		this.m_chest = null;
		
		if (this.m_widget_chest != null)
		{
			this.m_widget_chest.return_to_pool();
			this.m_widget_chest = null;
		}
	}
}
