// Stands in for NGUI (the interface kit): UITweener, the base of tweens that run from `from` to `to` over `duration` on the engine's clock. Written from the callers.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	/// <summary>Seconds to wait after starting before the tween moves.</summary>
	public float delay;

	/// <summary>Seconds from start to end; 0 jumps to the end at once.</summary>
	public float duration = 1f;

	/// <summary>Called when the tween reaches its end in the direction it plays.</summary>
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float m_factor;
	int m_direction = 1;
	bool m_started;
	float m_start_time;
	float m_last_time;

	/// <summary>How far the tween has come: 0 at from, 1 at to.</summary>
	public float tweenFactor
	{
		get { return m_factor; }
		set { m_factor = Mathf.Clamp01(value); }
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	/// <summary>Plays toward to (forward) or from (reverse), starting where the tween stands.</summary>
	public void Play(bool forward)
	{
		m_direction = forward ? 1 : -1;
		if (!enabled)
		{
			m_started = false;
			enabled = true;
		}
		Update();
	}

	/// <summary>Puts the tween back at the start of its direction, to be delayed and played again.</summary>
	public void ResetToBeginning()
	{
		m_started = false;
		m_factor = m_direction < 0 ? 1f : 0f;
		Sample(m_factor, false);
	}

	/// <summary>Applies the value at the factor (0 from, 1 to).</summary>
	public void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>A re-enabled tween goes on from where it stood, counting time from now.</summary>
	protected void OnEnable()
	{
		m_last_time = Time.time;
	}

	protected void Update()
	{
		float time = Time.time;
		if (!m_started)
		{
			m_started = true;
			m_start_time = time + delay;
		}
		if (time < m_start_time)
		{
			return;
		}

		if (duration > 0f)
		{
			m_factor = Mathf.Clamp01(m_factor + m_direction * (time - Mathf.Max(m_last_time, m_start_time)) / duration);
		}
		else
		{
			m_factor = m_direction > 0 ? 1f : 0f;
		}
		m_last_time = time;

		bool is_finished = m_direction > 0 ? m_factor >= 1f : m_factor <= 0f;
		Sample(m_factor, is_finished);
		if (is_finished)
		{
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}
}
