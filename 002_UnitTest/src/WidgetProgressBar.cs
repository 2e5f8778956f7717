using System;
using System.Collections;
using UnityEngine;

public class WidgetProgressBar : MonoBehaviour
{
	public const string DEFAULT_FORMAT = "{0}";

	/// <summary>
	/// FrameDelta animates at m_frame_delta units per second. FixedTime takes m_fixed_time seconds
	/// no matter the distance.
	/// </summary>
	protected enum UpdateType
	{
		FrameDelta,
		FixedTime
	}

	[SerializeField] protected float m_frame_delta = 0;					// For progress bars, the amount the bar should change by in this time increment
	[SerializeField] protected float m_fixed_time = 0;					// For progress bars, the amount of time it should take to animate from one point to another
	[SerializeField] protected UILabel m_label_progress = null;
	[SerializeField] protected UISprite m_sprite_progress = null;
	[SerializeField] protected UpdateType m_update_type = UpdateType.FrameDelta;
	[SerializeField] protected bool m_show_percent = false;				// Show the display text as a percent of the maximum value
	protected string m_format;

	/// <summary>
	/// Starts at 1, but populate can set zero or less. The fill methods then do nothing, and the
	/// percent text depends on build_percent_int.
	/// </summary>
	protected int m_value_max = 1;										// The maximum amount for this widget, guarded against zero for division
	/// <summary>
	/// Taken from the sprite's width in Awake. Non-filled sprites are sized as a fraction of it.
	/// </summary>
	private int m_max_width;											// The maximum width for sprites that do not use fill amount
	private int m_request_callback_value;								// When the bar reaches this amount, the delegate callback will be needed
	private Action m_request_callback;									// Callback whenever the bar reaches a specific amount
	private bool m_skip_progress;										// Skips the current progress bar it's working on

	public bool IsBusy { get; private set; }							// Determines if the progress bar is working on updating itself
	public int ValueCurrent { get; protected set; }

	/// <summary>
	/// Resets the progress bar to an initial value/max value.
	/// </summary>
	/// <param name="value">Value.</param>
	/// <param name="value_max">Value max.</param>
	public void populate(int value, int value_max, string format = null)
	{
		StopAllCoroutines();

		IsBusy = false;
		m_skip_progress = false;

		ValueCurrent = value;
		m_value_max = value_max;
		m_format = format;
		refresh();
	}

	/// <summary>
	/// Changes the sprite that is used as the fill for the progress bar.
	/// </summary>
	/// <param name="sprite_name">Sprite name.</param>
	public void set_sprite_fill(string sprite_name)
	{
		if (m_sprite_progress != null)
			m_sprite_progress.spriteName = sprite_name;
	}

	/// <summary>
	/// Request to be notified when the bar hits a specific amount.
	/// </summary>
	/// <param name="value">Value.</param>
	/// <param name="callback">Delegate.</param>
	public void request_callback(int value, Action callback)
	{
		m_request_callback_value = value;
		m_request_callback = callback;
	}

	/// <summary>
	/// Sets the progress bar's value, updating it whichever way necessary
	/// </summary>
	/// <param name="value">Value.</param>
	public void set_value(int value, string format = null, Action callback = null)
	{
		if(!string.IsNullOrEmpty(format))
			m_format = format;
			
		// Guard against negative numbers
		value = Mathf.Max(value, 0);

		// If there's no frame delta or zero fixed time or it's inactive, skip to the refresh function
		if(NGUITools.GetActive(gameObject) && ((m_update_type == UpdateType.FrameDelta && m_frame_delta > 0) ||
			(m_update_type == UpdateType.FixedTime && m_fixed_time > 0)))
		{
			StopAllCoroutines();
			StartCoroutine(update_progress_coroutine(value, callback));
		}
		else
		{
			ValueCurrent = value;
			refresh();
			if (callback != null) callback();
		}
	}

	/// <summary>
	/// Skips the progress.
	/// </summary>
	public void skip_progress()
	{
		// Only skip if we're busy
		if (IsBusy)
			m_skip_progress = true;
	}

	/// <summary>
	/// Refreshes this instance.
	/// </summary>
	protected virtual void refresh()
	{
		if (m_label_progress != null)
		{
			string value_string = m_show_percent ? StringDefinitions.build_percent_int(ValueCurrent, m_value_max) : ValueCurrent.ToString();
			m_label_progress.text = string.Format(m_format ?? DEFAULT_FORMAT, value_string);
		}

		set_fill_amount(ValueCurrent);
	}

	/// <summary>
	/// Updates the fill amount of the sprite.
	/// </summary>
	/// <param name="value">Value.</param>
	protected virtual void set_fill_amount(float value)
	{
		set_fill_amount(m_sprite_progress, value);
	}

	/// <summary>
	/// Updates the fill amount of the sprite.
	/// </summary>
	/// <param name="value">Value.</param>
	protected void set_fill_amount(UISprite sprite, float value)
	{
		// Don't do anything if we do not have the necessary components
		if (sprite == null || m_value_max <= 0)
			return;

		// The result is capped at a full bar. For example, 30 out of a maximum of 120 gives 0.25,
		// and a width of 200 becomes 50.
		value = Mathf.Min(value / m_value_max, 1.0f);

		// If we're using fill amount, update that, otherwise use the width property
		if (sprite.type == UIBasicSprite.Type.Filled)
			sprite.fillAmount = value;
		else
			sprite.width = (int)(value * m_max_width);
	}

	/// <summary>
	/// Fills the progress bar until it has reached the requested amount.
	/// </summary>
	/// <param name="value_target">Value target.</param>
	/// <param name="callback">Callback.</param>
	private IEnumerator update_progress_coroutine(int value_target, Action callback)
	{
		// Calculate the delta
		float value_start = ValueCurrent;
		float delta = value_target - value_start;
		float duration;
		// With FrameDelta and no change in value, the duration is 0 and inverse_duration becomes
		// infinity. The loop does not run in that case, because ValueCurrent already equals the
		// target.
		if(m_update_type == UpdateType.FrameDelta)
			duration = Mathf.Abs(delta)/m_frame_delta;
		else
			duration = m_fixed_time;
		float inverse_duration = 1/duration;

		// Set the coroutine to busy
		IsBusy = true;

		// Step the value towards the target until it is reached
		float t = 0;
		while (ValueCurrent != value_target)
		{
			yield return null;

			// Based on whether or not we should skip the bar's progress or play it through, the value current should change
			if (m_skip_progress)
			{
				ValueCurrent = value_target;
				set_fill_amount(value_target);
			}
			else
			{
				t = Mathf.Clamp01(t + inverse_duration * Time.deltaTime);
				float value_current = Mathf.Lerp(value_start, value_target, t);
				set_fill_amount(value_current);
				// Rounding toward the start means the integer only reaches the target on the last
				// step, which ends the loop on time.
				if (delta < 0)
					ValueCurrent = Mathf.CeilToInt(value_current);		// Ceiling to get the raw value (greater than value)
				else
					ValueCurrent = Mathf.FloorToInt(value_current);		// Floor to get the raw value (less than value)
			}

			// If the request amount has been hit, call the delegate
			if (m_request_callback != null)
			{
				// We have to check raw value, otherwise it'll call the delegate early
				if ((delta > 0 && ValueCurrent >= m_request_callback_value) || (delta < 0 && ValueCurrent <= m_request_callback_value))
				{
					m_request_callback();
					m_request_callback = null;		// Once it's been used once, it's no longer needed
				}
			}

			// The label is updated here, not through refresh, so the fill keeps the fractional
			// value drawn above.
			if (m_label_progress != null)
			{
				string value_string = m_show_percent ? StringDefinitions.build_percent_int(ValueCurrent, m_value_max) : ValueCurrent.ToString();
				m_label_progress.text = string.Format(m_format ?? DEFAULT_FORMAT, value_string);
			}
		}

		// We are no longer busy and cannot skip progress
		IsBusy = false;
		m_skip_progress = false;

		// For the sake of moving on with the game, always tick the progress bar
		refresh();

		if (callback != null)
			callback();
	}
			
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected virtual void Awake()
	{
		// Cache the component
		if (m_sprite_progress != null)
			m_max_width = m_sprite_progress.width;
	}
}
