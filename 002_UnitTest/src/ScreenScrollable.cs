/*
 * Base for screens that list ISortable data in a UIScrollableBase found on the same GameObject.
 * Awake finds that component and sets it up with this screen. Subclasses implement fetch_data and
 * pass the results to on_data_available, which rebuilds the list and hides the loading displays.
 */
using UnityEngine;

public abstract class ScreenScrollable : ScreenBase
{
	#region UI Elements

	[SerializeField]
	private GameObject[] m_displays_loading;

	#endregion

	protected UIScrollableBase m_scrollable_base;

	#region Property

	/// <summary>
	/// True while the scrollable reports pending changes through a positive DirtyCounter.
	/// </summary>
	public bool IsScrollableDirty { get { return m_scrollable_base.DirtyCounter > 0; } }

	#endregion

	#region Interface

	public override void refresh()
	{
		m_scrollable_base.refresh();
	}

	public WidgetScrollable get_widget_scrollable(ISortable data)
	{
		// Returns null when Awake found no scrollable component.
		return m_scrollable_base != null ? m_scrollable_base.get_widget(data) : null;
	}

	#endregion

	#region Base Overrides

	protected virtual void on_data_available(ISortable[] data)
	{
		m_scrollable_base.rebuild(data);
		show_loading(false);
	}

	protected override void toggle_additional_input(bool available)
	{
		m_scrollable_base.toggle_additional_input(available);
	}

	#endregion

	#region Abstract Functions

	protected abstract void fetch_data();

	#endregion

	protected void show_loading(bool show)
	{
		NGUITools.SetActive(m_displays_loading, show);
	}

	protected override void Awake()
	{
		base.Awake();

		// tries to get script from current game object
		m_scrollable_base = gameObject.GetComponent<UIScrollableBase>();

		if (m_scrollable_base != null)
		{
			m_scrollable_base.setup(this);
		}
	}
}
