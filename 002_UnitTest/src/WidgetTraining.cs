/*
 * An inspector-serialized group that drives a button which tweens a sub screen in and out.
 * show_sub_screen blocks the button and plays the tween forward, and only when it finishes are the
 * activate-on-tween objects shown and the others hidden. dismiss_sub_screen swaps those objects
 * back at once, plays the tween in reverse, and makes the button available again when it finishes.
 * reset and reset_to_end jump straight to the start and end states without playing.
 */
using UnityEngine;

[System.Serializable]
public class WidgetTraining
{
	#region Variables/Variables
	[SerializeField] private UIButton m_button;
	[SerializeField] private TweenPosition m_tween_position_on_click;
	[SerializeField] private GameObject[] m_objects_activate_on_tween;
	[SerializeField] private GameObject[] m_objects_deactivate_on_tween;
	#endregion

	#region Functions

	public bool IsVisible
	{
		get
		{
			// Visibility reflects only the button's active state, not the tweened objects.
			return NGUITools.GetActive(m_button);
		}
		set
		{
			NGUITools.SetActive(m_button, value);
		}
	}

	public void reset()
	{
		m_tween_position_on_click.ResetToBeginning();
		NGUITools.SetActive(m_objects_activate_on_tween, false);
		NGUITools.SetActive(m_objects_deactivate_on_tween, true);

		m_button.IsAvailable = true;
	}

	public void reset_to_end()
	{
		UIHelper.reset_tween(m_tween_position_on_click, true);
		NGUITools.SetActive(m_objects_activate_on_tween, true);
		NGUITools.SetActive(m_objects_deactivate_on_tween, false);

		m_button.IsAvailable = false;
	}

	public float dismiss_sub_screen()
	{
		NGUITools.SetActive(m_objects_activate_on_tween, false);
		NGUITools.SetActive(m_objects_deactivate_on_tween, true);

		EventDelegate tweened = new EventDelegate(on_tween_reverse_finished);
		// oneShot removes the delegate after it fires once, so repeated show and dismiss calls do
		// not stack handlers on onFinished.
		tweened.oneShot = true;
		EventDelegate.Add(m_tween_position_on_click.onFinished, tweened);
		m_tween_position_on_click.PlayReverse();

		// Returns the tween duration so the caller can wait for the reverse play to end.
		return m_tween_position_on_click.duration;
	}

	public void show_sub_screen()
	{
		// The button stays unavailable until a later dismiss finishes or a reset.
		m_button.IsAvailable = false;

		EventDelegate tweened = new EventDelegate(on_tween_forward_finished);
		tweened.oneShot = true;
		EventDelegate.Add(m_tween_position_on_click.onFinished, tweened);
		m_tween_position_on_click.PlayForward();
	}

	public void on_tween_forward_finished()
	{
		NGUITools.SetActive(m_objects_activate_on_tween, true);
		NGUITools.SetActive(m_objects_deactivate_on_tween, false);
	}

	public void on_tween_reverse_finished()
	{
		m_button.IsAvailable = true;
	}
	#endregion
}
