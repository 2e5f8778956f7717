using System.Collections;
using UnityEngine;

/// <summary>
/// Widget for displaying quest objectives
/// </summary>
public class WidgetQuestObjective : MonoBehaviour
{
	[SerializeField] private GameObject m_display_complete = null;
	[SerializeField] private GameObject m_display_incomplete = null;
	[SerializeField] private WidgetIcon2D m_icon = null;
	[SerializeField] private UILabel m_label_description = null;
	[SerializeField] private UILabel m_label_progress = null;
	[SerializeField] private UIProgressBar m_progress_bar = null;
	[SerializeField] private float m_progress_fill_speed = 0.1f;

	public bool IsFinished { get; private set; }
	public QuestObjective Objective { get; private set; }

	/// <summary>
	/// Fills the progress bar over time.
	/// </summary>
	public void fill_progress_bar()
	{
		if (IsFinished)
			return;

		StopAllCoroutines();
		StartCoroutine(fill_progress_bar_coroutine());
	}

	/// <summary>
	/// Populate a quest objective using the player's uber quest data
	/// </summary>
	/// <param name="objective">Objective.</param>
	public void populate(QuestObjective objective)
	{
		// If we're refreshing the exact same objective, call refresh
		if (objective != null && Objective == objective)
			refresh();
		
		// Save the objective being displayed
		Objective = objective;
		if (Objective == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}
	
		// Get the amount that was last seen
		int current_last_seen = Mathf.Max(Objective.ProgressLastSeen, 0);

		// Because the current is being filled in, we now set it to the current value so that when we open the window again, the changes won't be detected
		Objective.ProgressLastSeen = Objective.Current;
		IsFinished = Objective.IsFinished && current_last_seen >= Objective.Target;
	
		// Set the text and fill amount 
		m_icon.change_sprite(Objective.Sprite);
		m_label_description.text = Objective.DisplayName;
		m_progress_bar.value = get_fill_amount(current_last_seen);

		// Update the other UI elements based on the progress of the objective
		refresh();
	}

	/// <summary>
	/// Refresh the instance
	/// </summary>
	public void refresh()
	{
		if (Objective == null)
			return;

		NGUITools.SetActive(m_display_complete, IsFinished);
		NGUITools.SetActive(m_display_incomplete, !IsFinished);
		m_label_progress.text = StringDefinitions.build_progress(Objective.Current, Objective.Target);

		// Fill the progress bar slowly
		fill_progress_bar();
	}

	/// <summary>
	/// Get the fill amount based on the player's progress
	/// </summary>
	/// <returns>The fill amount.</returns>
	private float get_fill_amount(double progress)
	{
		// A Target of 0 gives an infinite or NaN fill.
		return (float)progress / Objective.Target;
	}

	/// <summary>
	/// Fills the progress bar coroutine.
	/// </summary>
	/// <returns>The progress bar coroutine.</returns>
	private IEnumerator fill_progress_bar_coroutine()
	{
		// Fill the bar until it reaches its target
		float target_fill = get_fill_amount(Objective.Current);
		// The bar only ever fills upward. If current progress is below the shown fill, the bar
		// stays where it is.
		while (m_progress_bar.value < target_fill)
		{
			yield return null;
			m_progress_bar.value += m_progress_fill_speed * Time.deltaTime;
		}

		// After the fill is complete, update the widget
		IsFinished = (Objective.Current >= Objective.Target);
		// refresh calls fill_progress_bar, which returns because IsFinished is true, so this
		// cannot loop.
		if (IsFinished)
			refresh();
	}
}
