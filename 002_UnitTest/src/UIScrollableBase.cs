using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scrolling list of a screen or popup: one WidgetScrollable per data entry, in data order, laid
/// out by a grid inside a scroll view.
/// </summary>
public class UIScrollableBase : MonoBehaviour
{
	[SerializeField] private ResourceID m_widget_resource_id = null;
	[SerializeField] private UIGrid m_grid = null;
	[SerializeField] private UIScrollView m_scroll_view = null;

	private UIBase m_owner = null;
	private ISortable[] m_data = new ISortable[0];
	private List<WidgetScrollable> m_widgets = new List<WidgetScrollable>();

	public ISortable[] Data { get { return m_data; } }

	public WidgetScrollable[] Widgets { get { return m_widgets.ToArray(); } }

	/// <summary>
	/// Rebuilds whose grid layout has not been applied yet; the layout runs on the next frame in
	/// which this list is active.
	/// </summary>
	public int DirtyCounter { get; private set; }

	/// <summary>
	/// The entry whose widget is nearest the middle of the visible area, null for an empty list.
	/// </summary>
	public ISortable ClosestData
	{
		get
		{
			Vector3[] corners = m_scroll_view.GetComponent<UIPanel>().worldCorners;
			Vector3 center = (corners[0] + corners[2]) * 0.5f;
			ISortable closest = null;
			float closest_distance = float.MaxValue;
			for (int i = 0; i < m_widgets.Count; ++i)
			{
				float distance = (m_widgets[i].Center.position - center).sqrMagnitude;
				if (distance < closest_distance)
				{
					closest_distance = distance;
					closest = m_data[i];
				}
			}
			return closest;
		}
	}

	/// <summary>
	/// owner is the view showing this list; it runs the snapping while this object is inactive.
	/// </summary>
	public void setup(UIBase owner, ISortable[] data = null)
	{
		m_owner = owner;
		rebuild(data);
	}

	/// <summary>
	/// Fills the list with data, null clearing it. Existing widgets are reused, missing ones are
	/// created from the widget prefab and surplus ones destroyed.
	/// </summary>
	public void rebuild(ISortable[] data = null)
	{
		m_data = data ?? new ISortable[0];

		while (m_widgets.Count < m_data.Length)
		{
			GameObject widget_object = ResourceManager.create(m_widget_resource_id, m_grid.transform);
			if (widget_object == null)
			{
				break;
			}
			widget_object.SetActive(true);
			m_widgets.Add(widget_object.GetComponent<WidgetScrollable>());
		}
		while (m_widgets.Count > m_data.Length)
		{
			GameHelper.destroy(m_widgets.pop().gameObject);
		}

		for (int i = 0; i < m_widgets.Count; ++i)
		{
			m_widgets[i].populate(m_data[i]);
		}
		++DirtyCounter;
	}

	public void refresh()
	{
		for (int i = 0; i < m_widgets.Count; ++i)
		{
			m_widgets[i].refresh();
		}
	}

	/// <summary>
	/// The widget showing data, found by position in Data, so widgets whose own Data is null are
	/// found too.
	/// </summary>
	public WidgetScrollable get_widget(ISortable data)
	{
		int index = System.Array.IndexOf(m_data, data);
		return m_widgets.is_index_valid(index) ? m_widgets[index] : null;
	}

	/// <summary>
	/// Scrolls so that the widget of data is in the middle, once the grid has been laid out.
	/// </summary>
	public void snap_to_data(ISortable data)
	{
		WidgetScrollable widget = get_widget(data);
		if (widget == null)
		{
			return;
		}
		MonoBehaviour runner = gameObject.activeInHierarchy ? (MonoBehaviour)this : m_owner;
		if (runner != null)
		{
			runner.StartCoroutine(snap_coroutine(widget));
		}
	}

	public void toggle_additional_input(bool available)
	{
		m_scroll_view.enabled = available;
	}

	private IEnumerator snap_coroutine(WidgetScrollable widget)
	{
		// Waits a frame so the grid positions are in place.
		yield return null;
		reposition();

		UIPanel panel = m_scroll_view.GetComponent<UIPanel>();
		Vector3 offset = panel.transform.InverseTransformPoint(widget.Center.position);
		offset.Set(m_scroll_view.canMoveHorizontally ? offset.x : 0f, m_scroll_view.canMoveVertically ? offset.y : 0f, 0f);
		// Moving the panel one way and its clip region the other keeps the view on the widget.
		panel.transform.localPosition = -offset;
		panel.clipOffset = offset;
	}

	private void reposition()
	{
		if (DirtyCounter > 0)
		{
			m_grid.Reposition();
			DirtyCounter = 0;
		}
	}

	private void LateUpdate()
	{
		reposition();
	}
}
