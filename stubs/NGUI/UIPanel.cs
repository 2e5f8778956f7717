// Stands in for NGUI (the interface kit): UIPanel, a group of widgets with a depth and an optional clip region. Written from the callers.
using System;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public Action<UIPanel> onClipMove;
	public int depth;
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
	public Vector2 clipSoftness;

	[SerializeField] Vector4 m_clip_range;
	[SerializeField] Vector2 m_clip_offset;

	public Transform cachedTransform { get { return transform; } }
	public GameObject cachedGameObject { get { return gameObject; } }
	public bool hasClipping { get { return clipping == UIDrawCall.Clipping.SoftClip; } }

	/// <summary>Clip region before the offset: centre x, centre y, width, height.</summary>
	public Vector4 baseClipRegion
	{
		get { return m_clip_range; }
		set { m_clip_range = value; }
	}

	/// <summary>Moving the offset scrolls the clip region and tells onClipMove.</summary>
	public Vector2 clipOffset
	{
		get { return m_clip_offset; }
		set
		{
			if (m_clip_offset != value)
			{
				m_clip_offset = value;
				if (onClipMove != null)
				{
					onClipMove(this);
				}
			}
		}
	}

	/// <summary>Clip centre with the offset, and half width and half height.</summary>
	public Vector4 drawCallClipRange
	{
		get { return new Vector4(m_clip_range.x + m_clip_offset.x, m_clip_range.y + m_clip_offset.y, m_clip_range.z * 0.5f, m_clip_range.w * 0.5f); }
	}

	/// <summary>Height of the visible area: the clip region's, or the screen's without clipping.</summary>
	public float height
	{
		get { return clipping != UIDrawCall.Clipping.None ? m_clip_range.w : Screen.height; }
	}

	/// <summary>Corners of the visible area in world space: bottom left, top left, top right, bottom right.</summary>
	public Vector3[] worldCorners
	{
		get
		{
			Vector4 region = clipping != UIDrawCall.Clipping.None ? m_clip_range : new Vector4(0f, 0f, Screen.width, Screen.height);
			float x0 = m_clip_offset.x + region.x - 0.5f * region.z;
			float y0 = m_clip_offset.y + region.y - 0.5f * region.w;
			float x1 = x0 + region.z;
			float y1 = y0 + region.w;
			Transform t = transform;
			return new Vector3[]
			{
				t.TransformPoint(new Vector3(x0, y0, 0f)),
				t.TransformPoint(new Vector3(x0, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y0, 0f)),
			};
		}
	}

	/// <summary>The panel that the transform belongs to: its own or its nearest parent's.</summary>
	public static UIPanel Find(Transform trans)
	{
		return NGUITools.FindInParents<UIPanel>(trans);
	}
}
