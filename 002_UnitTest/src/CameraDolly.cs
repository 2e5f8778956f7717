/*
 * Places this transform according to the camera's aspect ratio, interpolating linearly between
 * dolly positions keyed by aspect ratio. Start sorts the keys in ascending order, so set_position
 * can scan adjacent pairs for the first one whose upper key is at or above the current aspect. If
 * enabled, the position is recalculated every frame.
 */
using System;
using UnityEngine;

public class CameraDolly : MonoBehaviour
{
	[SerializeField] Transform m_transform_offset = null;

	[SerializeField] AspectRatioTweenData[] m_aspect_ratio_tween_data = null;
	[SerializeField] bool m_set_position_in_update = false;

	Transform m_transform = null;
	
	[Serializable]
	class AspectRatioTweenData
	{	
		public float m_aspect_ratio = 0.0f;
		public Vector3 m_dolly_position = MathHelper.VECTOR3_ZERO;
	}
	
	public void set_offset(Vector3 offset)
	{
		m_transform_offset.localPosition = offset;
	}

	void Start()
	{
		m_transform = transform;
		Array.Sort(m_aspect_ratio_tween_data, (AspectRatioTweenData x, AspectRatioTweenData y) =>
		{
			return x.m_aspect_ratio.CompareTo(y.m_aspect_ratio);
		});
		set_position();
	}

	public void Update()
	{
		if (m_set_position_in_update)
		{
			set_position();
		}
	}

	public void set_position()
	{
		Camera camera_ = Bootstrapper.IsSandbox ? Camera.main : Main.Camera;
		float aspect = camera_.aspect;
		for (int i = 0 ; i < m_aspect_ratio_tween_data.Length; ++i)
		{
			// Stops without moving when no further pair exists, so an aspect above the largest
			// key, or fewer than two keys, leaves the position unchanged.
			if (!m_aspect_ratio_tween_data.is_index_valid(i + 1))
			{
				return;
			}

			if (m_aspect_ratio_tween_data[i + 1].m_aspect_ratio < aspect)
			{
				// did not hit aspect ratio range yet
				continue;
			}

			Vector3 begin_position = m_aspect_ratio_tween_data[i].m_dolly_position;
			Vector3 end_position = m_aspect_ratio_tween_data[i + 1].m_dolly_position;
			
			float aspect_ratio_difference = (m_aspect_ratio_tween_data[i + 1].m_aspect_ratio - m_aspect_ratio_tween_data[i].m_aspect_ratio);
			// Example: keys 1.5 and 2.0 with aspect 1.75 give (1.75 - 1.5) / 0.5 = 0.5, the
			// midpoint; equal keys use the upper position, and an aspect below the first key
			// clamps to its position in Lerp.
			float aspect_ratio_interpolate = aspect_ratio_difference == 0.0f ? 1.0f : (aspect - m_aspect_ratio_tween_data[i].m_aspect_ratio) / aspect_ratio_difference;
			
			m_transform.localPosition = Vector3.Lerp(begin_position, end_position, aspect_ratio_interpolate);
			return;
		}
	}
}
