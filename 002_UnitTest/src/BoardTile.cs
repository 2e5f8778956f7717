using System;
using UnityEngine;

/// <summary>
/// One cell of the battle board. BoardManager sets its highlight states and then calls
/// set_highlight; the tile shows the matching pooled widgets and puts them back in pool_objects.
/// </summary>
public class BoardTile : MonoBehaviour
{
    #region internal classes

    /// <summary>
    /// Outline state of the tile, and for each of its 8 neighbours whether it shares that state.
    /// </summary>
    public class HighlightOutlineData
    {
        public BoardTileHighlightState HighlightState = BoardTileHighlightState.None;
        public bool MatchingNorth;
        public bool MatchingSouth;
        public bool MatchingEast;
        public bool MatchingWest;
        public bool MatchingNorthEast;
        public bool MatchingNorthWest;
        public bool MatchingSouthEast;
        public bool MatchingSouthWest;

        public void reset()
        {
            HighlightState = BoardTileHighlightState.None;
            MatchingNorth = MatchingSouth = MatchingEast = MatchingWest = false;
            MatchingNorthEast = MatchingNorthWest = MatchingSouthEast = MatchingSouthWest = false;
        }
    }

    /// <summary>
    /// A pooled widget of one kind on this tile, taken from the pool the first time it is shown.
    /// </summary>
    public class TileWidget
    {
        private readonly Transform m_parent;
        private readonly Func<ResourceID> m_fetch_resource_id;
        private ResourceBase m_widget;

        public TileWidget(Transform parent, Func<ResourceID> fetch_resource_id)
        {
            m_parent = parent;
            m_fetch_resource_id = fetch_resource_id;
        }

        /// <summary>
        /// Restarts the widget, so an effect that plays when enabled plays again.
        /// </summary>
        public void activate()
        {
            deactivate();
            show();
        }

        public void deactivate()
        {
            if (m_widget != null)
            {
                m_widget.gameObject.SetActive(false);
            }
        }

        public void pool()
        {
            if (m_widget != null)
            {
                m_widget.return_to_pool();
                m_widget = null;
            }
        }

        /// <summary>
        /// Returns the shown widget, or null when it has no resource.
        /// </summary>
        public ResourceBase show()
        {
            if (m_widget == null)
            {
                m_widget = ResourceManager.create<ResourceBase>(m_fetch_resource_id(), m_parent);
                if (m_widget == null)
                {
                    return null;
                }
            }
            m_widget.gameObject.SetActive(true);
            return m_widget;
        }
    }

    #endregion

    [SerializeField] private Transform m_widget_anchor;
    [SerializeField] private Transform m_widget_preview_anchor;

    private BoardTileHighlightState m_cross_hair_state = BoardTileHighlightState.None;
    private ResourceBase m_cross_hair;
    private BoardTileHighlightState m_cross_hair_shown_state = BoardTileHighlightState.None;
    private BoardTileHighlightState m_highlight_selected_state = BoardTileHighlightState.None;
    private ResourceBase m_move_indicator;
    private TileWidget m_widget_highlight_outline;
    private TileWidget m_widget_highlight_selected;
    private TileWidget m_widget_highlight_target;
    private TileWidget m_widget_ping;

    /// <summary>
    /// Physical position in the board array, assigned by BoardManager.setup.
    /// </summary>
    public IntVector2 BoardPosition { get; set; }

    public BoardTileHighlightState CrossHairState { set { m_cross_hair_state = value; } }

    public HighlightOutlineData HighlightOutlineStateData { get; private set; }

    public BoardTileHighlightState HighlightSelectedState { set { m_highlight_selected_state = value; } }

    public BoardTileHighlightState HighlightTargetState { get; set; }

    public Transform Transform { get; private set; }

    public Transform WidgetAnchor { get { return m_widget_anchor; } }

    public Transform WidgetPreviewAnchor { get { return m_widget_preview_anchor; } }

    public TileWidget WidgetTauntEnemyCenter { get; private set; }

    public TileWidget WidgetTauntEnemyRange { get; private set; }

    public TileWidget WidgetTauntLocalCenter { get; private set; }

    public TileWidget WidgetTauntLocalRange { get; private set; }

    /// <summary>
    /// Flashes the ping widget in the state's colours.
    /// </summary>
    public void ping(BoardTileHighlightState state)
    {
        m_widget_ping.activate();
        apply_colors(m_widget_ping.show(), state);
    }

    public void pool_objects()
    {
        m_widget_highlight_outline.pool();
        m_widget_highlight_selected.pool();
        m_widget_highlight_target.pool();
        m_widget_ping.pool();
        WidgetTauntEnemyCenter.pool();
        WidgetTauntEnemyRange.pool();
        WidgetTauntLocalCenter.pool();
        WidgetTauntLocalRange.pool();
        pool(ref m_cross_hair);
        m_cross_hair_shown_state = BoardTileHighlightState.None;
        reset_move_indicator();
    }

    /// <summary>
    /// Clears every highlight state; the widgets follow on the next set_highlight.
    /// </summary>
    public void reset()
    {
        HighlightOutlineStateData.reset();
        m_highlight_selected_state = BoardTileHighlightState.None;
        HighlightTargetState = BoardTileHighlightState.None;
        m_cross_hair_state = BoardTileHighlightState.None;
    }

    public void reset_move_indicator()
    {
        pool(ref m_move_indicator);
    }

    /// <summary>
    /// Shows the outline, selected and target widgets in their states' colours, hides those in
    /// None, and shows the enemy or buff crosshair.
    /// </summary>
    public void set_highlight()
    {
        set_highlight(m_widget_highlight_outline, HighlightOutlineStateData.HighlightState);
        set_highlight(m_widget_highlight_selected, m_highlight_selected_state);
        set_highlight(m_widget_highlight_target, HighlightTargetState);

        // The crosshair is swapped only when its look changes.
        if (m_cross_hair_state == m_cross_hair_shown_state)
        {
            return;
        }
        m_cross_hair_shown_state = m_cross_hair_state;
        pool(ref m_cross_hair);
        if (m_cross_hair_state == BoardTileHighlightState.Enemy)
        {
            m_cross_hair = ResourceManager.create<WidgetBoardTileCrosshairEnemy>(UIPrefabReferences.fetch_pool_resrouce_id<WidgetBoardTileCrosshairEnemy>(), Transform);
        }
        else if (m_cross_hair_state == BoardTileHighlightState.Buff)
        {
            m_cross_hair = ResourceManager.create<WidgetBoardTileCrosshairBuff>(UIPrefabReferences.fetch_pool_resrouce_id<WidgetBoardTileCrosshairBuff>(), Transform);
        }
        if (m_cross_hair != null)
        {
            m_cross_hair.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Replaces the move path piece on this tile, turned angle_z degrees about the tile's normal.
    /// </summary>
    public void show_move_indicator(ResourceID widget, float angle_z)
    {
        reset_move_indicator();
        m_move_indicator = ResourceManager.create<ResourceBase>(widget, Transform);
        if (m_move_indicator == null)
        {
            return;
        }
        m_move_indicator.transform.localRotation = Quaternion.Euler(0f, 0f, angle_z);
        m_move_indicator.gameObject.SetActive(true);
    }

    private void set_highlight(TileWidget widget, BoardTileHighlightState state)
    {
        if (state == BoardTileHighlightState.None)
        {
            widget.deactivate();
            return;
        }
        apply_colors(widget.show(), state);
    }

    /// <summary>
    /// Each renderer gets the colours BoardManager keeps for its material in that state.
    /// </summary>
    private void apply_colors(ResourceBase widget, BoardTileHighlightState state)
    {
        if (widget == null)
        {
            return;
        }

        foreach (var renderer in widget.GetComponentsInChildren<Renderer>())
        {
            var block = MonoBehaviourSingleton<BoardManager>.Instance.get_material_property_block(state, renderer.sharedMaterial);
            if (block != null)
            {
                renderer.SetPropertyBlock(block);
            }
        }
    }

    private void pool(ref ResourceBase widget)
    {
        if (widget != null)
        {
            widget.return_to_pool();
            widget = null;
        }
    }

    private void Awake()
    {
        Transform = transform;
        HighlightOutlineStateData = new HighlightOutlineData();

        // BoardManager is read when a widget is first shown, after its setup.
        m_widget_highlight_outline = new TileWidget(Transform, () => MonoBehaviourSingleton<BoardManager>.Instance.WidgetHighlightOutline);
        m_widget_highlight_selected = new TileWidget(Transform, () => MonoBehaviourSingleton<BoardManager>.Instance.WidgetHighlightSelected);
        m_widget_highlight_target = new TileWidget(Transform, () => MonoBehaviourSingleton<BoardManager>.Instance.WidgetHighlightTarget);
        m_widget_ping = new TileWidget(Transform, () => MonoBehaviourSingleton<BoardManager>.Instance.WidgetPing);
        WidgetTauntEnemyCenter = new TileWidget(Transform, () => MonoBehaviourSingleton<BoardManager>.Instance.WidgetTauntEnemyCenter);
        WidgetTauntEnemyRange = new TileWidget(Transform, () => MonoBehaviourSingleton<BoardManager>.Instance.WidgetTauntEnemyRange);
        WidgetTauntLocalCenter = new TileWidget(Transform, () => MonoBehaviourSingleton<BoardManager>.Instance.WidgetTauntLocalCenter);
        WidgetTauntLocalRange = new TileWidget(Transform, () => MonoBehaviourSingleton<BoardManager>.Instance.WidgetTauntLocalRange);
    }
}
