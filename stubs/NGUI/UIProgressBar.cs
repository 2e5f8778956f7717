// Stands in for NGUI (the interface kit): UIProgressBar, a bar filled from 0 to 1. Written from the callers.
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	[SerializeField] float m_value = 1f;

	public float value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp01(value); }
	}
}
