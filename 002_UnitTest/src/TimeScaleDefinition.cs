using System;
using UnityEngine;

/// <summary>
/// A slow-down of the board: damage above the threshold runs the world at TimeScale for Duration
/// seconds.
/// </summary>
[Serializable]
public class TimeScaleDefinition {
	[SerializeField]
	private float m_damage_intensity_threshold;

	[SerializeField]
	private float m_duration;

	[SerializeField, Range(0.0f, 1.0f)]
	private float m_time_scale = 1.0f;

	public float DamageIntensityThreshold {
		get {
			return m_damage_intensity_threshold;
		}
	}

	public float Duration {
		get {
			return m_duration;
		}
	}

	public float TimeScale {
		get {
			return m_time_scale;
		}
	}
}
