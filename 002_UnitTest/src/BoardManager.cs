/*
 * Drives the tile highlights, unit tint flicker, pings, move-path preview, trail and taunt visuals
 * of a 7-by-5 battle board, and converts between board indices, world points and screen points.
 * setup must run first: it fills the tile grid from the serialized list, builds the board plane
 * and caches the taunt waits, then, outside the sandbox, subscribes the listeners. The usual
 * redraw cycle is reset_all_tiles to clear every tile, then update_idle_highlights and the card or
 * unit helpers to write highlight states onto tiles, then set_all_tiles to compute outline
 * neighbour flags and push the states to the tiles. Logical columns are mirrored while the battle
 * board is inverted; get_tile applies that mirror, while get_unconverted_tile indexes the stored
 * grid directly. The flickering units and the last previewed path are kept in fields so the next
 * update can stop or clear exactly those.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Singleton holding the board state; Awake assigns the instance, and the listeners wired in setup
/// do the rest of the work.
/// </summary>
public class BoardManager : MonoBehaviourSingleton<BoardManager>
{
    #region internal classes

    /// <summary>
    /// One material's set of per-state highlight settings; get_material_property_block finds a
    /// group by the shared material of its first entry, so every group needs at least one entry.
    /// </summary>
    [Serializable] private class HighlightGroupData
    {
        public List<HighlightData> Data;
    }

    [Serializable]
    private class HighlightData
    {
        public BoardTileHighlightState m_highlight_state;
        /// <summary>
        /// Key compared in get_material_property_block; entries of one group are expected to share
        /// it, since only the first entry's material is checked.
        /// </summary>
        public Material m_shared_material;
        /// <summary>
        /// Built in Awake from m_color_base and m_color_tint, so it is only usable after Awake has
        /// run.
        /// </summary>
        public MaterialPropertyBlock m_material_property_block;
        public Color m_color_base;
        public Color m_color_tint;
    }

    #endregion

    #region constants

    /// <summary>
    /// Shader property names that Awake writes the base and tint colours under.
    /// </summary>
    public const string BASE_COLOR = "_BaseColor";
    public const string TINT_COLOR = "_TintColor";

    /// <summary>
    /// The grid is TOTAL_COLUMNS by TOTAL_ROWS, 7 by 5, so TOTAL_TILES is 35.
    /// </summary>
    public const int TOTAL_ROWS = 5;
    public const int TOTAL_COLUMNS = 7;
    public const int TOTAL_TILES = TOTAL_ROWS * TOTAL_COLUMNS;

    /// <summary>
    /// World height the trail endpoints are pinned to, whatever the tile heights.
    /// </summary>
    public const float TRAIL_Y_OFFSET = 0.1f;

    #endregion

    #region exposed fields

    /// <summary>
    /// Tile at board index (0,0); its position is the world origin for board_to_world and
    /// world_to_board, and its rotation sets the raycast plane's normal.
    /// </summary>
    [SerializeField] private Transform m_origin_tile;
    /// <summary>
    /// Read column by column in setup, so it needs at least TOTAL_TILES entries, with entry col *
    /// TOTAL_ROWS + row holding stored tile (col, row).
    /// </summary>
    [SerializeField] private BoardTile[] m_board_tile_list;
    [SerializeField] private List<HighlightGroupData> m_highlight_group_data;
    /// <summary>
    /// Keyed by stored (inversion-converted) board positions; positions with no entry get a zero
    /// offset.
    /// </summary>
    [SerializeField] private WorldObjectBoardPositionOffsetData[] m_unit_global_position_offsets;

    [SerializeField] private Color m_color_tint_flicker_stop = Color.white;
    [SerializeField] private Color m_color_tint_flicker_enemy_start = Color.red;
    [SerializeField] private Color m_color_tint_flicker_enemy_end = Color.white;
    [SerializeField] private Color m_color_tint_flicker_buff_start = Color.cyan;
    [SerializeField] private Color m_color_tint_flicker_buff_end = Color.white;
    /// <summary>
    /// Period passed to every start_tint_flicker call, for enemy and buff colours alike.
    /// </summary>
    [SerializeField] private float m_color_tint_flicker_period = 0.5f;
    /// <summary>
    /// Minimum seconds between the starts of two taunt sequences, measured from m_taunt_time.
    /// </summary>
    [SerializeField] private float m_taunt_cooldown;
    /// <summary>
    /// Seconds between showing local taunt ranges and enemy taunt ranges in one sequence pass.
    /// </summary>
    [SerializeField] private float m_taunt_local_to_enemy_delay = 0.75f;
    /// <summary>
    /// Seconds between sequence passes; the loop repeats until the coroutine is stopped.
    /// </summary>
    [SerializeField] private float m_taunt_sequence_interval = 4f;
    /// <summary>
    /// Multiplies the screen-space length of the trail to give the texture's vertical tiling.
    /// </summary>
    [SerializeField] private float m_trail_texture_scale = 1f;
    [SerializeField] private LineRenderer m_trail;

    // Widgets
    [SerializeField] private ResourceID m_widget_highlight_outline;
    [SerializeField] private ResourceID m_widget_highlight_selected;
    [SerializeField] private ResourceID m_widget_highlight_target;
    [SerializeField] private ResourceID m_widget_move_indicator_corner;
    [SerializeField] private ResourceID m_widget_move_indicator_end_cap;
    [SerializeField] private ResourceID m_widget_move_indicator_straight;
    [SerializeField] private ResourceID m_widget_ping;
    [SerializeField] private ResourceID m_widget_taunt_enemy_center;
    [SerializeField] private ResourceID m_widget_taunt_enemy_range;
    [SerializeField] private ResourceID m_widget_taunt_local_center;
    [SerializeField] private ResourceID m_widget_taunt_local_range;

    #endregion

    #region public properties

    public Vector3 BoardOffset
    {
        get { return m_origin_tile.position; }
    }

    public bool IsBoardInverted
    {
        // False when there is no battle manager or no battle, so index conversion is the identity
        // outside a battle.
        get { return Main.BattleManager != null && Main.BattleManager.Battle != null && Main.BattleManager.Battle.IsBoardInverted; }
    }

    public ResourceID WidgetHighlightOutline
    {
        get { return m_widget_highlight_outline; }
    }

    public ResourceID WidgetHighlightSelected
    {
        get { return m_widget_highlight_selected; }
    }

    public ResourceID WidgetHighlightTarget
    {
        get { return m_widget_highlight_target; }
    }

    public ResourceID WidgetPing
    {
        get { return m_widget_ping; }
    }

    public ResourceID WidgetTauntEnemyCenter
    {
        get { return m_widget_taunt_enemy_center; }
    }

    public ResourceID WidgetTauntEnemyRange
    {
        get { return m_widget_taunt_enemy_range; }
    }

    public ResourceID WidgetTauntLocalCenter
    {
        get { return m_widget_taunt_local_center; }
    }

    public ResourceID WidgetTauntLocalRange
    {
        get { return m_widget_taunt_local_range; }
    }

    #endregion

    #region private fields

    /// <summary>
    /// Stored tiles indexed [col, row] in physical layout; every slot stays null until setup fills
    /// it, and most loops here dereference slots without a null check.
    /// </summary>
    private BoardTile[,] m_board_tiles = new BoardTile[TOTAL_COLUMNS, TOTAL_ROWS];
    /// <summary>
    /// Replaced in setup; screen_to_world raycasts against it.
    /// </summary>
    private Plane m_plane = new Plane();
    /// <summary>
    /// World units currently tinted; update passes compare against it to start only new flickers
    /// and stop only the ones that dropped out.
    /// </summary>
    private List<WorldObjectUnit> m_flickering_targets = new List<WorldObjectUnit>();
    /// <summary>
    /// Logical path last previewed, or null when none is shown; reset_move_indicator uses it to
    /// clear exactly those tiles.
    /// </summary>
    private List<IntVector2> m_move_preview_path;
    /// <summary>
    /// Tile under the dragged unit or under the selected unit; a drag update exits early while it
    /// stays the same.
    /// </summary>
    private BoardTile m_selected_tile;
    /// <summary>
    /// Drag position of the last card highlight update, so repeated drag events on one position are
    /// skipped.
    /// </summary>
    private IntVector2 m_selected_card_last_drag;
    private Coroutine m_taunt_sequence_coroutine;
    /// <summary>
    /// Time.time at the start of the latest taunt pass, checked against m_taunt_cooldown.
    /// </summary>
    private float m_taunt_time;
    /// <summary>
    /// Cached in setup from the serialized delays and reused for every yield, so later changes to
    /// those fields do not affect running sequences.
    /// </summary>
    private WaitForSeconds m_wait_for_seconds_taunt_local_to_enemy_delay;
    private WaitForSeconds m_wait_for_seconds_taunt_sequence_interval;

    #endregion

    #region public methods

    /// <summary>
    /// Calls are stripped unless UNITY_EDITOR or DEBUG is defined; zeroing m_taunt_time lets the
    /// sequence pass the cooldown check once Time.time has reached m_taunt_cooldown.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
    public void debug_taunt_sequence()
    {
        m_taunt_time = 0;
        taunt_sequence();
    }

    public static float get_angle(Direction from, Direction to)
    {
        // Arc cosine of the dot product of the two unit vectors, in degrees: North to South gives
        // 180, North to East gives 90, same direction gives 0. An unlisted direction maps to zero,
        // making the dot 0 and the angle 90.
        return Mathf.Acos(Vector3.Dot(get_vector(from), get_vector(to))) * Mathf.Rad2Deg;
    }

    public static Quaternion get_rotation(Direction from, Direction to)
    {
        return Quaternion.FromToRotation(get_vector(from), get_vector(to));
    }

    public static Vector3 get_vector(Direction direction)
    {
        // North points along -z and East along -x, matching board_to_world, where rows grow along
        // +z and columns along -x.
        switch (direction)
        {
            case Direction.North: return Vector3.back;
            case Direction.South: return Vector3.forward;
            case Direction.East: return Vector3.left;
            case Direction.West: return Vector3.right;
            default: return Vector3.zero;
        }
    }

    /// <summary>
    /// Only removes the move path drawn by preview_move; other highlights stay.
    /// </summary>
    public void clear_preview()
    {
        reset_move_indicator();
    }

    /// <summary>
    /// Must run before any tile lookup, since the grid slots are null until filled here; the order
    /// is plane, tiles, waits, then subscriptions.
    /// </summary>
    public void setup()
    {
        // Assign plane
        m_plane = new Plane(m_origin_tile.rotation * Vector3.back, m_origin_tile.position);

        // Assign tiles
        int index = 0;
        // Column-major fill: with 5 rows, list entry 12 becomes stored tile (2,2), because 2 * 5 +
        // 2 = 12.
        for (int col = 0; col < TOTAL_COLUMNS; col++)
        {
            for (int row = 0; row < TOTAL_ROWS; row++)
            {
                // Each tile records its stored position, which get_all_tiles later yields.
                m_board_tiles[col, row] = m_board_tile_list[index++];
                m_board_tiles[col, row].BoardPosition = new IntVector2(col, row);
            }
        }

        // Built here rather than per yield so each taunt pass reuses the same wait objects.
        m_wait_for_seconds_taunt_local_to_enemy_delay = new WaitForSeconds(m_taunt_local_to_enemy_delay);
        m_wait_for_seconds_taunt_sequence_interval = new WaitForSeconds(m_taunt_sequence_interval);

        // HACK
        if (Bootstrapper.IsSandbox) { return; }

        // Reached only outside the sandbox, so in the sandbox none of the listeners below run and
        // the board draws no event-driven highlights.
        Battle.on_battle_init_complete_event += on_battle_init_complete_listener;
        Battle.on_battle_over_event += on_battle_over_listener;
        Battle.on_battle_quit_event += on_battle_quit_listener;

        Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
        Battle.on_battle_turn_end_event += on_battle_turn_end_listener;

        BattleEventBase.on_battle_event_preview_event += on_battle_event_preview_listener;

        BattleTutorial.on_battle_tutorial_force_move_event += on_battle_tutorial_force_move_listener;

        CardActionPlay.on_card_action_resolve_event += on_card_action_resolve_listener;

        ScreenBattle.on_card_deselect_event += on_card_deselect_listener;
        ScreenBattle.on_card_drag_event += on_card_drag_listener;
        ScreenBattle.on_card_select_event += on_card_select_listener;
        ScreenBattle.on_unit_board_release_event += on_unit_board_release_listener;
        ScreenBattle.on_unit_deselect_event += on_unit_deselect_listener;
        ScreenBattle.on_unit_drag_event += on_unit_drag_listener;
        ScreenBattle.on_unit_select_event += on_unit_select_listener;

        UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
        UnitActionBase.on_unit_action_complete_event += on_unit_action_complete_listener;

        WidgetCardBase.on_card_play_action_response_event += on_card_play_action_response_listener;
    }

    public IntVector2 convert_board_index_for_inversion(IntVector2 index)
    {
        // Only the column is mirrored; rows are the same from both sides.
        IntVector2 result = new IntVector2(convert_board_index_for_inversion(index.Col), index.Row);
        return result;
    }

    public int convert_board_index_for_inversion(int col)
    {
        // With 7 columns an inverted board maps column 0 to 6 and column 2 to 4; applying it twice
        // gives back the original column.
        return IsBoardInverted ? TOTAL_COLUMNS - col - 1 : col;
    }

    public void flash_tiles(VisualEffectTileFlashType flash_type, IntVector2 board_position, CardAbilityReferenceSplash splash_ability, float delay)
    {
        // Invalid effects or off-board positions are dropped before the delay; the splash
        // reference only supplies the radius and the row-only flag, and null means a single tile.
        if (flash_type == VisualEffectTileFlashType.Invalid || !is_valid_index(board_position)) { return; }

        int aoe_range = 0;
        bool aoe_row_only = false;

        if (splash_ability != null)
        {
            aoe_range = splash_ability.Range;
            aoe_row_only = splash_ability.TargetRowOnly;
        }

        // The area flash runs after delay seconds through GameHelper.wait_to_call, and the
        // captured values are the ones read now.
        GameHelper.wait_to_call(this, () => flash_tiles(flash_type, board_position, aoe_range, aoe_row_only), delay);
    }

    public void flash_tiles(VisualEffectTileFlashType flash_type, IntVector2 board_position, CardEffectReferenceSplash splash_effect, float delay)
    {
        if (flash_type == VisualEffectTileFlashType.Invalid || !is_valid_index(board_position)) { return; }

        int aoe_range = 0;
        bool aoe_row_only = false;

        if (splash_effect != null)
        {
            aoe_range = splash_effect.Range;
            aoe_row_only = splash_effect.TargetRowOnly;
        }

        GameHelper.wait_to_call(this, () => flash_tiles(flash_type, board_position, aoe_range, aoe_row_only), delay);
    }

    /// <summary>
    /// Checks validity again because it can also be called directly; a radius of zero or less
    /// flashes only the centre tile.
    /// </summary>
    public void flash_tiles(VisualEffectTileFlashType flash_type, IntVector2 board_position, int aoe_range, bool aoe_row_only)
    {
        if (flash_type == VisualEffectTileFlashType.Invalid || !is_valid_index(board_position)) { return; }

        // The single-tile case uses board_position as given, so it goes through the inversion
        // conversion in get_tile.
        if (aoe_range <= 0)
        {
            // Spawn flash effect
            BoardTile main_tile = get_tile(board_position);
            MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(flash_type, main_tile.Transform.position);
        }
        else
        {
            IEnumerable<IntVector2> tiles;
            if (aoe_row_only)
            {
                tiles = get_tiles_row_only(board_position, aoe_range);
            }
            else
            {
                tiles = get_tiles(board_position, aoe_range);
            }

            // get_tiles and get_tiles_row_only already skip missing tiles; the null check below
            // guards the lookup once more.
            foreach (IntVector2 position in tiles)
            {
                BoardTile splash_tile = get_tile(position);
                if (splash_tile == null) { continue; }

                // Spawn flash effect
                MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(flash_type, splash_tile.Transform.position);
            }
        }
    }

    public Transform get_tile_transform(IntVector2 index)
    {
        if (!is_valid_index(index)) { return null; }
        return get_tile(index).Transform;
    }

    /// <summary>
    /// Yields the diamond of logical positions within Manhattan distance radius of center, skipping
    /// positions off the board; radius 0 yields only center.
    /// </summary>
    public IEnumerable<IntVector2> get_tiles(IntVector2 center, int radius)
    {
        // Half-height of the current column, growing by one up to the centre column and shrinking
        // afterwards. For center (3,2) and radius 2, columns 1 to 5 cover rows 2, 1-3, 0-4, 1-3
        // and 2.
        int row_mod = 0;
        for (int col = center.Col - radius; col <= center.Col + radius; col++)
        {
            for (int row = center.Row - row_mod; row <= center.Row + row_mod; row++)
            {
                BoardTile tile = get_tile(col, row);
                if (tile == null) { continue; }

                yield return new IntVector2(col, row);
            }

            // At the centre column the branch decrements, so the next column is one shorter than
            // the centre's.
            if (col < center.Col)
            {
                row_mod++;
            }
            else
            {
                row_mod--;
            }
        }
    }

    public IEnumerable<IntVector2> get_tiles_row_only(IntVector2 center, int radius)
    {
        for (int col = center.Col - radius; col < center.Col + radius; col++)
        {
            IntVector2 position = new IntVector2(col, center.Row);
            // Positions whose tile is missing are skipped, so near an edge fewer positions are
            // yielded.
            BoardTile tile = get_tile(position);
            if (tile == null) { continue; }

            yield return position;
        }
    }

    public Transform get_widget_anchor_from_index(IntVector2 index)
    {
        if (!is_valid_index(index)) { return null; }
        return get_tile(index).WidgetAnchor;
    }

    public Transform get_widget_preview_anchor_from_index(IntVector2 index)
    {
        if (!is_valid_index(index)) { return null; }
        return get_tile(index).WidgetPreviewAnchor;
    }

    public bool is_valid_index(IntVector2 index)
    {
        // A null index counts as invalid, and bounds are checked against the 7-by-5 grid without
        // inversion, which gives the same answer since mirroring keeps columns in range.
        return index != null && m_board_tiles.is_index_valid_multi_dimensional(index.Col, index.Row);
    }

    public Vector3 board_to_world(IntVector2 position_board, float y_offset = 0f)
    {
        // The logical column is mirrored first, so an inverted board draws column 0 at the far
        // side.
        int col = convert_board_index_for_inversion(position_board.Col);
        // One world unit per tile, with columns along -x and rows along +z from the origin tile:
        // column 2, row 3 maps to origin + (-2, y_offset, 3).
        return new Vector3(-col, y_offset, position_board.Row) + m_origin_tile.position;
    }

    public IntVector2 screen_to_board(Vector3 position)
    {
        Vector3? result = screen_to_world(position);
        // Null both when the ray misses the board plane and when the hit lies outside the grid.
        return result.HasValue ? world_to_board(result.Value) : null;
    }

    public Vector3? screen_to_world(Vector3 position)
    {
        Ray ray = Main.Camera.ScreenPointToRay(position);
        float position_dist = 0f;
        // Plane.Raycast returns false when the ray is parallel to the plane or points away from
        // it, so null is returned then.
        return m_plane.Raycast(ray, out position_dist) ? ray.GetPoint(position_dist) : (Vector3?)null;
    }

    public IntVector2 world_to_board(Vector3 position_world)
    {
        // Inverse of board_to_world: position relative to the origin, rounded to the nearest tile.
        position_world -= m_origin_tile.position;

        // Negating x undoes the -col mapping; with origin at zero, world (-2.4, 0, 3.6) rounds to
        // column 2, row 4.
        int x = Mathf.RoundToInt(-position_world.x);
        int z = Mathf.RoundToInt(position_world.z);

        // Bounds are checked on the stored grid before mirroring, which is valid because mirroring
        // keeps columns in range.
        if (x < 0 || x >= TOTAL_COLUMNS || z < 0 || z >= TOTAL_ROWS) { return null; }

        // Turns the stored column back into a logical one, so (2,4) becomes (4,4) on an inverted
        // board.
        if (IsBoardInverted) { x = TOTAL_COLUMNS - x - 1; }
        return new IntVector2(x, z);
    }

    public Vector3 get_unit_global_spawn_position_offset(IntVector2 index)
    {
        // The offset table is keyed by stored positions, so the logical index is converted before
        // matching.
        index = convert_board_index_for_inversion(index);
        WorldObjectBoardPositionOffsetData data = m_unit_global_position_offsets.FirstOrDefault(x => x.BoardPosition == index);
        if (data == null) { return MathHelper.VECTOR3_ZERO; }
        return data.PositionOffset;
    }

    public MaterialPropertyBlock get_material_property_block(BoardTileHighlightState state, Material key)
    {
        // Group lookup reads Data[0], so an empty Data list in any group checked before the match
        // throws; null is returned when no group or state matches.
        HighlightGroupData group_data = m_highlight_group_data.FirstOrDefault(x => x.Data[0].m_shared_material == key);
        if (group_data == null) { return null; }

        HighlightData data = group_data.Data.FirstOrDefault(x => x.m_highlight_state == state);
        if (data == null) { return null; }

        return data.m_material_property_block;
    }

    public void force_clear_highlights()
    {
        reset_all_tiles();
        set_all_tiles();
    }

    public void force_highlight_range(IntVector2 center, int range, BoardTileHighlightState state)
    {
        // Ranges below 1 leave the board unchanged; otherwise every other highlight is cleared and
        // a diamond outline of state is drawn around center.
        if (range < 1) { return; }
        reset_all_tiles();
        foreach (IntVector2 position in get_tiles(center, range))
        {
            BoardTile tile = get_tile(position);
            tile.HighlightOutlineStateData.HighlightState = state;
        }
        set_all_tiles();
    }

    public void show_trail(IntVector2 start_board_position, IntVector2 end_board_position)
    {
        // Both positions must be on the board, because the tile transforms below are used without
        // a null check.
        if (m_trail == null || start_board_position == null || end_board_position == null) { return; }

        // Derive trail positions
        Transform start_tile_transform = get_tile_transform(start_board_position);
        Transform end_tile_transform = get_tile_transform(end_board_position);
        Vector3 start_position = start_tile_transform.position;
        Vector3 end_position = end_tile_transform.position;
        start_position.y = TRAIL_Y_OFFSET;
        end_position.y = TRAIL_Y_OFFSET;

        // Index 1 takes the start and index 0 the end, so the line is laid out from destination to
        // start.
        m_trail.SetPosition(1, start_position);
        m_trail.SetPosition(0, end_position);

        // Adjust trail texture scale
        float distance = Vector3.Distance(start_tile_transform.screen_position(), end_tile_transform.screen_position());
        // Tiling follows screen distance, so the texture pattern keeps its on-screen size whatever
        // the camera zoom.
        Vector2 texture_scale = new Vector2(1f, distance * m_trail_texture_scale);
        m_trail.material.SetTextureScale("_TextureMain", texture_scale);

        // Turn on trail
        m_trail.enabled = true;
    }

    public void dismiss_trail()
    {
        if (m_trail != null)
        {
            m_trail.enabled = false;
        }
    }

    #endregion

    #region private methods

    private IEnumerable<IntVector2> get_all_tiles()
    {
        // Yields every stored position whose tile exists, once each; inversion only changes the
        // order.
        for (int col = 0; col < TOTAL_COLUMNS; col++)
        {
            for (int row = 0; row < TOTAL_ROWS; row++)
            {
                BoardTile tile = get_tile(col, row);
                if (tile == null) { continue; }

                yield return tile.BoardPosition;
            }
        }
    }

    private BoardTile get_tile(int col, int row)
    {
        // Turns a logical column into a stored one; the public API and most helpers take logical
        // positions.
        col = convert_board_index_for_inversion(col);
        return get_unconverted_tile(col, row);
    }

    private BoardTile get_unconverted_tile(IntVector2 tile_index)
    {
        if (tile_index == null) { return null; }
        return get_unconverted_tile(tile_index.Col, tile_index.Row);
    }

    private BoardTile get_unconverted_tile(int col, int row)
    {
        // Out-of-range indices give null, which lets neighbour checks and path walking run off the
        // board edge.
        if (!m_board_tiles.is_index_valid_multi_dimensional(col, row)) { return null; }
        return m_board_tiles[col, row];
    }

    private BoardTile get_tile(IntVector2 tile_index)
    {
        if (tile_index == null) { return null; }
        return get_tile(tile_index.Col, tile_index.Row);
    }

    private BoardTileHighlightState get_highlight_state(IntVector2 position, CardActionPlay play_action)
    {
        // Outside a battle nothing is pinged, and during the opponent's turn every resolved card
        // pings as enemy.
        if (!Main.BattleManager.IsInBattle) { return BoardTileHighlightState.None; }
        if (!Main.BattleManager.Battle.IsLocalPlayerTurn) { return BoardTileHighlightState.Enemy; }

        // Spell target types decide the colour on their own; non-spell cards and spell types not
        // listed fall through to the unit standing on the tile.
        CardReferenceSpell spell = play_action.CardReference as CardReferenceSpell;
        if (spell != null)
        {
            switch (spell.TargetType)
            {
                case TargetType.AllTroops:
                case TargetType.AllTowers:
                case TargetType.AllAny:
                    return BoardTileHighlightState.Enemy;
                case TargetType.OpponentTroop:
                case TargetType.OpponentAny:
                case TargetType.OpponentMultiTroops:
                case TargetType.OpponentMultiAny:
                case TargetType.OpponentRandomTroops:
                case TargetType.OpponentRandomAny:
                case TargetType.OpponentAllTroops:
                case TargetType.OpponentAllAny:
                case TargetType.OpponentTower:
                    return BoardTileHighlightState.Enemy;
                case TargetType.SelfTroop:
                case TargetType.SelfAny:
                case TargetType.SelfMultiTroops:
                case TargetType.SelfMultiAny:
                case TargetType.SelfRandomTroops:
                case TargetType.SelfRandomAny:
                case TargetType.SelfAllTroops:
                case TargetType.SelfAllAny:
                case TargetType.SelfTower:
                    return BoardTileHighlightState.Local;
            }
        }

        // An empty tile is not pinged; otherwise the unit owner picks local or enemy.
        UnitBase unit = Main.BattleManager.Battle.UnitManager.get_unit(position);
        if (unit == null) { return BoardTileHighlightState.None; }

        return unit.Owner.BattlePlayerType == BattlePlayerType.Local ? BoardTileHighlightState.Local : BoardTileHighlightState.Enemy;
    }

    private void preview_move(UnitActionMove move_action)
    {
        reset_move_indicator();
        // The old path is always cleared first; a path needs at least a start and an end to be
        // drawn.
        if (move_action == null || move_action.Path == null || move_action.Path.Count < 2) { return; }

        // Stored so reset_move_indicator can later clear the same tiles.
        m_move_preview_path = move_action.Path;

        // Path preview
        IntVector2 current_position = null;
        IntVector2 last_position = null;
        // Positions are converted to stored columns here, which is why the tile lookup below uses
        // get_unconverted_tile.
        IntVector2 next_position = convert_board_index_for_inversion(m_move_preview_path[0]);
        for (int index = 0; index < m_move_preview_path.Count; index++)
        {
            ResourceID desired_widget = null;
            float angle_z = 0f;

            // Current in path
            last_position = current_position;
            // last, current and next advance before the null check, so a skipped tile still counts
            // as a neighbour for the tiles around it.
            current_position = next_position;
            next_position = index < m_move_preview_path.Count - 1 ? convert_board_index_for_inversion(m_move_preview_path[index + 1]) : null;

            // Fetch tile
            BoardTile tile = get_unconverted_tile(current_position);
            if (tile == null) { continue; }

            // New position is starting point
            if (last_position == null)
            {
                // First tile: an end cap turned toward the next step.
                desired_widget = m_widget_move_indicator_end_cap;
                angle_z = WidgetBoardMoveIndicator.get_start_endcap_angle(current_position, next_position);
            }

            // New position is ending point
            else if (next_position == null)
            {
                desired_widget = m_widget_move_indicator_end_cap;
                angle_z = WidgetBoardMoveIndicator.get_destination_endcap_angle(last_position, current_position);
            }

            // Horizontal or Veritcal
            else if (last_position.Col == next_position.Col || last_position.Row == next_position.Row)
            {
                // When the neighbours before and after share a column or a row, the path goes
                // straight through this tile.
                desired_widget = m_widget_move_indicator_straight;
                angle_z = WidgetBoardMoveIndicator.get_straight_angle(last_position, current_position);
            }

            // Corner
            else
            {
                // Otherwise the path turns here: for path (0,0), (1,0), (1,1) the middle tile gets
                // a corner, since (0,0) and (1,1) share neither column nor row.
                desired_widget = m_widget_move_indicator_corner;
                angle_z = WidgetBoardMoveIndicator.get_corner_angle(last_position, current_position, next_position);
            }

            tile.show_move_indicator(desired_widget, angle_z);
        }
    }

    private void taunt_sequence()
    {
        // Only one sequence runs at a time; a new request restarts it from the beginning.
        if (m_taunt_sequence_coroutine != null) { StopCoroutine(m_taunt_sequence_coroutine); }
        m_taunt_sequence_coroutine = StartCoroutine(taunt_sequence_coroutine());
    }

    private IEnumerator taunt_sequence_coroutine()
    {
        // The battle and cooldown checks run once at start; after that the loop runs until the
        // coroutine is stopped.
        if (!Main.BattleManager.IsInBattle) { yield break; }
        // With a cooldown of 4 and the last pass starting at time 10, a request at 12 ends at
        // once, while one at 14 runs.
        if (Time.time - m_taunt_time < m_taunt_cooldown) { yield break; }

        // Stopped by taunt_sequence, the battle over or quit listeners, and unit deselection.
        while (true)
        {
            m_taunt_time = Time.time;
            List<UnitBase> local = new List<UnitBase>();
            List<UnitBase> enemy = new List<UnitBase>();

            // Immediately animate local taunting units...
            foreach (var unit in Main.BattleManager.Battle.UnitManager.SpawnedUnits)
            {
                // Units are gathered again each pass, so taunters spawned or removed since the
                // last pass are picked up.
                if (unit.Value.Abilities.FirstOrDefault(x => x is CardAbilityReferenceTaunt) != null)
                {
                    if (unit.Value.Owner.BattlePlayerType == BattlePlayerType.Local)
                    {
                        local.Add(unit.Value);
                    }
                    else
                    {
                        enemy.Add(unit.Value);
                    }
                }
            }
            // Local taunters show first; enemy taunters follow after the local-to-enemy delay.
            show_taunt_range(local);

            // Play local-to-enemy vocal delay...
            yield return m_wait_for_seconds_taunt_local_to_enemy_delay;

            // Now animate enemy taunting units...
            show_taunt_range(enemy);

            // Play inter-sequence delay...
            yield return m_wait_for_seconds_taunt_sequence_interval;
        }
    }

    private void show_taunt_range(List<UnitBase> taunt_units)
    {
        foreach (UnitBase taunt in taunt_units)
        {
            show_taunt_range(taunt);
        }
    }

    /// <summary>
    /// Draws one centre widget on the unit's tile and a range widget on each tile of the diamond;
    /// the diamond includes the unit's own tile, so that tile gets both.
    /// </summary>
    private void show_taunt_range(UnitBase unit)
    {
        if (unit == null) { return; }
        int taunt_range = unit.TauntRange;
        // Units without taunt range show nothing.
        if (taunt_range == 0) { return; }

        BoardTile tile = get_tile(unit.BoardPosition);
        if (tile == null) { return; }

        // Play center effect
        if (unit.Owner.BattlePlayerType == BattlePlayerType.Local)
        {
            tile.WidgetTauntLocalCenter.activate();
        }
        else
        {
            tile.WidgetTauntEnemyCenter.activate();
        }

        // Play range effect
        var positions = get_tiles(unit.BoardPosition, taunt_range);
        // get_tiles only yields positions with existing tiles, so the lookups here return tiles.
        foreach (var position in positions)
        {
            tile = get_tile(position);
            if (unit.Owner.BattlePlayerType == BattlePlayerType.Local)
            {
                tile.WidgetTauntLocalRange.activate();
            }
            else
            {
                tile.WidgetTauntEnemyRange.activate();
            }
        }
    }

    private void pool_tile_objects()
    {
        // Hands each tile's pooled widgets back; called when a battle ends or is quit.
        foreach (BoardTile tile in m_board_tiles)
        {
            tile.pool_objects();
        }
    }

    private void stop_flicker_objects()
    {
        // Every tracked unit returns to the stop colour and tracking is emptied.
        m_flickering_targets.ForEach(x => x.stop_tint_flicker(m_color_tint_flicker_stop));
        m_flickering_targets.Clear();
    }

    private void reset_all_tiles()
    {
        // The move path is cleared before tile.reset runs, since it is tracked here rather than on
        // the tiles.
        reset_move_indicator();
        foreach (BoardTile tile in m_board_tiles)
        {
            tile.reset();
        }
    }

    private void reset_move_indicator()
    {
        // Nothing to clear when no preview is active; the path holds logical positions, so
        // get_tile converts them.
        if (m_move_preview_path == null) { return; }

        for (int index = 0; index < m_move_preview_path.Count; index++)
        {
            BoardTile tile = get_tile(m_move_preview_path[index]);
            tile.reset_move_indicator();
        }
        // Cleared so a second call does not touch the same tiles again.
        m_move_preview_path = null;
    }

    private void update_unit_drag_highlights(WorldObjectUnit unit, IntVector2 board_position, bool reset_only)
    {
        // Remembers the previous hover so unchanged drags can stop early; reset_only forces the
        // full pass.
        BoardTile prev_hover_tile = m_selected_tile;
        m_selected_tile = get_tile(board_position);
        // A drag staying on one tile causes no redraw.
        if (m_selected_tile == prev_hover_tile && !reset_only) { return; }

        // A dragged tower only previews its tower card, and only for the local owner when a tower
        // card can be played; it never reaches the unit logic.
        if (unit.Unit.UnitType == UnitType.Tower)
        {
            // No reset happens when the tower card cannot be played, so the existing highlights
            // stay.
            if (unit.Unit.Owner.BattlePlayerType == BattlePlayerType.Local && Main.BattleManager.Battle.get_player(BattlePlayerType.Local).CanPlayTowerCard)
            {
                reset_all_tiles();
                set_spell_target_highlights(unit.Unit.Owner.TowerCard, board_position, unit.Unit.Owner.BattlePlayerType);
                set_all_tiles();
            }
            return;
        }

        int aoe_range = 0;
        bool row_only = false;

        // A splash ability widens the attack preview only when its phase belongs to the attack.
        var test = unit.Unit.Abilities.FirstOrDefault(x => x is CardAbilityReferenceSplash);
        if (test != null)
        {
            var splash_ability = test as CardAbilityReferenceSplash;
            if (splash_ability != null && (
                splash_ability.Phase == PhaseType.Attack ||
                splash_ability.Phase == PhaseType.AttackStart ||
                splash_ability.Phase == PhaseType.AttackDone))
            {
                aoe_range = splash_ability.Range;
                row_only = splash_ability.TargetRowOnly;
            }
        }

        // Clear all selected highlights
        foreach (BoardTile tile in m_board_tiles)
        {
            // Selected states are rebuilt from scratch each pass; outline and target states set by
            // selection stay.
            tile.HighlightSelectedState = BoardTileHighlightState.None;
        }

        // Dragging tile is invalid tile
        if (m_selected_tile == null || reset_only)
        {
            // Leaving the board or releasing the unit clears the hover; flickering is not touched
            // here, so the release listener stops it beforehand.
            m_selected_tile = null;
            set_all_tiles();
            return;
        }

        var target_positions = new List<IntVector2>();

        // Decides between move and attack: dropping onto a valid attack target counts as an attack
        // even when the unit could still move.
        UnitBase target_unit = Main.BattleManager.Battle.UnitManager.get_unit(board_position);
        bool target_is_valid_attack = Main.BattleManager.Battle.UnitManager.check_attack(unit.Unit, target_unit) == PlayerActionError.None;

        // Flicker only valid targets
        var new_flicker_targets = new List<WorldObjectUnit>();
        // Move preview marks only the hovered tile, as local.
        if (unit.Unit.can_move(false) && !target_is_valid_attack)
        {
            m_selected_tile.HighlightSelectedState = BoardTileHighlightState.Local;
        }
        else if (unit.Unit.AttackCount > 0)
        {
            // Attack preview marks the target, or the splash area around it, as enemy.
            BoardTileHighlightState action_state = BoardTileHighlightState.Enemy;
            if (aoe_range <= 0)
            {
                m_selected_tile.HighlightSelectedState = action_state;
                target_positions.Add(board_position);
            }
            else
            {
                IEnumerable<IntVector2> positions;
                if (row_only)
                {
                    positions = get_tiles_row_only(board_position, aoe_range);
                }
                else
                {
                    positions = get_tiles(board_position, aoe_range);
                }

                foreach (IntVector2 position in positions)
                {
                    BoardTile aoe_tile = get_tile(position);
                    if (aoe_tile == null) { continue; }

                    aoe_tile.HighlightSelectedState = action_state;
                    target_positions.Add(position);
                }
            }

            // Only units owned by the other side flicker, so allies inside a splash area are
            // marked but not tinted.
            foreach (IntVector2 position in target_positions)
            {
                target_unit = Main.BattleManager.Battle.UnitManager.get_unit(position);
                if (target_unit != null)
                {
                    var world_object = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(target_unit) as WorldObjectUnit;
                    if (world_object != null && unit.OwnerType != target_unit.Owner.BattlePlayerType)
                    {
                        new_flicker_targets.Add(world_object);
                    }
                }
            }
        }

        // Start flickering new flicker targets...
        foreach (WorldObjectUnit flicker_target in new_flicker_targets)
        {
            // Units already flickering keep their running tint rather than restarting it.
            if (m_flickering_targets.Contains(flicker_target)) { continue; }
            flicker_target.start_tint_flicker(m_color_tint_flicker_enemy_start, m_color_tint_flicker_enemy_end, m_color_tint_flicker_period);
        }

        // Stop flickering old targets...
        List<WorldObjectUnit> old_flicker_targets = m_flickering_targets.FindAll(x => !new_flicker_targets.Contains(x));
        // Units that dropped out of the target set get the stop colour; when no attack preview
        // applies, the new set is empty and all old targets stop.
        old_flicker_targets.ForEach(x => x.stop_tint_flicker(m_color_tint_flicker_stop));

        // Save current flicker targets...
        m_flickering_targets = new_flicker_targets;

        // Applies both the cleared and the new selected states to all tiles.
        set_all_tiles();
    }

    private void set_all_tiles()
    {
        // Neighbour flags must be computed before each tile draws its outline from them.
        set_all_highlight_outline_data();
        foreach (BoardTile tile in m_board_tiles)
        {
            tile.set_highlight();
        }
    }

    private void set_all_movement_highlight(UnitBase unit)
    {
        // Outlines every valid move position as local, skipping positions without a tile.
        foreach (IntVector2 position in unit.ValidMovePositions)
        {
            BoardTile tile = get_tile(position);
            if (tile == null) { continue; }

            tile.HighlightOutlineStateData.HighlightState = BoardTileHighlightState.Local;
        }
    }

    private void set_all_highlight_outline_data()
    {
        // Neighbour flags are computed only for these four states; tiles in any other state keep
        // their previous flags.
        set_all_highlight_outline_data(BoardTileHighlightState.Buff);
        set_all_highlight_outline_data(BoardTileHighlightState.Local);
        set_all_highlight_outline_data(BoardTileHighlightState.Enemy);
        set_all_highlight_outline_data(BoardTileHighlightState.MoveAttack);
    }

    private void set_all_highlight_outline_data(BoardTileHighlightState outline_state)
    {
        // Walks the stored grid, so neighbours are physical neighbours even on an inverted board.
        for (int col = 0; col < TOTAL_COLUMNS; col++)
        {
            for (int row = 0; row < TOTAL_ROWS; row++)
            {
                BoardTile tile = get_unconverted_tile(col, row);
                if (tile.HighlightOutlineStateData.HighlightState == outline_state)
                {
                    set_highlight_outline_data(tile, col, row, outline_state);
                }
            }
        }
    }

    private void set_highlight_outline_data(BoardTile tile, int col, int row, BoardTileHighlightState outline_state)
    {
        // A tile's edge is joined to a neighbour only when both carry the same state; row - 1
        // counts as north and col + 1 as east in stored indices. Off-board neighbours return null
        // and count as not matching, so edge tiles get a border there.
        BoardTile compare_tile = get_unconverted_tile(col, row - 1);
        tile.HighlightOutlineStateData.MatchingNorth = compare_tile != null && compare_tile.HighlightOutlineStateData.HighlightState == outline_state;
        compare_tile = get_unconverted_tile(col, row + 1);
        tile.HighlightOutlineStateData.MatchingSouth = compare_tile != null && compare_tile.HighlightOutlineStateData.HighlightState == outline_state;
        compare_tile = get_unconverted_tile(col + 1, row);
        tile.HighlightOutlineStateData.MatchingEast = compare_tile != null && compare_tile.HighlightOutlineStateData.HighlightState == outline_state;
        compare_tile = get_unconverted_tile(col - 1, row);
        tile.HighlightOutlineStateData.MatchingWest = compare_tile != null && compare_tile.HighlightOutlineStateData.HighlightState == outline_state;
        compare_tile = get_unconverted_tile(col + 1, row - 1);
        tile.HighlightOutlineStateData.MatchingNorthEast = compare_tile != null && compare_tile.HighlightOutlineStateData.HighlightState == outline_state;
        compare_tile = get_unconverted_tile(col - 1, row - 1);
        tile.HighlightOutlineStateData.MatchingNorthWest = compare_tile != null && compare_tile.HighlightOutlineStateData.HighlightState == outline_state;
        compare_tile = get_unconverted_tile(col + 1, row + 1);
        tile.HighlightOutlineStateData.MatchingSouthEast = compare_tile != null && compare_tile.HighlightOutlineStateData.HighlightState == outline_state;
        compare_tile = get_unconverted_tile(col - 1, row + 1);
        tile.HighlightOutlineStateData.MatchingSouthWest = compare_tile != null && compare_tile.HighlightOutlineStateData.HighlightState == outline_state;
    }

    private void set_all_attack_highlights_unit(UnitBase unit)
    {
        IEnumerable<IntVector2> positions = null;
        BoardTileHighlightState action_state = BoardTileHighlightState.Enemy;
        // Target and crosshair marks are drawn only for the local player's own unit on the local
        // turn.
        positions = unit.ValidAttackPositions;

        Battle battle = Main.BattleManager.Battle;
        int aoe_range = 0;
        if (unit.Owner.BattlePlayerType == BattlePlayerType.Local && battle.IsLocalPlayerTurn)
        {
            foreach (IntVector2 position in positions)
            {
                BoardTile tile = get_tile(position);
                if (tile == null) { continue; }

                tile.HighlightTargetState = action_state;
                tile.CrossHairState = action_state;
            }

            // A local unit that cannot move but can still attack, with no forced tutorial move
            // pending, also gets an outline over its attack range.
            if (!unit.can_move(false) && unit.AttackCount > 0 && battle.ForcedMove == null)
            {
                aoe_range = unit.AttackRange;
            }
        }

        // Future proofing if enemy units ever get abilities
        if (unit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
        {
            // An enemy unit's outline covers everywhere it could reach and hit: move range 2 plus
            // attack range 1 gives a diamond of radius 3.
            aoe_range = unit.MoveRange + unit.AttackRange;
        }

        // Move preview AOE range
        if (aoe_range > 0)
        {
            // Positions come from get_tiles, which only yields existing tiles, so the tile is used
            // without a null check.
            foreach (IntVector2 position in get_tiles(unit.BoardPosition, aoe_range))
            {
                BoardTile tile = get_tile(position);
                tile.HighlightOutlineStateData.HighlightState = action_state;
            }
        }
    }

    private void set_all_move_attack_highlights(UnitBase unit)
    {
        foreach (MoveAttackPosition move_attack in unit.ValidMoveAttackPositions)
        {
            BoardTile attack_tile = get_tile(move_attack.AttackPosition);
            if (attack_tile == null) { continue; }

            // The tile to attack after moving gets its own target state, while its crosshair uses
            // the enemy state.
            attack_tile.HighlightTargetState = BoardTileHighlightState.MoveAttack;
            attack_tile.CrossHairState = BoardTileHighlightState.Enemy;
        }
    }

    private void set_unit_deploy_highlights(CardReferenceBase card, IntVector2 drag_board_position)
    {
        // Null when nothing is being dragged or the drag is off the board.
        BoardTile tile = get_tile(drag_board_position);

        // Every valid play location must lie on the board, since its tile is used without a null
        // check.
        foreach (IntVector2 position in card.ValidCardPlayLocations)
        {
            BoardTile deploy_tile = get_tile(position);
            deploy_tile.HighlightOutlineStateData.HighlightState = BoardTileHighlightState.Local;
        }

        // The hovered tile is selected only if it was just outlined as a valid play location.
        if (tile != null && tile.HighlightOutlineStateData.HighlightState == BoardTileHighlightState.Local)
        {
            tile.HighlightSelectedState = BoardTileHighlightState.Local;
        }
    }

    private void set_spell_target_highlights(CardReferenceSpell spell, IntVector2 drag_board_position, BattlePlayerType owner)
    {
        // Tower cards may be played when player isn't in control
        CardReferenceTower tower_spell = spell as CardReferenceTower;
        // Non-tower spells only preview on the local turn; tower cards also preview during the
        // opponent's turn.
        if (tower_spell == null && !Main.BattleManager.Battle.IsLocalPlayerTurn) { return; }

        // A spawning tower card previews like a unit card, through the deploy highlights.
        if (tower_spell != null && tower_spell.TargetType == TargetType.Spawn)
        {
            set_unit_deploy_highlights(spell, drag_board_position);
            return;
        }

        // The target type picks the colour: opponent and all-target spells are enemy, self spells
        // are buff.
        BoardTileHighlightState action_state = get_spell_highlight_state(spell.TargetType);
        var valid_units = new List<UnitBase>();
        // False when no drag position is given or the position is not a valid play location,
        // unless the spell targets the opponent tower.
        bool is_valid_play = is_valid_card_play(spell, drag_board_position);
        // When true together with a valid play, the whole outline is selected at once and the
        // drag-area pass below is skipped.
        bool select_outline = should_select_outline_range(spell);
        // Which positions to outline depends on the spell kind; see
        // get_highlight_outline_positions.
        var positions = get_highlight_outline_positions(spell, owner);

        CardEffectReferenceHeal heal_effect = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceHeal) as CardEffectReferenceHeal;

        foreach (IntVector2 position in positions)
        {
            BoardTile tile = get_tile(position);
            if (tile == null) { continue; }

            // Assign tile depending on validity...
            if (is_valid_play && select_outline)
            {
                // With a valid play on a selectable outline, every outlined tile is also selected.
                tile.HighlightSelectedState = action_state;
            }
            // Every outlined tile takes the action state, valid target or not.
            tile.HighlightOutlineStateData.HighlightState = action_state;

            // Assign tile to unit (both tiles and units will blink)...
            if (!Main.BattleManager.Battle.IsLocalPlayerTurn) { continue; }
            UnitBase unit = Main.BattleManager.Battle.UnitManager.get_unit(position);
            if (unit == null) { continue; }

            // Enemy spells skip the caster's own units and buff spells skip the other side's
            // units.
            if (action_state == BoardTileHighlightState.Enemy && unit.Owner.BattlePlayerType == owner) { continue; }
            if (action_state == BoardTileHighlightState.Buff && unit.Owner.BattlePlayerType != owner) { continue; }
            // Heal spells never mark towers as targets.
            if (heal_effect != null && unit.UnitType == UnitType.Tower) { continue; }
            // The remaining units must also fit the spell's target type; only these get target and
            // crosshair marks.
            if (!is_valid_target(unit, spell.TargetType)) { continue; }
            valid_units.Add(unit);
        }

        // Assign tile to unit (both tiles and units will blink)...
        foreach (UnitBase valid_unit in valid_units)
        {
            // Marks are set on the unit's tile after the loop, from the unit's own position.
            BoardTile tile = get_tile(valid_unit.BoardPosition);
            tile.HighlightTargetState = action_state;
            tile.CrossHairState = action_state;
        }

        // Drag-area highlighting and flicker only run when the outline was not already fully
        // selected; otherwise, or with no drag, all flicker stops.
        if (drag_board_position != null && (!is_valid_play || !select_outline))
        {
            var new_flicker_targets = new List<WorldObjectUnit>();
            // The area the spell would hit from the drag position; it is used only if it includes
            // the drag position itself.
            var affected_positions = get_highlight_selected_positions(spell, drag_board_position);
            bool affected_positions_contains_drag = affected_positions.Contains(drag_board_position);
            // When the area lies around the caster's tower rather than the drag point and does not
            // cover it, nothing is selected.
            if (affected_positions_contains_drag)
            {
                foreach (IntVector2 position in affected_positions)
                {
                    BoardTile tile = get_tile(position);
                    if (tile == null) { continue; }

                    tile.HighlightSelectedState = action_state;
                    UnitBase unit = Main.BattleManager.Battle.UnitManager.get_unit(position);
                    if (unit != null)
                    {
                        // A unit in the area flickers only when its tile is a valid play location
                        // and it fits the target type.
                        if (spell.ValidCardPlayLocations.Contains(position))
                        {
                            var world_object = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(unit) as WorldObjectUnit;
                            if (world_object != null && is_valid_target(unit, spell.TargetType))
                            {
                                new_flicker_targets.Add(world_object);
                            }
                        }
                    }
                }
            }

            // Start flickering new flicker targets...
            foreach (WorldObjectUnit flicker_target in new_flicker_targets)
            {
                // Units already flickering keep their current tint.
                if (m_flickering_targets.Contains(flicker_target)) { continue; }

                // Buff spells flicker in the buff colours, every other state in the enemy colours.
                Color start_color = get_flicker_color_start(action_state);
                Color end_color = get_flicker_color_end(action_state);
                flicker_target.start_tint_flicker(start_color, end_color, m_color_tint_flicker_period);
            }

            // Stop flickering old targets...
            List<WorldObjectUnit> old_flicker_targets = m_flickering_targets.FindAll(x => !new_flicker_targets.Contains(x));
            // Units no longer in the area stop; the new list then replaces the tracked one.
            old_flicker_targets.ForEach(x => x.stop_tint_flicker(m_color_tint_flicker_stop));

            // Save current flicker targets...
            m_flickering_targets = new_flicker_targets;
        }
        else
        {
            // The outline is fully selected or there is no drag, so all earlier flicker ends.
            stop_flicker_objects();
        }
    }

    private bool is_valid_target(UnitBase unit, TargetType target_type)
    {
        // Every unit not owned by the local player counts as an opponent, whatever its side.
        bool is_unit_local = unit.Owner.BattlePlayerType == BattlePlayerType.Local;
        bool is_unit_opponent = !is_unit_local;
        bool is_unit_tower = unit.UnitType == UnitType.Tower;
        switch (target_type)
        {
            case TargetType.OpponentTower:
                return is_unit_opponent && is_unit_tower;
            case TargetType.OpponentTroop:
                return is_unit_opponent && !is_unit_tower;
            case TargetType.OpponentAny:
            case TargetType.OpponentMultiAny:
            case TargetType.OpponentRandomAny:
            case TargetType.OpponentAllAny:
                return is_unit_opponent;
            case TargetType.OpponentMultiTroops:
            case TargetType.OpponentRandomTroops:
            case TargetType.OpponentAllTroops:
                return is_unit_opponent && !is_unit_tower;
            case TargetType.AllTroops:
                return !is_unit_tower;
            case TargetType.AllTowers:
                return is_unit_tower;
            case TargetType.SelfTower:
                return is_unit_local && is_unit_tower;
            case TargetType.SelfTroop:
            case TargetType.SelfMultiTroops:
            case TargetType.SelfRandomTroops:
            case TargetType.SelfAllTroops:
                return is_unit_local && !is_unit_tower;
            case TargetType.SelfAny:
            case TargetType.SelfMultiAny:
            case TargetType.SelfRandomAny:
            case TargetType.SelfAllAny:
                return is_unit_local;
            case TargetType.Spawn:
            case TargetType.Performer:
                // Spawn and Performer spells never mark units as targets.
                return false;
        }
        // Target types not listed, such as AllAny, accept every unit.
        return true;
    }

    private IEnumerable<IntVector2> get_highlight_outline_positions(CardReferenceSpell spell, BattlePlayerType owner)
    {
        // The first rule that matches wins; opponent-tower spells and serial effects outline the
        // whole board.
        if (spell.TargetType == TargetType.OpponentTower) { return get_all_tiles(); }

        CardEffectReferenceSerial repeat = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceSerial) as CardEffectReferenceSerial;
        if (repeat != null) { return get_all_tiles(); }

        CardReferenceTower tower_spell = spell as CardReferenceTower;
        // Tower card ranges are measured from the owner's tower, not from the drag point.
        if (tower_spell != null)
        {
            // The owner's tower must exist, since its position is used without a null check.
            UnitBase local_tower = Main.BattleManager.Battle.UnitManager.get_tower(owner);

            CardEffectReferenceHeal heal = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceHeal) as CardEffectReferenceHeal;
            // Heal outlines TargetRange around the tower, ahead of any splash or damage effect on
            // the same card.
            if (heal != null) { return get_tiles(local_tower.BoardPosition, tower_spell.TargetRange); }

            CardEffectReferenceSplash splash = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceSplash) as CardEffectReferenceSplash;
            if (splash != null) { return get_tiles(local_tower.BoardPosition, splash.Range); }

            CardEffectReferenceDamage dmg = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceDamage) as CardEffectReferenceDamage;
            // A damage card with a negative TargetRange falls through to the later rules.
            if (dmg != null && tower_spell.TargetRange >= 0) { return get_tiles(local_tower.BoardPosition, tower_spell.TargetRange); }

            CardEffectReferenceModifyProperty property = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceModifyProperty) as CardEffectReferenceModifyProperty;
            // A property change with a negative TargetRange outlines the whole board.
            if (property != null && tower_spell.TargetRange < 0) { return get_all_tiles(); }
        }

        // All other spells outline their valid play locations.
        return spell.ValidCardPlayLocations;
    }

    private IEnumerable<IntVector2> get_highlight_selected_positions(CardReferenceSpell spell, IntVector2 board_position)
    {
        // Tower spells measure from the local tower here, whatever the card owner.
        CardReferenceTower tower_spell = spell as CardReferenceTower;
        CardEffectReferenceSplash splash = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceSplash) as CardEffectReferenceSplash;
        if (tower_spell != null)
        {
            UnitBase tower = Main.BattleManager.Battle.UnitManager.get_tower(BattlePlayerType.Local);
            // Opponent-tower tower spells select the whole board; a splash uses its range around
            // the tower.
            if (tower_spell.TargetType == TargetType.OpponentTower) { return get_all_tiles(); }
            if (splash != null) { return get_tiles(tower.BoardPosition, splash.Range); }

            // A negative TargetCount selects the TargetRange diamond around the tower.
            if (tower_spell.TargetCount < 0) { return get_tiles(tower.BoardPosition, tower_spell.TargetRange); }
        }

        // Other spells centre on the drag position: no splash gives radius 0, only the drag tile,
        // so (2,3) yields just (2,3).
        int range = 0;
        if (splash != null)
        {
            range = splash.Range;
            if (splash.TargetRowOnly)
            {
                return get_tiles_row_only(board_position, range);
            }
        }
        // A splash without the row-only flag selects the full diamond of its range.
        return get_tiles(board_position, range);
    }

    private bool is_valid_card_play(CardReferenceSpell spell, IntVector2 board_position)
    {
        // No drag position is never a valid play.
        if (board_position == null) { return false; }
        // Opponent-tower spells count as valid anywhere on or off the listed play locations.
        if (spell.TargetType == TargetType.OpponentTower) { return true; }
        // Any other spell needs the drag position to match one of its play locations.
        if (spell.ValidCardPlayLocations.FirstOrDefault(x => x == board_position) == null) { return false; }

        return true;
    }

    private bool should_select_outline_range(CardReferenceSpell spell)
    {
        CardReferenceTower tower_spell = spell as CardReferenceTower;
        // Tower cards aimed at the opponent tower never select the outline; other opponent-tower
        // spells always do.
        if (tower_spell != null && tower_spell.TargetType == TargetType.OpponentTower) { return false; }
        if (spell.TargetType == TargetType.OpponentTower) { return true; }

        CardEffectReferenceHeal heal = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceHeal) as CardEffectReferenceHeal;
        if (heal != null) { return false; }

        // Heal spells never do; otherwise only a negative TargetCount selects the whole outline.
        if (spell.TargetCount < 0) { return true; }
        return false;
    }

    private Color get_flicker_color_start(BoardTileHighlightState state)
    {
        // Only the buff state uses the buff colours; every other state, None included, uses the
        // enemy colours.
        if (state == BoardTileHighlightState.Buff)
        {
            return m_color_tint_flicker_buff_start;
        }
        return m_color_tint_flicker_enemy_start;
    }

    private Color get_flicker_color_end(BoardTileHighlightState state)
    {
        if (state == BoardTileHighlightState.Buff)
        {
            return m_color_tint_flicker_buff_end;
        }
        return m_color_tint_flicker_enemy_end;
    }

    private BoardTileHighlightState get_spell_highlight_state(TargetType target_type)
    {
        // Mixed-side targets such as AllTroops use the enemy colour; unlisted target types get
        // None.
        switch (target_type)
        {
            case TargetType.OpponentTroop:
            case TargetType.OpponentAny:
            case TargetType.OpponentMultiTroops:
            case TargetType.OpponentMultiAny:
            case TargetType.OpponentRandomTroops:
            case TargetType.OpponentRandomAny:
            case TargetType.OpponentAllTroops:
            case TargetType.OpponentAllAny:
            case TargetType.OpponentTower:
            case TargetType.AllTroops:
            case TargetType.AllTowers:
            case TargetType.AllAny:
                return BoardTileHighlightState.Enemy;
            case TargetType.SelfTroop:
            case TargetType.SelfAny:
            case TargetType.SelfMultiTroops:
            case TargetType.SelfMultiAny:
            case TargetType.SelfRandomTroops:
            case TargetType.SelfRandomAny:
            case TargetType.SelfAllTroops:
            case TargetType.SelfAllAny:
            case TargetType.SelfTower:
            case TargetType.Performer:
                return BoardTileHighlightState.Buff;
            case TargetType.Spawn:
                return BoardTileHighlightState.Local;
        }
        return BoardTileHighlightState.None;
    }

    private void set_mana_coin_highlights(IntVector2 board_position)
    {
        // Null when the drag is off the board or absent.
        BoardTile tile = get_tile(board_position);

        foreach (BoardTile board_tile in m_board_tiles)
        {
            BoardTile loop_tile = board_tile;
            // The mana coin outlines the whole board as buff.
            loop_tile.HighlightOutlineStateData.HighlightState = BoardTileHighlightState.Buff;
            // The whole board is selected only while the drag is over a tile.
            if (tile != null)
            {
                loop_tile.HighlightSelectedState = BoardTileHighlightState.Buff;
            }
        }
    }

    private void update_idle_highlights()
    {
        // Does nothing unless the battle screen is active; it sets states only, so callers must
        // follow with set_all_tiles.
        ScreenBattle battle_screen = MonoBehaviourSingleton<ScreenManager>.Instance.get_active<ScreenBattle>();
        if (battle_screen == null) { return; }

        // Clear Highlight Outline
        WorldObjectUnit selected_unit = battle_screen.SelectedUnit;
        // Local target marks are cleared first; enemy and move-attack marks stay.
        foreach (BoardTile tile in m_board_tiles)
        {
            BoardTile loop_tile = tile;
            if (loop_tile.HighlightTargetState == BoardTileHighlightState.Local)
            {
                loop_tile.HighlightTargetState = BoardTileHighlightState.None;
            }
        }

        // Outside a battle or during the opponent's turn, no units are marked.
        if (!Main.BattleManager.IsInBattle || !Main.BattleManager.Battle.IsLocalPlayerTurn) { return; }

        // Set Highlight Outline for active units
        foreach (var overlay in Main.BattleManager.Battle.UnitManager.SpawnedUnits)
        {
            UnitBase unit = overlay.Value;
            if (unit.Owner.BattlePlayerType != BattlePlayerType.Local) { continue; }
            // Busy units are skipped; with a unit selected, only that unit can be marked.
            if (unit.IsBusy || (selected_unit != null && unit != selected_unit.Unit)) { continue; }
            // Marked if it can move or attack, or if it is a tower whose owner can cast its tower
            // card now.
            if (unit.can_move(false) || unit.can_attack(false) || (unit.UnitType == UnitType.Tower && unit.Owner.can_cast_card(unit.Owner.TowerCard) == PlayerActionError.None))
            {
                BoardTile selected_tile = get_tile(unit.BoardPosition);
                selected_tile.HighlightTargetState = BoardTileHighlightState.Local;
            }
        }
    }

    private void update_selected_card_highlights(WidgetCardBase card, IntVector2 drag_board_position)
    {
        // Tower cards are ignored entirely, without updating the last drag either.
        WidgetCardTower tower_card = card as WidgetCardTower;
        if (tower_card != null) { return; }

        // Stored before any early exit below so repeated drag events on this position are skipped.
        m_selected_card_last_drag = drag_board_position;

        // Resets tiles to defaults
        reset_all_tiles();

        // Refresh idle highlights
        update_idle_highlights();

        // Soft new card selection
        WidgetCardExternalBase external_card = card as WidgetCardExternalBase;
        // Only external cards preview on the board; other card widgets, and no card at all on
        // deselect, stop any flicker.
        if (external_card != null)
        {
            // Unit Card
            CardReferenceUnit unit_card = external_card.CardReference as CardReferenceUnit;
            if (unit_card != null)
            {
                set_unit_deploy_highlights(unit_card, drag_board_position);
            }

            // Spell Card
            CardReferenceSpell spell_card = external_card.CardReference as CardReferenceSpell;
            if (spell_card != null)
            {
                set_spell_target_highlights(spell_card, drag_board_position, BattlePlayerType.Local);
            }
        }
        else
        {
            // Reached on deselect, where card is null, so deselecting ends all card-driven
            // flicker.
            stop_flicker_objects();
        }

        // Mana Coin
        WidgetCardManaCoin mana_coin_card = card as WidgetCardManaCoin;
        // The mana coin check is separate from the external-card branch and runs after it.
        if (mana_coin_card != null)
        {
            set_mana_coin_highlights(drag_board_position);
        }

        // Finish setting color data
        set_all_tiles();
    }

    private void update_selected_unit_highlights(WorldObjectUnit unit)
    {
        // Resets tiles to defaults
        reset_all_tiles();

        // Refresh idle highlights
        update_idle_highlights();

        // Clear unit
        if (unit == null)
        {
            // With no unit, the selection is cleared and only idle highlights are applied.
            m_selected_tile = null;
            set_all_tiles();
            return;
        }

        // Becomes the reference tile that later drag updates compare against.
        m_selected_tile = get_tile(unit.Unit.BoardPosition);

        // Setup Local Player Unit highlights
        if (unit.OwnerType == BattlePlayerType.Local)
        {
            // Is Local default
            if (Main.BattleManager.Battle.IsLocalPlayerTurn)
            {
                // Selected unit can act...
                if (unit.Unit.has_remaining_actions(false))
                {
                    // The unit's own tile is outlined only while it still has actions this turn.
                    m_selected_tile.HighlightOutlineStateData.HighlightState = BoardTileHighlightState.Local;
                }

                // Move preview
                if (unit.Unit.can_move(false))
                {
                    set_all_movement_highlight(unit.Unit);
                }

                // Move-Attack preview
                if (unit.Unit.can_move_attack(false))
                {
                    set_all_move_attack_highlights(unit.Unit);
                }
            }

            // Player cannot act, but can still move units around
            else
            {
                // During the opponent's turn only movement positions are shown.
                set_all_movement_highlight(unit.Unit);
            }
        }

        // Unit type specific speller cards
        if (unit.Unit.UnitType == UnitType.Tower)
        {
            // Depict where spell will land, but don't allow spell casting when enemy has control
            if (unit.Unit.Owner.BattlePlayerType != BattlePlayerType.Local || Main.BattleManager.Battle.get_player(BattlePlayerType.Local).CanPlayTowerCard)
            {
                // A null drag position shows the outline only and stops flicker; the local tower's
                // card previews only while it can be played, while the enemy tower's card always
                // previews.
                set_spell_target_highlights(unit.Unit.Owner.TowerCard, null, unit.Unit.Owner.BattlePlayerType);
            }
        }
        // Unit spells
        else
        {
            // Every non-tower unit, of either side, gets attack previews.
            set_all_attack_highlights_unit(unit.Unit);
        }

        // Applies all states written above in one pass.
        set_all_tiles();
    }

    #endregion

    #region event handlers

    private void on_card_action_resolve_listener(CardActionPlay play_action)
    {
        // Actions with no position are not pinged.
        IntVector2 position = play_action.Position;
        if (position == null) { return; }

        // get_highlight_state returns None outside a battle or on an empty tile, and then nothing
        // pings.
        BoardTileHighlightState ping_state = get_highlight_state(position, play_action);
        if (ping_state == BoardTileHighlightState.None) { return; }

        // The position is logical, so the lookup converts it for inversion.
        BoardTile ping_tile = get_tile(position);
        if (ping_tile != null) { ping_tile.ping(ping_state); }
    }

    private void on_battle_event_preview_listener(BattleEventBase battle_event)
    {
        // Only move events are previewed; other battle events are ignored here.
        if (battle_event is UnitActionMove)
        {
            preview_move(battle_event as UnitActionMove);
        }
    }

    private void on_battle_init_complete_listener(Battle battle, bool is_reconnecting)
    {
        // Only a reconnect redraws here; a fresh battle waits for its first turn to begin.
        if (is_reconnecting)
        {
            // Highlight allied units
            update_idle_highlights();
            set_all_tiles();
        }
    }

    private void on_battle_turn_begin_listener(Battle battle)
    {
        // Only the local player's turn start redraws the idle marks; the opponent's turn start
        // changes nothing.
        if (battle.PlayerActive.BattlePlayerType == BattlePlayerType.Local)
        {
            // Highlight allied units
            reset_all_tiles();
            update_idle_highlights();
            set_all_tiles();
        }
    }

    private void on_battle_turn_end_listener(Battle battle, bool is_timeout, int local_mana_remaining)
    {
        // Ending any turn clears every flicker and highlight.
        stop_flicker_objects();
        reset_all_tiles();
        set_all_tiles();
    }

    private void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
    {
        stop_flicker_objects();
        reset_all_tiles();
        set_all_tiles();
        // Besides clearing visuals, tile widgets go back to the pool and the stored card drag is
        // forgotten.
        pool_tile_objects();
        m_selected_card_last_drag = null;
        // Stops the repeating taunt loop so it does not outlive the battle.
        if (m_taunt_sequence_coroutine != null)
        {
            StopCoroutine(m_taunt_sequence_coroutine);
            m_taunt_sequence_coroutine = null;
        }
    }

    private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
    {
        // Clears and pools like the battle-over listener and stops the taunt loop.
        reset_all_tiles();
        set_all_tiles();
        pool_tile_objects();
        if (m_taunt_sequence_coroutine != null)
        {
            StopCoroutine(m_taunt_sequence_coroutine);
            m_taunt_sequence_coroutine = null;
        }
    }

    private void on_battle_tutorial_force_move_listener(ForcedMove forced_move, TutorialIndicatorType indicator_type)
    {
        // A forced tutorial move redraws the current unit or card selection taken from the battle
        // screen.
        if (forced_move.Unit != null)
        {
            // Uses get rather than get_active, so the battle screen does not have to be the active
            // one.
            update_selected_unit_highlights(MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>().SelectedUnit);
        }
        else if (forced_move.Card != null)
        {
            update_selected_card_highlights(MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>().SelectedCard, null);
        }
    }

    private void on_card_deselect_listener(WidgetCardBase card)
    {
        // Passing null resets the board to idle highlights and stops card flicker.
        update_selected_card_highlights(null, null);
    }

    private void on_card_drag_listener(WidgetCardBase card, IntVector2 board_position)
    {
        // Skips redraws while the drag stays on the same position stored by the last update.
        if (m_selected_card_last_drag != board_position)
        {
            update_selected_card_highlights(card, board_position);
        }
    }

    private void on_card_select_listener(WidgetCardBase card)
    {
        update_selected_card_highlights(card, null);
    }

    private void on_unit_board_release_listener(WorldObjectUnit unit, IntVector2 board_position)
    {
        // Flicker stops before the highlights are cleared, because the reset-only drag pass leaves
        // flicker alone.
        stop_flicker_objects();
        // Only clears when the unit was hovering a tile.
        if (unit != null && m_selected_tile != null)
        {
            update_unit_drag_highlights(unit, board_position, true);
        }
    }

    private void on_unit_action_begin_listener(UnitActionBase action)
    {
        // A taunt action shows its range at once, outside the repeating sequence.
        if (action is UnitActionTaunt)
        {
            show_taunt_range(action.Unit);
        }

        WorldObjectUnit world_unit = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(action.Unit);
        // Highlights are cleared only when the acting unit is the selected one.
        if (world_unit != null && world_unit.IsSelected)
        {
            reset_all_tiles();
        }

        // Flash destination tiles...
        IntVector2 target_position = null;
        BoardTileHighlightState ping_state = BoardTileHighlightState.None;
        // Attack targets always ping as enemy; move targets ping in the mover's side colour.
        if (action is UnitActionAttack)
        {
            target_position = (action as UnitActionAttack).TargetPosition;
            ping_state = BoardTileHighlightState.Enemy;
        }
        else if (action is UnitActionMove)
        {
            target_position = (action as UnitActionMove).TargetPosition;
            ping_state = action.Unit.Owner.BattlePlayerType == BattlePlayerType.Local ? BoardTileHighlightState.Local : BoardTileHighlightState.Enemy;
        }

        if (target_position != null)
        {
            BoardTile ping_tile = get_tile(target_position);
            if (ping_tile != null) { ping_tile.ping(ping_state); }
        }

        // Idle marks are refreshed and applied after every action start, whoever acts.
        update_idle_highlights();
        set_all_tiles();
    }

    private void on_unit_action_complete_listener(UnitActionBase action)
    {
        UnitBase unit = action.Unit;
        // Newly spawned units show their taunt range; units with zero range show nothing.
        if (action is UnitActionSpawn)
        {
            // Spawn sets are taunting
            show_taunt_range(unit);
        }

        // A taunting unit that moved and is not itself taunted shows its range from the new tile.
        if (action is UnitActionMove && !unit.IsTaunted && unit.TauntRange > 0)
        {
            // Unit with taunt ability moved away...
            show_taunt_range(unit);
        }

        WorldObjectUnit world_unit = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(unit);
        // The selected unit gets a full reselection redraw; otherwise only idle marks are
        // refreshed.
        if (world_unit != null && world_unit.IsSelected)
        {
            update_selected_unit_highlights(world_unit);
        }
        else
        {
            update_idle_highlights();
            set_all_tiles();
        }
    }

    private void on_card_play_action_response_listener(WidgetCardBase card, PlayerActionError error)
    {
        // Any card play response, success or error, ends card-driven flicker.
        stop_flicker_objects();
    }

    private void on_unit_deselect_listener()
    {
        // Clearing the selected tile makes the next drag update treat every tile as new.
        m_selected_tile = null;
        reset_all_tiles();
        update_idle_highlights();
        set_all_tiles();

        // The taunt loop started on selection ends with deselection.
        if (m_taunt_sequence_coroutine != null)
        {
            StopCoroutine(m_taunt_sequence_coroutine);
            m_taunt_sequence_coroutine = null;
        }
    }

    private void on_unit_drag_listener(WorldObjectUnit unit, IntVector2 board_position)
    {
        // A regular drag update; reset_only false lets unchanged hovers exit early.
        update_unit_drag_highlights(unit, board_position, false);
    }

    private void on_unit_select_listener(WorldObjectUnit unit)
    {
        // Selection is ignored while the battle has no unit manager.
        if (Main.BattleManager.Battle.UnitManager == null) { return; }

        // Restarts the taunt loop, subject to its cooldown, before drawing the selection.
        taunt_sequence();
        update_selected_unit_highlights(unit);
    }

    #endregion

    #region monobehaviour methods

    private void Awake()
    {
        // Assigns the singleton here, before setup can be called.
        MonoBehaviourSingleton<BoardManager>.Instance = this;

        // Create instanced highlight materials
        foreach (HighlightGroupData data in m_highlight_group_data)
        {
            foreach (HighlightData group_data in data.Data)
            {
                // Create new MaterialPropertyBlock
                group_data.m_material_property_block = new MaterialPropertyBlock();
                // Each state gets its own property block carrying the serialized base and tint
                // colours under the shader names above.
                group_data.m_material_property_block.SetColor(BASE_COLOR, group_data.m_color_base);
                group_data.m_material_property_block.SetColor(TINT_COLOR, group_data.m_color_tint);
            }
        }
    }

    #endregion
}
