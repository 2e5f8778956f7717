// Stands in for NGUI (the interface kit): UIWidget, a rectangle with a colour, a size and a pivot. Written from the callers.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		Center,
		TopLeft,
		TopRight,
	}

	[SerializeField] Color m_color = Color.white;
	[SerializeField] int m_width = 100;
	[SerializeField] int m_height = 100;
	[SerializeField] Pivot m_pivot = Pivot.Center;

	public Color color
	{
		get { return m_color; }
		set { m_color = value; }
	}

	public float alpha
	{
		get { return m_color.a; }
		set { m_color.a = value; }
	}

	public int width
	{
		get { return m_width; }
		set { m_width = value; }
	}

	public int height
	{
		get { return m_height; }
		set { m_height = value; }
	}

	public Pivot pivot
	{
		get { return m_pivot; }
		set { m_pivot = value; }
	}

	/// <summary>Drawn: enabled, active in the hierarchy and not fully transparent.</summary>
	public bool isVisible
	{
		get { return enabled && gameObject.activeInHierarchy && m_color.a > 0.001f; }
	}

	/// <summary>Where the pivot lies in the rectangle, from (0, 0) bottom left to (1, 1) top right.</summary>
	internal Vector2 pivot_offset
	{
		get
		{
			switch (m_pivot)
			{
				case Pivot.TopLeft: return new Vector2(0f, 1f);
				case Pivot.TopRight: return new Vector2(1f, 1f);
				default: return new Vector2(0.5f, 0.5f);
			}
		}
	}

	public void SetDimensions(int w, int h)
	{
		m_width = w;
		m_height = h;
	}

	/// <summary>Fits a box collider on the object to the widget's rectangle.</summary>
	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box != null)
		{
			Vector2 offset = pivot_offset;
			box.center = new Vector3((0.5f - offset.x) * m_width, (0.5f - offset.y) * m_height, box.center.z);
			box.size = new Vector3(m_width, m_height, box.size.z);
		}
	}

	/// <summary>Widgets keep no anchors: nothing to update.</summary>
	public void UpdateAnchors()
	{
	}

	/// <summary>Widgets cache nothing about their parents: nothing to refresh.</summary>
	public void ParentHasChanged()
	{
	}
}
