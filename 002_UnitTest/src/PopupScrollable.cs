/*
 * Base popup for scrollable lists, driving a UIScrollableBase component found on the same game
 * object. Awake looks it up and calls setup on it. Subclasses implement fetch_data and pass the
 * results to on_data_available, which rebuilds the list and hides the loading displays.
 * get_widget_scrollable returns null when no component was found.
 */
using UnityEngine;

public abstract class PopupScrollable : PopupBase
{
    [SerializeField] private GameObject[] m_displays_loading;

    protected UIScrollableBase m_scrollable_base;

    protected abstract void fetch_data();

    protected virtual void on_data_available(ISortable[] data)
    {
        m_scrollable_base.rebuild(data);

        show_loading(false);
    }

    public WidgetScrollable get_widget_scrollable(ISortable data)
    {
        return m_scrollable_base != null ? m_scrollable_base.get_widget(data) : null;
    }

    protected override void toggle_additional_input(bool available)
    {
        m_scrollable_base.toggle_additional_input(available);
    }

    protected void show_loading(bool show)
    {
        NGUITools.SetActive(m_displays_loading, show);
    }

    protected override void Awake()
    {
        base.Awake();

        m_scrollable_base = this.gameObject.GetComponent<UIScrollableBase>();

        if (m_scrollable_base != null)
        {
            m_scrollable_base.setup(this, null);
        }
    }
}
