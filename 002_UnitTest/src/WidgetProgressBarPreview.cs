using System;
using UnityEngine;

/// <summary>
/// Limits the value and buffered values of the progress bar, and provides an alternative representation based on a preview amount
/// </summary>
public class WidgetProgressBarPreview : WidgetProgressBar
{
	/// <summary>
	/// Drawn to the larger of the start and potential values.
	/// </summary>
	[SerializeField] private UISprite m_sprite_progress_delta = null;					// Used for showing the amount the fill progress sprite will be subtracted by
	/// <summary>
	/// Follows the animated value, while the main sprite stays at or below the start value.
	/// </summary>
	[SerializeField] private UISprite m_sprite_progress_increase = null;				// Used for showing the amount the fill progress sprite will be increased by

	private int m_value_potential;														// Represents the amount of the bar that should be filled when viewing a preview
	private int m_value_start;															// Represents the amount of the bar that should be filled normally

	/// <summary>
	/// Tells the progress bar to play itself out to the potential amount, not the current amount
	/// </summary>
	public void play(Action callback = null)
	{
		set_value(m_value_potential, null, callback);
	}

	/// <summary>
	/// Populate the widget with the starting value and its potential, and the maximum value
	/// </summary>
	/// <param name="value_start">Value start.</param>
	/// <param name="value_potential">Value potential.</param>
	/// <param name="value_max">Value max.</param>
	public void populate(int value_start, int value_potential, int value_max, string format = null)
	{
		// Both values are clamped to the range 0 to max. The increase sprite is active only when
		// the preview is a gain, and set_fill_amount checks that.
		m_value_potential = Mathf.Clamp(value_potential, 0, value_max);
		m_value_start = Mathf.Clamp(value_start, 0, value_max);

		NGUITools.SetActive(m_sprite_progress_increase, (m_value_start < m_value_potential));

		// Calls the base populate, which has three parameters, and not this overload.
		populate(m_value_start, value_max, format);
	}

	/// <summary>
	/// Tweaks the fill amount to accomodate for bounds.
	/// </summary>
	/// <param name="value">Value.</param>
	protected override void set_fill_amount(float value)
	{
		// Don't do anything if we do not have the necessary components
		if (m_value_max <= 0)
			return;

		// Use the biggest value for the delta
		if (m_sprite_progress_delta != null)
		{
			float value_max = Mathf.Max(m_value_potential, m_value_start);
			set_fill_amount(m_sprite_progress_delta, value_max);
		}

		// Use the smallest value for the increase and progress
		if (m_sprite_progress_increase != null && m_sprite_progress_increase.gameObject.activeSelf)
		{
			set_fill_amount(m_sprite_progress_increase, value);
			set_fill_amount(m_sprite_progress, Mathf.Min(m_value_start, value));
		}

		else
			base.set_fill_amount(value);
	}
}
