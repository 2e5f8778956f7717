// Stands in for NGUI (the interface kit): UIScrollView, a clipped panel whose contents scroll. Written from the callers.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	/// <summary>The enabled scroll views.</summary>
	public static BetterList<UIScrollView> list = new BetterList<UIScrollView>();

	[SerializeField] Movement m_movement = Movement.Horizontal;

	/// <summary>Vertical limits of the panel position.</summary>
	public float YMin { get; set; }
	public float YMax { get; set; }

	public void set_y_clamp(float min, float max)
	{
		YMin = min;
		YMax = max;
	}

	bool m_pressed;

	public bool canMoveHorizontally { get { return m_movement == Movement.Horizontal || m_movement == Movement.Unrestricted; } }
	public bool canMoveVertically { get { return m_movement == Movement.Vertical || m_movement == Movement.Unrestricted; } }
	public bool isDragging { get { return m_pressed; } }

	/// <summary>Box around the contents' widgets, in the scroll view's space.</summary>
	public Bounds bounds
	{
		get
		{
			UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
			Bounds result = new Bounds();
			bool is_first = true;
			for (int i = 0; i < widgets.Length; i++)
			{
				UIWidget widget = widgets[i];
				Vector2 offset = widget.pivot_offset;
				float x0 = -offset.x * widget.width;
				float y0 = -offset.y * widget.height;
				Vector3[] corners =
				{
					new Vector3(x0, y0, 0f),
					new Vector3(x0 + widget.width, y0 + widget.height, 0f),
				};
				for (int j = 0; j < corners.Length; j++)
				{
					Vector3 point = transform.InverseTransformPoint(widget.transform.TransformPoint(corners[j]));
					if (is_first)
					{
						result = new Bounds(point, Vector3.zero);
						is_first = false;
					}
					else
					{
						result.Encapsulate(point);
					}
				}
			}
			return result;
		}
	}

	/// <summary>A press starts a drag; a release ends it.</summary>
	public void Press(bool pressed)
	{
		m_pressed = pressed;
	}

	/// <summary>Brings scroll bars in line with the position; no scroll bars are kept.</summary>
	public void UpdatePosition()
	{
	}

	void OnEnable()
	{
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
		m_pressed = false;
	}
}
