/*
 * Popup showing one arena's chest rewards. show fills a fixed set of info widgets, cached from the
 * grid in Awake, with the chest definition for each configured chest type. Clicking an info widget
 * toggles a single pooled detail widget placed at that widget's anchor. Dismissing returns the
 * info widgets and any open detail widget to their pool.
 */
using UnityEngine;

public class PopupArenaInfo : PopupBase
{
    [SerializeField] private UIGrid m_grid;
    [SerializeField] private UILabel m_label_arena_id;
    [SerializeField] private Transform m_parent_widget_arena_chest_detail;
    [SerializeField] private ChestType[] m_chests;

    private Arena m_arena;
    private WidgetArenaChestDetail m_widget_arena_chest_detail;
    private WidgetArenaChestInfo[] m_widget_arena_chest_info;

    public void show(Arena arena)
    {
        // Nothing is shown for a null arena or when the grid holds fewer info widgets than
        // m_chests has entries, since widget i displays chest type i.
        if (arena == null || m_widget_arena_chest_info.Length < m_chests.Length)
        {
            return;
        }

        show(UIShowSource.Untracked);
        m_arena = arena;
        m_label_arena_id.text = arena.DisplayArenaLevel;

        // Info widgets beyond the number of chest types are not repopulated.
        for (int i = 0; i < m_chests.Length; ++i)
        {
            ChestDefinition chest_definition = ChestManager.Instance.get_chest_definition(m_arena.ID, m_chests[i]);
            m_widget_arena_chest_info[i].populate(chest_definition);
        }
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();

        for (int i = 0; i < m_widget_arena_chest_info.Length; ++i)
        {
            m_widget_arena_chest_info[i].return_to_pool();
        }

        if (m_widget_arena_chest_detail != null)
        {
            m_widget_arena_chest_detail.return_to_pool();
            m_widget_arena_chest_detail = null;
        }
    }

    protected override void add_listeners()
    {
        base.add_listeners();

        WidgetArenaChestDetail.on_widget_arena_chest_detail_clicked_event += on_widget_arena_chest_detail_clicked_listener;
        WidgetArenaChestInfo.on_widget_arena_chest_info_clicked_event += on_widget_arena_chest_info_clicked_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();

        WidgetArenaChestDetail.on_widget_arena_chest_detail_clicked_event -= on_widget_arena_chest_detail_clicked_listener;
        WidgetArenaChestInfo.on_widget_arena_chest_info_clicked_event -= on_widget_arena_chest_info_clicked_listener;
    }

    private void on_widget_arena_chest_detail_clicked_listener(WidgetArenaChestDetail widget)
    {
        // Only the detail widget this popup created closes it; clicks on any other detail widget
        // are ignored.
        if (m_widget_arena_chest_detail == widget)
        {
            m_widget_arena_chest_detail.return_to_pool();
            m_widget_arena_chest_detail = null;
        }
    }

    private void on_widget_arena_chest_info_clicked_listener(WidgetArenaChestInfo widget)
    {
        if (m_widget_arena_chest_detail != null)
        {
            // Clicking the chest whose detail is already open just closes it; clicking a different
            // chest closes the old detail first and opens a new one.
            bool same = m_widget_arena_chest_detail.ChestDefinition == widget.ChestDefinition;
            m_widget_arena_chest_detail.return_to_pool();
            m_widget_arena_chest_detail = null;
            if (same) // toggle
            {
                return;
            }
        }

        // After the block above this is always null, so each switch instantiates a fresh detail
        // widget under m_parent_widget_arena_chest_detail instead of reusing the old one.
        if (m_widget_arena_chest_detail == null)
        {
            m_widget_arena_chest_detail = UIPrefabReferences.instantiate<WidgetArenaChestDetail>(false, m_parent_widget_arena_chest_detail);
            m_widget_arena_chest_detail.gameObject.SetActive(true);
        }

        m_widget_arena_chest_detail.populate(widget.ChestDefinition);
        m_widget_arena_chest_detail.transform.position = widget.ChestInfoAnchor.position;
    }

    protected override void Awake()
    {
        base.Awake();
        m_widget_arena_chest_info = m_grid.GetComponentsInChildren<WidgetArenaChestInfo>();
    }
}
