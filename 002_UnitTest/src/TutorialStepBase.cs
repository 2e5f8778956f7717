using System;
using UnityEngine;

/// <summary>
/// One step of a tutorial: shown by its tutorial, optionally with the tutorial character speaking,
/// and dismissed by a tap or by the tutorial. Its dismissal tells the tutorial the step is complete.
/// </summary>
public class TutorialStepBase : MonoBehaviour
{
	[SerializeField]
	protected bool m_disable_ui;

	[SerializeField]
	protected bool m_dismisses_on_hardware;

	[SerializeField]
	protected TutorialCharacterVariant m_character_variant = TutorialCharacterVariant.None;

	[SerializeField]
	protected TutorialCharacterPosition m_character_position;

	[SerializeField]
	protected TutorialCharacterTextPosition m_character_text_position;

	/// <summary>
	/// Localization key of what the character says.
	/// </summary>
	[SerializeField]
	protected string m_character_text_key;

	protected TutorialBase m_tutorial;

	public static event Action<TutorialStepBase> on_tutorial_step_dismiss_event;

	public bool DisableUI { get { return m_disable_ui; } }

	public bool DismissesOnHardware { get { return m_dismisses_on_hardware; } }

	public bool IsShowing { get; private set; }

	public virtual void show(TutorialBase tutorial)
	{
		m_tutorial = tutorial;
		IsShowing = true;
		NGUITools.SetActive(gameObject, true);
		if (m_character_variant != TutorialCharacterVariant.None)
		{
			tutorial.show_character(m_character_variant, m_character_position, m_character_text_position, Localization.Get(m_character_text_key));
		}
	}

	/// <summary>
	/// Hides the step and reports it once; a step that is not showing is left alone.
	/// </summary>
	public virtual void dismiss()
	{
		if (!IsShowing)
		{
			return;
		}
		IsShowing = false;
		NGUITools.SetActive(gameObject, false);
		if (on_tutorial_step_dismiss_event != null)
		{
			on_tutorial_step_dismiss_event(this);
		}
	}

	// Button: the tap that moves the tutorial on.
	public void on_click()
	{
		dismiss();
	}
}
