using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Moves its target over Duration along the bezier curve of its points, bent so that it runs from
/// the options' Start to their End. Start and End may be a Transform, another Component, a
/// GameObject or a Vector3; without them the path starts at this object and keeps its own shape.
/// </summary>
public class BezierPath : MonoBehaviour
{
	public class Options
	{
		public object Start = null;
		public object End = null;
		/// <summary>
		/// Follows the end while flying instead of taking its position once at the start.
		/// </summary>
		public bool IsEndMoving = false;
		public Action OnFinishedEvent = null;

		public void copy(Options other)
		{
			if (other == this)
			{
				return;
			}

			Start = other.Start;
			End = other.End;
			IsEndMoving = other.IsEndMoving;
			OnFinishedEvent = other.OnFinishedEvent;
		}

		public void reset()
		{
			Start = null;
			End = null;
			IsEndMoving = false;
			OnFinishedEvent = null;
		}
	}

	[SerializeField]
	private Transform m_target = null;

	[SerializeField]
	private Vector3[] m_points = null;

	[SerializeField]
	private float m_duration = 1.0f;

	private Coroutine m_coroutine = null;
	private Options m_options = new Options();

	public float Duration { get { return m_duration; } }

	public Vector3[] Points
	{
		get { return m_points; }
		set { m_points = value; }
	}

	public Transform Target { get { return m_target; } }

	/// <summary>
	/// Stops any flight and puts the target at the start of the path.
	/// </summary>
	public void reset_to_beginning(Options options)
	{
		stop();
		m_options.copy(options);
		m_target.position = get_start();
	}

	/// <summary>
	/// Flies the target from the start to the end, then calls the options' OnFinishedEvent.
	/// </summary>
	public void play(Options options)
	{
		stop();
		m_options.copy(options);
		m_coroutine = StartCoroutine(play_coroutine());
	}

	private void stop()
	{
		if (m_coroutine != null)
		{
			StopCoroutine(m_coroutine);
			m_coroutine = null;
		}
	}

	private IEnumerator play_coroutine()
	{
		Vector3 start = get_start();
		Vector3 end = get_end(start);
		for (float time = 0.0f; time < m_duration; time += Time.deltaTime)
		{
			if (m_options.IsEndMoving)
			{
				end = get_end(start);
			}
			m_target.position = evaluate(start, end, time / m_duration);
			yield return null;
		}

		if (m_options.IsEndMoving)
		{
			end = get_end(start);
		}
		m_target.position = evaluate(start, end, 1.0f);
		m_coroutine = null;

		Action on_finished = m_options.OnFinishedEvent;
		if (on_finished != null)
		{
			on_finished();
		}
	}

	/// <summary>
	/// The curve's offset from its first point, plus a share of the difference between the
	/// wanted span and the curve's own span that grows from 0 at the start to 1 at the end.
	/// </summary>
	private Vector3 evaluate(Vector3 start, Vector3 end, float t)
	{
		if (m_points == null || m_points.Length < 2)
		{
			return Vector3.Lerp(start, end, t);
		}

		Vector3 span = m_points[m_points.Length - 1] - m_points[0];
		return start + (evaluate_curve(t) - m_points[0]) + (end - start - span) * t;
	}

	/// <summary>
	/// De Casteljau's algorithm over all points.
	/// </summary>
	private Vector3 evaluate_curve(float t)
	{
		Vector3[] points = (Vector3[])m_points.Clone();
		for (int count = points.Length - 1; count > 0; --count)
		{
			for (int i = 0; i < count; ++i)
			{
				points[i] = Vector3.Lerp(points[i], points[i + 1], t);
			}
		}
		return points[0];
	}

	private Vector3 get_start()
	{
		Vector3 position;
		return try_get_position(m_options.Start, out position) ? position : transform.position;
	}

	private Vector3 get_end(Vector3 start)
	{
		Vector3 position;
		if (try_get_position(m_options.End, out position))
		{
			return position;
		}
		return m_points != null && m_points.Length >= 2 ? start + m_points[m_points.Length - 1] - m_points[0] : start;
	}

	private static bool try_get_position(object location, out Vector3 position)
	{
		if (location is Vector3)
		{
			position = (Vector3)location;
			return true;
		}

		Component component = location as Component;
		if (component != null)
		{
			position = component.transform.position;
			return true;
		}

		GameObject game_object = location as GameObject;
		if (game_object != null)
		{
			position = game_object.transform.position;
			return true;
		}

		position = Vector3.zero;
		return false;
	}
}
