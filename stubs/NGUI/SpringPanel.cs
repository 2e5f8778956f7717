// Stands in for NGUI (the interface kit): SpringPanel, which springs a panel to a position, scrolling its clip region. Written from the callers.
using System;
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class SpringPanel : MonoBehaviour
{
	public Action onFinished;

	Vector3 m_target;
	float m_strength;

	/// <summary>Starts (or retargets) the spring on the panel's object.</summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel spring = go.GetComponent<SpringPanel>();
		if (spring == null)
		{
			spring = go.AddComponent<SpringPanel>();
		}
		spring.m_target = pos;
		spring.m_strength = strength;
		spring.onFinished = null;
		spring.enabled = true;
		return spring;
	}

	void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = Vector3.Lerp(before, m_target, 1f - System.MathF.Exp(-m_strength * Time.deltaTime));
		bool is_done = (after - m_target).sqrMagnitude < 0.01f;
		if (is_done)
		{
			after = m_target;
		}
		t.localPosition = after;

		// The clip region moves against the panel, so the contents appear to scroll.
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			Vector3 moved = after - before;
			panel.clipOffset = new Vector2(panel.clipOffset.x - moved.x, panel.clipOffset.y - moved.y);
		}

		if (is_done)
		{
			enabled = false;
			if (onFinished != null)
			{
				onFinished();
			}
		}
	}
}
