using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for card widgets. These are the cards that get displayed in UI when
/// hovering over deck cards or gear. They can be dragged to place gear or play action
/// cards in game and respond to clicks and holds.
/// </summary>
public abstract class WidgetCardBase : ResourceBase
{
    // -- Constants ----------------------------------------------------------------

    private const float MIN_DRAG_DISTANCE_SQR = 0.0025f;
    /// <summary>
    /// Used by reset_position for the move back to the parent; the offset eases back over
    /// m_scale_change_duration instead.
    /// </summary>
    private const float RESET_POSITION_DURATION = 0.1f;

    // -- Members ------------------------------------------------------------------

    [SerializeField] private GameObject m_display_info;
    [SerializeField] private GameObject[] m_display_no_info;
    [SerializeField] private GameObject m_glow;
    [SerializeField] private GameObject m_glow_expanded;
    [SerializeField] private GameObject m_parent_visual;
    [SerializeField] private Vector3 m_battle_drag_scale = new Vector3(0.2f, 0.2f, 1.0f);
    [SerializeField] private Vector3 m_battle_drag_offset = new Vector3(0.0f, 0.3f, 0.0f);
    [SerializeField] private AnimationCurve m_scale_change_animation_curve;
    [SerializeField] private float m_scale_change_duration = 0.1f;
    [SerializeField] private Shader[] m_shader_card;
    [SerializeField] private Shader m_shader_card_locked;

	private Renderer[] m_renderers;

    private UIPanel m_clipping_panel;
    private Dictionary<Renderer, Material[]> m_materials_original = new Dictionary<Renderer, Material[]>();
    private Dictionary<Material, Shader> m_card_materials = new Dictionary<Material, Shader>();
    private Plane m_drag_plane;
    private Vector3 m_position_drag_start = Vector3.zero;
    private Vector3 m_position_target = Vector3.zero;
    private Vector3 m_offset_target = Vector3.zero;
    /// <summary>
    /// Remembered so resize and the scale coroutine can tell a repeat request for the same scale
    /// while one is still running.
    /// </summary>
    private Vector3 m_scale_change_target = MathHelper.VECTOR3_ZERO;

    private BoxCollider2D m_collider_2d;
    private Coroutine m_coroutine_long_press;
    private Coroutine m_coroutine_move;
    private Coroutine m_coroutine_offset;
    private Coroutine m_coroutine_scale_change;

    private bool m_is_detailed;
    private bool m_is_glowing;

    /// <summary>
    /// Added on top of every position the move coroutine and drag write, so the card can be lifted
    /// from its resting spot without changing the move target.
    /// </summary>
    private Vector3 m_offset = DEFAULT_OFFSET;

    private Transform m_transform;

    private static readonly Vector2 COLLIDER_OFFSET = MathHelper.VECTOR2_ZERO;
    /// <summary>
    /// Sizes are in the card's local units before lossyScale; the extended box is 200 taller and
    /// shifted down 100, so it grows only downward from the same top edge for the detailed face.
    /// </summary>
    private static readonly Vector2 COLLIDER_SIZE = new Vector2(550.0f, 600.0f);
    private static readonly Vector2 COLLIDER_EXTENDED_OFFSET = new Vector2(0.0f, -100.0f);
    private static readonly Vector2 COLLIDER_EXTENDED_SIZE = new Vector2(550.0f, 800.0f);
    private static readonly Vector3 DEFAULT_SCALE = new Vector3(0.37f, 0.37f, 0.37f);
    private static readonly Vector3 DEFAULT_OFFSET = new Vector3(0.0f, 0.0f, 0.0f);

    /// <summary>
    /// Zero means the property IDs are not looked up yet; Awake fills all three together the first
    /// time any card wakes.
    /// </summary>
    private static int s_shader_property_clip_range = 0;
    private static int s_shader_property_clip_sharpness = 0;
    private static int s_shader_property_white_fill_strength = 0;

    // -- Events -------------------------------------------------------------------

    /// <summary>
    /// Called when a card is clicked and released.
    /// </summary>
    public static event Action<WidgetCardBase> on_card_click_event = null;

    /// <summary>
    /// Called when a card is released after it is dragged.
    /// </summary>
    public static event Action<WidgetCardBase> on_card_drag_release_event = null;

    /// <summary>
    /// Called when a card is dragged.
    /// </summary>
    public static event Action<WidgetCardBase> on_card_drag_event = null;

    /// <summary>
    /// Called when a card is starting to drag.
    /// </summary>
    public static event Action<WidgetCardBase> on_card_drag_start_event = null;

    /// <summary>
    /// Called before a card's scale changes, expanded or shrink.
    /// </summary>
    public static event Action<WidgetCardBase, bool, CardExpandSource> on_card_scale_change_begin_event = null;

    /// <summary>
    /// Called when a card finishes changing scale, expanded or shrink.
    /// </summary>
    public static event Action<WidgetCardBase, bool, CardExpandSource> on_card_scale_change_end_event = null;

    /// <summary>
    /// Called when the server responds to a card play action.
    /// </summary>
	public static event Action<WidgetCardBase, PlayerActionError> on_card_play_action_response_event = null;

    /// <summary>
    /// Called when a card is played, either for action cards or units.
    /// </summary>
    public static event Action<WidgetCardBase> on_card_play_event = null;

    /// <summary>
    /// Called when a long press is detected on a card.
    /// </summary>
    public static event Action<WidgetCardBase> on_card_press_long_event = null;

    /// <summary>
    /// Called when a card is pressed and released.
    /// </summary>
    public static event Action<WidgetCardBase, bool> on_card_press_event = null;

    // -- Properties ---------------------------------------------------------------

    /// <summary>
    /// Gets or sets this card's definition.
    /// </summary>
	public CardDefinitionBase CardDefinition { get; private set; }

    /// <summary>
    /// Gets the height of the card in its current state.
    /// </summary>
    public float Height { get { return (this.m_collider_2d.size.y * this.Transform.lossyScale.y); } }

    /// <summary>
    /// Gets or sets whether a card can be dragged.
    /// </summary>
    public bool IsDragEnabled { get; set; }

    /// <summary>
    /// Gets or sets whether a card is currently being dragged.
    /// </summary>
    public bool IsDragging { get; private set; }

    /// <summary>
    /// Gets or sets whether a card is currently expanded.
    /// </summary>
    public bool IsExpanded { get; private set; }

    /// <summary>
    /// Gets or sets whether the parent hierarchy is displaying expanded information.
    /// </summary>
    public bool IsDetailed
    {
        get { return (m_is_detailed); }

        set
        {
            m_is_detailed = value;
            set_card_detail(value);
        }
    }

    /// <summary>
    /// Gets whether the card is battle-enabled.
    /// </summary>
    public bool IsBattleCard { get; set; }

    /// <summary>
    /// Gets or sets whether a card is currently expanding to full scale.
    /// </summary>
    public bool IsExpanding { get { return (IsExpanded && m_coroutine_scale_change != null); } }

    /// <summary>
    /// Gets or sets whether a card is currently being played.
    /// </summary>
    public bool IsPlaying { get; protected set; }

    /// <summary>
    /// Gets or sets whether a card is currently shrinking to small scale.
    /// </summary>
    public bool IsShrinking { get { return (!IsExpanded && m_coroutine_scale_change != null); } }

    /// <summary>
    /// Gets or sets whether a card is visible.
    /// </summary>
    public bool IsVisible
    {
        get { return (m_parent_visual.activeSelf); }
        set { m_parent_visual.SetActive(value); }
    }

    /// <summary>
    /// Gets or sets this card's screen position by setting it's transform position.
    /// </summary>
    public Vector3 Position
    {
        get { return (this.Transform.position); }
        set { this.Transform.position = value; }
    }

    /// <summary>
    /// Gets or sets this card's local position by setting it's transform localPosition.
    /// </summary>
    public Vector3 LocalPosition
    {
        get { return (this.Transform.localPosition); }
        set { this.Transform.localPosition = value; }
    }

    /// <summary>
    /// Gets or sets this card's local rotation by setting it's transform localRotation.
    /// </summary>
    public Quaternion LocalRotation
    {
        get { return (this.Transform.localRotation); }
        set { this.Transform.localRotation = value; }
    }

    /// <summary>
    /// Gets or sets this card's scale by setting it's transform localScale.
    /// </summary>
    public Vector3 LocalScale
    {
        get { return (this.Transform.localScale); }
        set { this.Transform.localScale = value; }
    }

    /// <summary>
    /// Gets or sets the offset added to this card's position.
    /// </summary>
    public Vector3 Offset
    {
        get { return (m_offset); }
        set { m_offset = value; }
    }

    /// <summary>
    /// Gets or sets whether the card's collider component is enabled.
    /// </summary>
    public bool ColliderEnabled
    {
        get { return (m_collider_2d.enabled); }
        set { m_collider_2d.enabled = value; }
    }

    /// <summary>
    /// Gets the card's tooltip anchor.
    /// </summary>
    public TooltipAnchor TooltipAnchor { get; private set; }

    /// <summary>
    /// Gets or sets this card's transform component.
    /// </summary>
    public Transform Transform
    {
        get
        {
            if (m_transform == null)
            {
                m_transform = base.transform;
            }

            return (m_transform);
        }
    }

    /// <summary>
    /// Gets the screen position of the card.
    /// </summary>
    public Vector3 ScreenPosition { get { return (GameHelperVelrerio.screen_position(Transform)); } }

    // -- Properties - Private/Protected -------------------------------------------

    /// <summary>
    /// Gets the dictionary of card materials, with each entry containing the card material and
    /// its original shader. This is used for visual effects.
    /// </summary>
    private Dictionary<Material, Shader> CardMaterials
    {
        get
        {
            if (m_card_materials.Count == 0)
            {
                // Filled lazily on first use and cached until destroy_and_clear_card_materials
                // clears it, so later calls reuse the same material instances.
                foreach (MeshRenderer mr in m_renderers)
                {
                    // See if material wrapping a card's shader is in this renderer. Shader check does not work since they can be dynamically set.
                    foreach (Material mat in mr.sharedMaterials)
                    {
                        // The match is made against sharedMaterials, but the stored keys come from
                        // mr.materials, which gives this renderer its own copies so shader and
                        // keyword changes stay on this card only.
                        if (Array.Find(m_shader_card, (Shader x) => x == mat.shader) != null)
                        {
                            foreach (Material mat_face in mr.materials)
                            {
                                // The value is the shader at copy time, which
                                // set_card_locked(false) puts back after the locked shader was
                                // applied.
                                m_card_materials[mat_face] = mat_face.shader;
                            }
                        }
                    }
                }
            }

            return (m_card_materials);
        }
    }

    // -- Public -------------------------------------------------------------------

    /// <summary>
    /// Creates a new card
    /// </summary>
    public static WidgetCardBase create(CardDefinitionBase card_definition, Transform parent, bool is_detailed, bool enable_clipping = false)
    {
        if ((card_definition == null) || (card_definition.AssetInfo == null))
        {
            return (null);
        }

        ResourceID id = MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance.get_widget_resource_id(card_definition);
		WidgetCardBase card_new = ResourceManager.create<WidgetCardBase>(id, parent);

        if (card_new == null)
        {
            return (null);
        }

        card_new.populate(card_definition, is_detailed, enable_clipping);

        return(card_new);
    }

    /// <summary>
    /// Sets the amount of gray saturation to apply to the card's face.
    /// </summary>
    public virtual void set_white_fill(float value)
    {
        foreach (KeyValuePair<Material, Shader> kvp in CardMaterials)
        {
            kvp.Key.SetFloat(s_shader_property_white_fill_strength, value);
        }
    }

    /// <summary>
    /// Gets called when a card locked changes. 
    /// Changes the shader of the card to reflect the locked state, or back to its original state.
    /// Shaders are located on card materials.
    /// </summary>
    public virtual void set_card_locked(bool active)
    {
        foreach (KeyValuePair<Material, Shader> kvp in CardMaterials)
        {
            // Locking and unlocking can repeat any number of times because the original shader is
            // kept in the dictionary value, never overwritten.
            kvp.Key.shader = active ? m_shader_card_locked : kvp.Value;
        }
    }

    /// <summary>
    /// Sets the card's glow, both expanded and normal.
    /// </summary>
    public void set_glow(bool active)
    {
        if (m_glow == null)
        {
            return;
        }

        m_is_glowing = active;

        // Animation transition between non-detailed and detailed will show glow properly.
        m_glow.SetActive(active && (!IsDetailed && !IsExpanded));
        // m_glow_expanded is used without a null check, so a card with m_glow set must also have
        // this one.
        m_glow_expanded.SetActive(active && (IsDetailed || IsExpanded));
    }

    /// <summary>
    /// Returns the card (depool). Resets its materials and shader values.
    /// </summary>
    public override void return_to_pool()
    {
        base.return_to_pool();

        // Runs first, so the per-card copies are destroyed before the renderers are pointed back
        // at the shared originals recorded in Awake.
        destroy_and_clear_card_materials();

        // Reset the card's materaials back to their original settings in case the card was expanded.
        for (int i = 0; i < m_renderers.Length; ++i)
        {
			Renderer renderer = m_renderers[i];
            renderer.sharedMaterials = m_materials_original[renderer];
        }

        if (m_clipping_panel != null)
        {
            m_clipping_panel.onClipMove -= on_clipping_moved_listener;
            m_clipping_panel = null;
        }
    }

    /// <summary>
    /// Resizes the card to the specified scale
    /// </summary>
    public Coroutine resize(Vector3 scale)
    {
        // A repeat call with the same target while scaling is still running keeps the running
        // coroutine and returns null rather than restarting it.
        if ((m_coroutine_scale_change != null) && MathHelper.approximately(scale, m_scale_change_target))
        {
            return (null);
        }

        cancel_scale_change();
        // Passing null for expand keeps IsExpanded and the detail face unchanged and raises no
        // begin or end events.
        m_coroutine_scale_change = StartCoroutine(scale_change_coroutine(false, scale, null, CardExpandSource.Invalid, null));
        return (m_coroutine_scale_change);
    }

    /// <summary>
    /// Expands the card, replacing its normal card face with the detailed card face.
    /// </summary>
    public Coroutine expand(Vector3 scale, Transform target, CardExpandSource source, Action<WidgetCardBase> callback = null)
    {
        // Already expanded: the callback still runs at once, so callers can always rely on it, but
        // no events fire and null is returned.
        if (IsExpanded)
        {
            if (callback != null)
            {
                callback(this);
            }

            return (null);
        }

        cancel_scale_change();
        m_coroutine_scale_change = StartCoroutine(scale_change_coroutine(true, scale, target, source, callback));
        return (m_coroutine_scale_change);
    }

    /// <summary>
    /// Expands the card to target with no expand source.
    /// </summary>
    public Coroutine expand(Vector3 scale, Transform target)
    {
        return (expand(scale, target, CardExpandSource.Invalid));
    }

    /// <summary>
    /// Shrinks the card back onto its parent with no expand source.
    /// </summary>
    public Coroutine shrink(Vector3 scale)
    {
        return (shrink(scale, null, CardExpandSource.Invalid));
    }

    /// <summary>
    /// Shrinks the card, replacing the detailed card face with the normal card face.
    /// </summary>
    public Coroutine shrink(Vector3 scale, Transform target, CardExpandSource source, Action<WidgetCardBase> callback = null)
    {
        // Already shrunk: same as expand, the callback runs at once and null is returned.
        if (!IsExpanded)
        {
            if (callback != null)
            {
                callback(this);
            }

            return (null);
        }

        cancel_scale_change();
        m_coroutine_scale_change = StartCoroutine(scale_change_coroutine(false, scale, target, source, callback));
        return (m_coroutine_scale_change);
    }

    /// <summary>
    /// Moves the card back to its parent's position and rotation, optionally restoring its default scale.
    /// </summary>
    public void reset_position(bool restore_size = false)
    {
        if (restore_size)
        {
            resize(DEFAULT_SCALE);
        }

        offset(DEFAULT_OFFSET, m_scale_change_duration);
        // Targets the parent's world position; the current offset is added back each frame by
        // move_coroutine, so the card settles at parent position plus the easing offset.
        move(Transform.parent.position, Transform.parent.rotation, RESET_POSITION_DURATION);
    }

    /// <summary>
    /// Plays the card at the specified board position. Intended to be overridden.
    /// </summary>
	public virtual PlayerActionError play_card(IntVector2 board_position, bool debug_force = false) { return (PlayerActionError.Invalid); }

	/// <summary>
	/// Simulates the play action response. Intended to be overridden.
	/// </summary>
	public virtual void preview_play_card(IntVector2 board_position, bool debug_force = false) {}

    /// <summary>
    /// Moves the card to the specified screen position, using its duration. Maintains rotation.
    /// </summary>
    public void move(Vector3 target, float duration)
    {
        // StartCoroutine cannot run on an inactive object, so the move is skipped and the card
        // stays where it is.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        cancel_move();
        m_coroutine_move = StartCoroutine(move_coroutine(target, Transform.rotation, duration));
    }

    /// <summary>
    /// Moves the card to the specified screen position and rotated it, using the duration.
    /// </summary>
    public void move(Vector3 position_target, Quaternion rotation_target, float duration)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        cancel_move();
        m_coroutine_move = StartCoroutine(move_coroutine(position_target, rotation_target, duration));
    }

    /// <summary>
    /// Offsets the position of the card by a target. I.e. this transform is position + the offset.
    /// </summary>
    public Coroutine offset(Vector3 target, float duration = 0.0f)
    {
        if (!gameObject.activeInHierarchy)
        {
            return null;
        }

        // A repeat request for the same offset while one is still easing returns null and leaves
        // the running easing alone.
        if ((m_coroutine_offset != null) && MathHelper.approximately(target, m_offset_target))
        {
            return (null);
        }

        cancel_offset();

        m_coroutine_offset = StartCoroutine(offset_coroutine(target, duration));
        return (m_coroutine_offset);
    }

    // -- Protected ----------------------------------------------------------------

    /// <summary>
    /// Return true if passed-in board position is valid for playing this card
    /// </summary>
	protected virtual bool is_valid_target(IntVector2 board_position)
	{
		return (board_position != null);
	}

    /// <summary>
    /// Populates the card widget prefab with the particular card's information
    /// </summary>
    protected virtual void populate(CardDefinitionBase card_definition, bool is_detailed, bool enable_clipping)
    {
        CardDefinition = card_definition;

        if (CardDefinition == null)
        {
            // Deactivating here has no lasting effect, because the next line always reactivates
            // the card.
            NGUITools.SetActive(this, false);
        }

        NGUITools.SetActive(this, true);
        set_glow(false);
        set_card_locked(false);

        ColliderEnabled = true;
        IsDetailed = is_detailed;
        IsDragEnabled = false;
        IsDragging = false;

        IsExpanded = false;
        IsPlaying = false;
        IsVisible = true;
        IsBattleCard = false;
        LocalScale = DEFAULT_SCALE;
        m_offset = DEFAULT_OFFSET;

        // If enabled for clipping, the card's shader must support clipping.
        if (enable_clipping)
        {
            // Update the material clipping panel, if one was found.
            m_clipping_panel = UIPanel.Find(transform);

            if ((m_clipping_panel != null) && m_clipping_panel.hasClipping)
            {
                // FX_Clip_Range_Card.fx doesn't support clipping or fading at this point unless using ClipRegion.None in clipping panel.
                foreach (KeyValuePair<Material, Shader> kvp in CardMaterials)
                {
                    kvp.Key.EnableKeyword("CARD_CLIPPING_ENABLED");
                }

                set_clipping();
                // Unsubscribed in return_to_pool, so a pooled card does not keep receiving clip
                // moves from its old panel.
                m_clipping_panel.onClipMove += on_clipping_moved_listener;
            }
        }
        else if (m_card_materials != null)
        {
            // Reading CardMaterials here also builds the per-card material copies when they do not
            // exist yet.
            foreach (KeyValuePair<Material, Shader> kvp in CardMaterials)
            {
                kvp.Key.DisableKeyword("CARD_CLIPPING_ENABLED");
            }
        }
    }

    // -- Private ------------------------------------------------------------------

    /// <summary>
    /// Initializes this card.
    /// </summary>
    protected virtual void Awake()
    {
        // Setup materials
        if (s_shader_property_clip_range == 0)
        {
            s_shader_property_clip_range = Shader.PropertyToID("_ClipRange");
            s_shader_property_clip_sharpness = Shader.PropertyToID("_ClipSharpness");
            s_shader_property_white_fill_strength = Shader.PropertyToID("_WhiteFillStrength");
        }

        m_collider_2d = GetComponent<BoxCollider2D>();
        TooltipAnchor = GetComponentInChildren<TooltipAnchor>();

        // Static events; unsubscribed in OnDestroy so destroyed cards are not called.
        Battle.on_battle_card_play_event += on_battle_card_play_listener;
        Battle.on_battle_card_play_error_event += on_battle_card_play_error_listener;

		m_renderers = GetComponentsInChildren<MeshRenderer>();

        for (int i = 0; i < m_renderers.Length; ++i)
        {
			Renderer renderer = m_renderers[i];
            // Recorded before any per-card material copy is made, so return_to_pool can restore
            // the shared materials.
            m_materials_original[renderer] = renderer.sharedMaterials;
        }
    }

    /// <summary>
    /// Cancels the long press.
    /// </summary>
    private void cancel_long_press()
    {
        if (m_coroutine_long_press != null)
        {
            StopCoroutine(m_coroutine_long_press);
            m_coroutine_long_press = null;
        }
    }

    /// <summary>
    /// Cancels the card from changing scale.
    /// </summary>
    private void cancel_scale_change()
    {
        if (m_coroutine_scale_change != null)
        {
            StopCoroutine(m_coroutine_scale_change);
            m_coroutine_scale_change = null;
        }
    }

    /// <summary>
    /// Cancels the card from moving.
    /// </summary>
    private void cancel_move()
    {
        if (m_coroutine_move != null)
        {
            StopCoroutine(m_coroutine_move);
            m_coroutine_move = null;
        }
    }

    /// <summary>
    /// Cancels the card's offset from changing.
    /// </summary>
    private void cancel_offset()
    {
        if (m_coroutine_offset != null)
        {
            StopCoroutine(m_coroutine_offset);
            m_coroutine_offset = null;
        }
    }

    /// <summary>
    /// Sets the card to be displayed with or without detailed information.
    /// </summary>
    private void set_card_detail(bool is_detailed)
    {
        NGUITools.SetActive(m_display_info, is_detailed);
        // Swapping faces also swaps the collider size and reapplies the glow, because which glow
        // object shows depends on the detail state.
        NGUITools.SetActive(m_display_no_info, !is_detailed);

        m_collider_2d.offset = is_detailed ? COLLIDER_EXTENDED_OFFSET : COLLIDER_OFFSET;
        m_collider_2d.size = is_detailed ? COLLIDER_EXTENDED_SIZE : COLLIDER_SIZE;

        set_glow(m_is_glowing);
    }

    /// <summary>
    /// Sets up the shader properties for fading the card uniformly with UIPanel fading.
    /// </summary>
    private void set_clipping()
    {
        Vector2 softness = m_clipping_panel.clipSoftness;
        Vector4 range = m_clipping_panel.drawCallClipRange;
        // A large sharpness makes the edge effectively hard when the panel has no softness on that
        // axis.
        Vector2 fade = new Vector2(1000.0f, 1000.0f);

        // Calculate the clip fade amounts over the X and Y space respectively.
        if (softness.x > 0f)
        {
            // Sharpness is the clip half-size over the softness; for example a range.z of 200 with
            // a softness of 20 gives 10.
            fade.x = range.z / softness.x;
        }

        if (softness.y > 0f)
        {
            fade.y = range.w / softness.y;
        }

        // Transform the top left and bottom right of the UIPanel, which is the clipping and alpha panel
        Vector2 panel_viewport_min = UIManager.Camera2D.WorldToViewportPoint(m_clipping_panel.worldCorners[0]);
        Vector2 panel_viewport_max = UIManager.Camera2D.WorldToViewportPoint(m_clipping_panel.worldCorners[2]);
        // Stored as the viewport origin plus width and height, for example corners (0.1, 0.2) and
        // (0.6, 0.9) give (0.1, 0.2, 0.5, 0.7).
        Vector4 clip_range = new Vector4(panel_viewport_min.x, panel_viewport_min.y, panel_viewport_max.x - panel_viewport_min.x, panel_viewport_max.y - panel_viewport_min.y);
        Vector4 clip_sharpness = new Vector4(fade.x, fade.y, 0.0f, 0.0f);

        foreach (KeyValuePair<Material, Shader> kvp in CardMaterials)
        {
            kvp.Key.SetVector(s_shader_property_clip_range, clip_range);
            kvp.Key.SetVector(s_shader_property_clip_sharpness, clip_sharpness);
        }
    }

    /// <summary>
    /// Handles changing the card's scale, expanding or shrinking it.
    /// </summary>
    private IEnumerator scale_change_coroutine(bool? expand, Vector3 scale_end, Transform target, CardExpandSource source, Action<WidgetCardBase> callback)
    {
        if (expand.HasValue && (on_card_scale_change_begin_event != null))
        {
            on_card_scale_change_begin_event(this, expand.Value, source);
        }

        if (target == null)
        {
            target = Transform.parent;
        }

        if (expand.HasValue)
        {
            // Set at the start, so IsExpanding and IsShrinking hold for the whole animation.
            IsExpanded = expand.Value;

            if (!IsDetailed)
            {
                // A non-detailed card shows the compact face while scaling; the detailed face is
                // only swapped in after a finished expand.
                set_card_detail(false);
            }
        }

        float delay = m_scale_change_duration;

        // On the same layer the target's world position and rotation are used; on another layer
        // its screen position is converted, and the rotation is kept.
        if (target.gameObject.layer == gameObject.layer)
        {
            move(target.position, target.rotation, delay);
        }
        else
        {
            move((Vector3)GameHelperVelrerio.screen_position(target), delay);
        }

        Vector3 scale_start = LocalScale;
        m_scale_change_target = scale_end;

        float time_start = Time.time;
        float t = 0.0f;

        // Time-based, so a zero or negative duration skips the loop and snaps straight to
        // scale_end.
        while ((Time.time - time_start) < m_scale_change_duration)
        {
            t = (Time.time - time_start) / m_scale_change_duration;
            LocalScale = Vector3.Lerp(scale_start, scale_end, m_scale_change_animation_curve.Evaluate(t));
            yield return null;
        }

        LocalScale = scale_end;

        if (!IsDetailed)
        {
            if (expand.HasValue ? expand.Value : false)
            {
                set_card_detail(true);
            }
        }

        // Cleared before the callback and end event, so handlers that start a new resize, expand
        // or shrink are not blocked by this one.
        m_coroutine_scale_change = null;

        if (callback != null)
        {
            callback(this);
        }

        if (expand.HasValue && (on_card_scale_change_end_event != null))
        {
            on_card_scale_change_end_event(this, expand.Value, source);
        }
    }

    /// <summary>
    /// Long-press coroutine that notifies listeners after a card is pressed long enough.
    /// </summary>
    private IEnumerator long_press_coroutine()
    {
        yield return (new WaitForSeconds(UIManager.LongPressDelay));

        m_coroutine_long_press = null;

        if (on_card_press_long_event != null)
        {
            on_card_press_long_event(this);
        }
    }

    /// <summary>
    /// Coroutine that moves the card to a target position.
    /// </summary>
    private IEnumerator move_coroutine(Vector3 position_target, Quaternion rotation_target, float duration)
    {
        // The offset is removed from the start so the lerp runs between base positions, and the
        // current offset, which may be easing at the same time, is added back each frame.
        Vector3 position_start = Position - m_offset;
        Quaternion rotation_start = Transform.rotation;

        m_position_target = position_target;
        float time = 0.0f;
        float t = 0.0f;

        // A zero duration skips straight to the final position and rotation.
        while (t < 1.0f && duration > 0.0f)
        {
            Position = Vector3.Lerp(position_start, m_position_target, t) + m_offset;
            Transform.rotation = Quaternion.Lerp(rotation_start, rotation_target, t);

            time += Time.deltaTime;
            t = time / duration;
            yield return null;
        }

        Position = m_position_target + m_offset;
        Transform.rotation = rotation_target;

        m_coroutine_move = null;
    }

    /// <summary>
    /// Coroutine that moves the card's offset to a target position.
    /// </summary>
    private IEnumerator offset_coroutine(Vector3 target, float duration)
    {
        Vector3 start = m_offset;
        m_offset_target = target;
        float time = 0.0f;
        float t = 0.0f;

        while (t < 1.0f && duration > 0.0f)
        {
            m_offset = Vector3.Lerp(start, m_offset_target, t);

            time += Time.deltaTime;
            t = time / duration;
            yield return null;
        }

        m_offset = m_offset_target;
        m_coroutine_offset = null;
    }

    /// <summary>
    /// Called when a card is released after dragging.
    /// </summary>
    private void on_drag_release()
    {
        IsDragging = false;

        // Play the card if you can.
        if (IsBattleCard)
        {
            // Uses the release point, not the card position, which has the drag offset added.
            IntVector2 board_position = MonoBehaviourSingleton<BoardManager>.Instance.screen_to_board(UICamera.lastEventPosition);
            PlayerActionError error = play_card(board_position);

            // Only failures are reported here; success arrives through the Battle play event.
            if (error != PlayerActionError.None)
            {
                on_card_play_result(error);
            }
        }

        if (on_card_drag_release_event != null)
        {
            on_card_drag_release_event(this);
        }
    }

    /// <summary>
    /// Clears the IsPlaying flag and notifies interested parties wit the error status.
    /// </summary>
	private void on_card_play_result(PlayerActionError error)
    {
        // Results for cards that are not flagged as playing are ignored, so the shared battle
        // events do not affect other cards showing the same definition.
        if (!IsPlaying || CardDefinition == null)
        {
            return;
        }

        IsPlaying = false;

        if (on_card_play_action_response_event != null)
        {
            on_card_play_action_response_event(this, error);
        }

        // If an error occurred, reset the position.
        if (error != PlayerActionError.None)
        {
            reset_position(true);
            return;
        }

        // Towers return to their position after attempted to place a tower.
        if (CardDefinition is CardDefinitionTower)
        {
            reset_position(true);
        }

        if (on_card_play_event != null)
        {
            on_card_play_event(this);
        }
    }

    /// <summary>
    /// Called when a battle card is played, either by this card or a different card. Validates the card if IsPlaying is set.
    /// </summary>
    private void on_battle_card_play_listener(Battle battle, CardActionPlay play_action)
    {
		// Compares definitions, so any card with the same definition that has IsPlaying set
		// reacts.
		if ((play_action != null) && (this.CardDefinition == play_action.CardReference.CardDefinition))
        {
            on_card_play_result(PlayerActionError.None);
        }
    }

    private void on_battle_card_play_error_listener(CardReferenceBase card, IntVector2 board_position, PlayerActionError error)
    {
        if ((card != null) && (this.CardDefinition == card.CardDefinition))
        {
            on_card_play_result(error);
        }
    }

    #region UI Events

    /// <summary>
    /// Called when a UIPanel's regular or drawCall clipping changes. Changing clipping does not end up calling the draw call method.
    /// </summary>
    private void on_clipping_moved_listener(UIPanel panel)
    {
        set_clipping();
    }

    /// <summary>
    /// Called when the card is dragged.
    /// </summary>
    private void OnDrag(Vector2 delta)
    {
        if (!IsDragEnabled)
        {
            return;
        }

        // Raycast into the plane and move the card forward.
        Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
        float dist = 0;

        if (!m_drag_plane.Raycast(ray, out dist))
        {
            return;
        }

        Vector3 position_drag_end = ray.GetPoint(dist);
        Vector3 direction = position_drag_end - m_position_drag_start;

        // The move threshold is squared: 0.0025 is a world distance of 0.05 from the press point
        // before a drag begins.
        if (!IsDragging && direction.sqrMagnitude < MIN_DRAG_DISTANCE_SQR)
        {
            return;
        }

        bool first_drag = false;

        if (!IsDragging)
        {
            first_drag = true;
        }

        IsDragging = true;

        if (IsBattleCard)
        {
            resize(m_battle_drag_scale);
            offset(m_battle_drag_offset, m_scale_change_duration);
        }

        cancel_long_press();
        // Stops a running reset or scale move from fighting the finger for the card position.
        cancel_move();

        // Keeps the card's depth; only x and y follow the drag plane hit.
        position_drag_end.z = Position.z;
        Position = position_drag_end + m_offset;

        // Event for dragged
        if (first_drag && (on_card_drag_start_event != null))
        {
            on_card_drag_start_event(this);
        }

        if (on_card_drag_event != null)
        {
            on_card_drag_event(this);
        }
    }

    /// <summary>
    /// Called when a card is pressed or released.
    /// </summary>
    private void OnPress(bool is_pressed)
    {
        if (is_pressed)
        {
            // Any earlier long-press coroutine is not stopped here; release cancels only the one
            // stored last.
            m_coroutine_long_press = StartCoroutine(long_press_coroutine());

            if (IsDragEnabled)
            {
                m_position_drag_start = UICamera.lastWorldPosition;
                // The plane faces the camera and passes through the press point, so drags stay at
                // that depth.
                m_drag_plane = new Plane(UICamera.currentCamera.transform.rotation * Vector3.back, m_position_drag_start);
            }
        }
        else
        {
            cancel_long_press();

            // A press released without passing the drag threshold never counts as a drag release
            // and does not try to play the card.
            if (IsDragging)
            {
                on_drag_release();
            }
        }

        if (on_card_press_event != null)
        {
            on_card_press_event(this, is_pressed);
        }
    }

    /// <summary>
    /// Called when a card is clicked.
    /// </summary>
    private void OnClick()
    {
        if (on_card_click_event != null)
        {
            on_card_click_event(this);
        }
    }

    #endregion // UI Events

    /// <summary>
    /// Destroys temporary materials used for fading and clears those materials from the momory list.
    /// </summary>
	private void destroy_and_clear_card_materials()
	{
		if (m_card_materials != null) 
		{
			foreach (KeyValuePair<Material, Shader> mat in CardMaterials) 
			{
				Destroy(mat.Key);
			}

			m_card_materials.Clear();
		}
	}

    /// <summary>
    /// Called when being destroyed.
    /// </summary>
    private void OnDestroy()
    {
        destroy_and_clear_card_materials();

        Battle.on_battle_card_play_event -= on_battle_card_play_listener;
        Battle.on_battle_card_play_error_event -= on_battle_card_play_error_listener;

        if (m_clipping_panel != null)
        {
            m_clipping_panel.onClipMove -= on_clipping_moved_listener;
            m_clipping_panel = null;
        }
    }
}
