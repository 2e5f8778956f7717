/*
 * Base for tutorials built from step components shown one at a time. Showing hides all steps and
 * optionally blocks HUD, popup and screen input, hides the bottom HUD and ducks music. It also
 * turns on the faded background and, by default, starts step 0. Dismissal undoes each of these in
 * the same order. advance moves to the next or a chosen step and completes once the index leaves
 * the list. Static events report show, dismiss and complete.
 */
using Velrerio.ChoreographyTools;
using System;
using System.Diagnostics;
using UnityEngine;

public abstract class TutorialBase : UIBase
{
	[SerializeField]
	protected bool m_disable_ui;

	[SerializeField]
	protected bool m_dismisses_on_hardware;

	[SerializeField]
	protected bool m_duck_music;

	[SerializeField]
	protected bool m_hide_hud_bottom;

	[SerializeField]
	protected GameObject m_interaction;

	[SerializeField]
	protected float m_interaction_delay;

	[SerializeField]
	protected TutorialStepBase[] m_steps;

	protected UIPanel m_panel;

	protected Transform m_transform_panel;

	[SerializeField]
	protected FadedBackgroundType m_faded_background_type = FadedBackgroundType._2D;

	/// <summary>
	/// -1 means no step is active; CurrentStep gives null for any index outside m_steps.
	/// </summary>
	protected int m_current_step = -1;

	public TutorialStepBase CurrentStep
	{
		get
		{
			return (!m_steps.is_index_valid(m_current_step)) ? null : m_steps[m_current_step];
		}
	}

	public FadedBackgroundType FadedBackgroundType => m_faded_background_type;

	/// <summary>
	/// A subclass returns false to start its steps itself through advance.
	/// </summary>
	protected virtual bool AutoShowFirstStep => true;

	public static event Action<TutorialBase> on_tutorial_show_event;

	public static event Action<TutorialBase> on_tutorial_dismiss_event;

	public static event Action<TutorialBase> on_tutorial_complete_event;

	public virtual void cache()
	{
		// Replaces the serialized array with the step components the helper finds and orders under
		// this tutorial.
		m_steps = GameHelper.get_sorted_component_list<TutorialStepBase>(this);
	}

	public override bool navigate_backwards()
	{
		// Both the current step and the tutorial must allow hardware back; either one can block
		// it.
		if (CurrentStep != null && !CurrentStep.DismissesOnHardware)
		{
			return false;
		}
		if (!m_dismisses_on_hardware)
		{
			return false;
		}
		return base.navigate_backwards();
	}

	[Conditional("UNITY_EDITOR")]
	public void editor_advance()
	{
		if (!IsShowing)
		{
			show();
		}
		else
		{
			// Going past the end resets to -1, so the following advance starts again at step 0.
			if (m_current_step >= m_steps.Length)
			{
				m_current_step = -1;
			}
			advance();
		}
	}

	public void complete()
	{
		// Listeners hear about completion before dismissal begins.
		if (TutorialBase.on_tutorial_complete_event != null)
		{
			TutorialBase.on_tutorial_complete_event(this);
		}
		dismiss();
	}

	public void show_character(TutorialCharacterVariant character_variant, TutorialCharacterPosition position, TutorialCharacterTextPosition text_position, string text, bool slide_in = true)
	{
		// The previous character is always cleared, so passing None just removes it.
		MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_character();
		if (character_variant == TutorialCharacterVariant.None)
		{
			return;
		}
		MonoBehaviourSingleton<TutorialManager>.Instance.show_character(character_variant, position, text_position, text, m_transform_panel, slide_in);
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		BattleManager.on_match_making_begin_event += on_match_making_begin_listener;
		TutorialStepBase.on_tutorial_step_dismiss_event += on_tutorial_step_dismiss_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		BattleManager.on_match_making_begin_event -= on_match_making_begin_listener;
		TutorialStepBase.on_tutorial_step_dismiss_event -= on_tutorial_step_dismiss_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		// A positive m_interaction_delay hides the interaction and shows it after the delay, zero
		// shows it now, and a negative value leaves it as it is.
		set_interaction_active(m_interaction_delay);
		if (m_steps.Length > 0)
		{
			NGUITools.SetActive(m_steps, false);
		}
		if (m_disable_ui)
		{
			disable_ui();
		}
		if (m_hide_hud_bottom)
		{
			UIManager.HUDBottom.dismiss();
		}
		if (m_duck_music)
		{
			MonoBehaviourSingleton<SoundManager>.Instance.duck_music();
		}
		MonoBehaviourSingleton<UIManager>.Instance.enable_faded_background(this, FadedBackgroundType);
		// All steps were hidden above, so only the current one becomes visible.
		if (AutoShowFirstStep && m_steps.Length > 0)
		{
			m_current_step = 0;
			show_current_step();
		}
	}

	protected sealed override void on_show_complete()
	{
		if (TutorialBase.on_tutorial_show_event != null)
		{
			TutorialBase.on_tutorial_show_event(this);
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_character();
		if (CurrentStep != null)
		{
			CurrentStep.dismiss();
		}
		if (m_disable_ui)
		{
			enable_ui();
		}
		if (m_hide_hud_bottom)
		{
			UIManager.HUDBottom.show();
		}
		if (m_duck_music)
		{
			MonoBehaviourSingleton<SoundManager>.Instance.lift_music();
		}
		MonoBehaviourSingleton<UIManager>.Instance.disable_faded_background(this, FadedBackgroundType);
	}

	protected sealed override void on_dismiss_complete()
	{
		base.on_dismiss_complete();
		if (TutorialBase.on_tutorial_dismiss_event != null)
		{
			TutorialBase.on_tutorial_dismiss_event(this);
		}
		// In sandbox mode the object is only deactivated; otherwise it is destroyed, so references
		// to it are invalid after dismissal.
		if (Bootstrapper.IsSandbox)
		{
			NGUITools.SetActive(this, false);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	protected sealed override bool verify_tombstone_request(MonoBehaviour requester)
	{
		return requester is TutorialManager;
	}

	protected override void on_load_game_state_finished_listener(bool success)
	{
		base.on_load_game_state_finished_listener(success);
		// A tutorial that the loaded game state records as complete dismisses itself.
		if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial(this))
		{
			dismiss();
		}
	}

	protected virtual void position_interaction()
	{
	}

	protected virtual void set_interaction_active()
	{
		NGUITools.SetActive(m_interaction, true);
		position_interaction();
	}

	protected virtual void on_step_complete(TutorialStepBase tutorial_step)
	{
		// Unlocks the input this step locked in show_current_step, unless the tutorial locks UI
		// for its whole run. CurrentStep is non-null here because the listener checks that the
		// step matches it.
		if (CurrentStep.DisableUI && !m_disable_ui)
		{
			enable_ui();
		}
	}

	/// <summary>
	/// Does nothing unless showing. Example: with 3 steps at index 2, advance() sets the index to
	/// 3, dismisses step 2, finds CurrentStep null and completes. advance(0) jumps back to the
	/// first step.
	/// </summary>
	protected void advance(int next_step = -1)
	{
		if (!IsShowing)
		{
			return;
		}
		int current_step = m_current_step;
		if (next_step < 0)
		{
			m_current_step++;
		}
		else
		{
			m_current_step = next_step;
		}
		if (m_steps.is_index_valid(current_step))
		{
			m_steps[current_step].dismiss();
		}
		if (CurrentStep != null)
		{
			show_current_step();
		}
		else
		{
			complete();
		}
	}

	protected void show_current_step()
	{
		if (!(CurrentStep == null))
		{
			CurrentStep.show(this);
			// A per-step lock applies only when the tutorial is not already locking UI, matching
			// the unlock in on_step_complete.
			if (CurrentStep.DisableUI && !m_disable_ui)
			{
				disable_ui();
			}
		}
	}

	/// <summary>
	/// Each HUD element is touched only while it is active, and this tutorial is passed as the
	/// requester, the same value enable_ui passes.
	/// </summary>
	private void disable_ui()
	{
		if (MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDBottom>())
		{
			UIManager.HUDBottom.disable_input(this);
		}
		if (MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDTop>())
		{
			UIManager.HUDTop.disable_input(this);
		}
		if (MonoBehaviourSingleton<UIManager>.Instance.is_active<Toaster>())
		{
			UIManager.Toaster.disable_input(this);
		}
		MonoBehaviourSingleton<PopupManager>.Instance.toggle_input_top_popup(this, false);
		MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, false);
	}

	private void enable_ui()
	{
		if (MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDBottom>())
		{
			UIManager.HUDBottom.enable_input(this);
		}
		if (MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDTop>())
		{
			UIManager.HUDTop.enable_input(this);
		}
		if (MonoBehaviourSingleton<UIManager>.Instance.is_active<Toaster>())
		{
			UIManager.Toaster.enable_input(this);
		}
		MonoBehaviourSingleton<PopupManager>.Instance.toggle_input_top_popup(this, true);
		MonoBehaviourSingleton<ScreenManager>.Instance.toggle_input_top_screen(this, true);
	}

	private void set_interaction_active(float delay)
	{
		if (!(m_interaction == null))
		{
			if (delay > 0f)
			{
				NGUITools.SetActive(m_interaction, false);
				// After the delay, the parameterless overload activates and positions the
				// interaction.
				GameHelper.wait_to_call(this, set_interaction_active, delay);
			}
			else if (delay == 0f)
			{
				set_interaction_active();
			}
		}
	}

	private void on_match_making_begin_listener()
	{
		dismiss();
	}

	private void on_tutorial_step_dismiss_listener(TutorialStepBase tutorial_step)
	{
		// Only the dismissal of the current step counts as completing it.
		if (!(tutorial_step != CurrentStep))
		{
			on_step_complete(tutorial_step);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// m_transform_panel stays null when no UIPanel child exists, and show_character then
		// passes null along.
		m_panel = GetComponentInChildren<UIPanel>();
		if (m_panel != null)
		{
			m_transform_panel = m_panel.transform;
		}
	}
}
