using System;
using UnityEngine;

/// <summary>
/// An info panel that an info button opens and closes; closing it reports how long it was read.
/// </summary>
public class WidgetFeatureInfo : MonoBehaviour
{
	public static event Action<WidgetFeatureInfo> on_feature_info_dismiss_event;

	[SerializeField] private FeatureInfoType m_feature_info_type = FeatureInfoType.Invalid;
	[SerializeField] private GameObject m_display_info = null;

	private float m_time_shown = 0f;

	public FeatureInfoType FeatureInfoType { get { return m_feature_info_type; } }

	public float SecondsShown { get { return Time.time - m_time_shown; } }

	public void on_click()
	{
		if (m_display_info.activeSelf)
		{
			dismiss();
		}
		else
		{
			m_time_shown = Time.time;
			NGUITools.SetActive(m_display_info, true);
		}
	}

	/// <summary>
	/// Does nothing while the panel is closed.
	/// </summary>
	public void dismiss()
	{
		if (!m_display_info.activeSelf)
		{
			return;
		}

		NGUITools.SetActive(m_display_info, false);
		if (on_feature_info_dismiss_event != null)
		{
			on_feature_info_dismiss_event(this);
		}
	}
}
