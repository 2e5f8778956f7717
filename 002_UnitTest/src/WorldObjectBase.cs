using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pooled object on the battle board. It loads its visual, drives the visual's animator with the
/// world time scale, turns, fades, tints and scales, and spawns the visual effects listed on it.
/// </summary>
public class WorldObjectBase : ResourceBase
{
    /// <summary>
    /// One entry of m_visual_effects: an effect resource and where on the object it plays.
    /// </summary>
    [Serializable]
    public class VisualEffectData
    {
        [SerializeField]
        private ResourceID m_resource_id = null;
        [SerializeField]
        private AttachPointType m_attach_point = AttachPointType.Invalid;

        /// <summary>
        /// Follows the attach point; without one the effect plays where the object stands.
        /// </summary>
        public VisualEffectBase spawn_effect(WorldObjectBase world_object)
        {
            if (m_attach_point == AttachPointType.Invalid)
            {
                return spawn_effect(world_object, world_object.Position);
            }
            return MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(m_resource_id, world_object.get_attach_point(m_attach_point));
        }

        public VisualEffectBase spawn_effect(WorldObjectBase world_object, Vector3 world_position)
        {
            return MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(m_resource_id, world_position);
        }
    }

    private const string COLOR_PROPERTY = "_Color";
    private const string TINT_PROPERTY = "_TintColor";

    public static event Action<WorldObjectBase> on_world_object_spawn_event;

    #region Editor Fields

    [SerializeField]
    protected Direction m_direction_default;
    [SerializeField]
    protected float m_move_speed = 1f;
    /// <summary>
    /// Degrees per second used by get_rotation_duration.
    /// </summary>
    [SerializeField]
    private float m_rotation_speed = 720f;
    [SerializeField]
    private GameObject m_visual_prefab = null;
    /// <summary>
    /// Parent of the visual; scale() animates this transform. Defaults to the object itself.
    /// </summary>
    [SerializeField]
    private Transform m_visual_parent = null;
    [SerializeField]
    private AttachPoint[] m_attach_points = null;
    [SerializeField]
    protected VisualEffectData[] m_visual_effects = null;

    #endregion

    protected Animator m_animator;
    protected AnimStateMachineUnit m_anim_state_machine;
    protected GameObject m_current_visual;
    /// <summary>
    /// Parameter name hash to whether the animator may use it; filled from the animator's
    /// parameters and narrowed by subclasses.
    /// </summary>
    protected Dictionary<int, bool> m_has_anim_param = new Dictionary<int, bool>();
    protected BattlePlayerType m_owner_type;
    protected Renderer[] m_renderers = new Renderer[0];

    private float m_alpha = 1f;
    private AttachPoint m_attach_point_default;
    private Coroutine m_coroutine_fade;
    private Coroutine m_coroutine_rotation;
    private Coroutine m_coroutine_scale;
    private Coroutine m_coroutine_time_scale;
    private Coroutine m_coroutine_tint;
    private bool m_has_listeners;
    private bool m_is_animator_ready;
    private MaterialPropertyBlock m_property_block;
    private Color m_tint = Color.white;
    private Transform m_transform;

    public Direction Direction { get; protected set; }

    public Quaternion LocalRotation
    {
        get { return m_transform.localRotation; }
        set { m_transform.localRotation = value; }
    }

    /// <summary>
    /// Every assignment calls on_owner_changed, also for the same owner, so a pooled object is set
    /// up again.
    /// </summary>
    public BattlePlayerType OwnerType
    {
        get { return m_owner_type; }
        set
        {
            m_owner_type = value;
            on_owner_changed();
        }
    }

    public Vector3 Position
    {
        get { return m_transform.position; }
        set { m_transform.position = value; }
    }

    public Vector3 Scale
    {
        set { m_transform.localScale = value; }
    }

    public Vector3 ScreenPosition { get { return GameHelperVelrerio.screen_position(m_transform); } }

    public Transform Transform { get { return m_transform; } }

    #region Virtual methods

    /// <summary>
    /// Called once the object is active at its place: turns to its default direction, shows at full
    /// opacity without tint, readies the animator and starts listening.
    /// </summary>
    public virtual void spawn()
    {
        Direction = m_direction_default;
        LocalRotation = get_rotation(Direction);
        m_alpha = 1f;
        m_tint = Color.white;
        apply_colors();
        init_animator();
        if (!m_has_listeners)
        {
            m_has_listeners = true;
            add_listeners();
        }

        if (on_world_object_spawn_event != null)
        {
            on_world_object_spawn_event(this);
        }
    }

    /// <summary>
    /// Stops listening and every running fade, turn or ramp; the animator is readied again on the
    /// next spawn.
    /// </summary>
    public override void return_to_pool()
    {
        stop_listening();
        StopAllCoroutines();
        m_coroutine_fade = null;
        m_coroutine_rotation = null;
        m_coroutine_scale = null;
        m_coroutine_time_scale = null;
        m_coroutine_tint = null;
        m_is_animator_ready = false;
        base.return_to_pool();
    }

    /// <summary>
    /// Sets the animator speed, at once or ramped linearly over ramp_duration.
    /// </summary>
    public virtual void set_time_scale(float time_scale, float ramp_duration = 0f)
    {
        if (m_animator == null)
        {
            return;
        }

        if (m_coroutine_time_scale != null)
        {
            StopCoroutine(m_coroutine_time_scale);
            m_coroutine_time_scale = null;
        }

        if (ramp_duration <= 0f || !gameObject.activeInHierarchy)
        {
            m_animator.speed = time_scale;
        }
        else
        {
            m_coroutine_time_scale = StartCoroutine(time_scale_coroutine(time_scale, ramp_duration));
        }
    }

    public virtual VisualEffectBase spawn_visual_effect(int index)
    {
        if (!m_visual_effects.is_index_valid(index))
        {
            return null;
        }
        return m_visual_effects[index].spawn_effect(this);
    }

    protected virtual void add_listeners()
    {
    }

    protected virtual void remove_listeners()
    {
    }

    protected virtual Vector3 get_spawn_position_offset(IntVector2 board_position)
    {
        return Vector3.zero;
    }

    /// <summary>
    /// Creates the visual under m_visual_parent, or uses the object's own children when no visual
    /// prefab is set, and finds its animator and renderers.
    /// </summary>
    protected virtual void load_visual_prefab()
    {
        GameObject visual_root = gameObject;
        if (m_visual_prefab != null)
        {
            m_current_visual = Instantiate<GameObject>(m_visual_prefab);
            m_current_visual.name = m_current_visual.name.Replace("(Clone)", null);
            m_current_visual.transform.SetParent(m_visual_parent, false);
            visual_root = m_current_visual;
        }

        m_animator = visual_root.GetComponentInChildren<Animator>();
        m_renderers = visual_root.GetComponentsInChildren<Renderer>();
    }

    protected virtual void on_animator_ready()
    {
    }

    protected virtual void on_owner_changed()
    {
    }

    protected virtual void sandbox_despawn()
    {
    }

    protected virtual void sandbox_spawn()
    {
    }

    protected virtual void update_position_offset(Vector3 position)
    {
    }

    #endregion

    #region Animation

    /// <summary>
    /// Runs once per spawn: records the animator's parameters, finds its state machine and calls
    /// on_animator_ready, also when the visual has no animator.
    /// </summary>
    protected void init_animator()
    {
        if (m_is_animator_ready)
        {
            return;
        }
        m_is_animator_ready = true;

        m_has_anim_param.Clear();
        if (m_animator != null)
        {
            foreach (var parameter in m_animator.parameters)
            {
                m_has_anim_param[parameter.nameHash] = true;
            }
            m_anim_state_machine = m_animator.GetBehaviour<AnimStateMachineUnit>();
        }
        on_animator_ready();
    }

    public bool has_animation_parameter(int name_hash)
    {
        bool has_param;
        return m_animator != null && m_has_anim_param.TryGetValue(name_hash, out has_param) && has_param;
    }

    /// <summary>
    /// Returns false, setting nothing, when the animator lacks the parameter.
    /// </summary>
    public bool set_animation_parameter(int name_hash, bool value)
    {
        if (!has_animation_parameter(name_hash))
        {
            return false;
        }
        m_animator.SetBool(name_hash, value);
        return true;
    }

    public bool set_animation_parameter(int name_hash, int value)
    {
        if (!has_animation_parameter(name_hash))
        {
            return false;
        }
        m_animator.SetInteger(name_hash, value);
        return true;
    }

    public bool set_animation_trigger(int name_hash)
    {
        if (!has_animation_parameter(name_hash))
        {
            return false;
        }
        m_animator.SetTrigger(name_hash);
        return true;
    }

    #endregion

    #region Transform

    public Coroutine face_direction(Direction direction, float duration)
    {
        Direction = direction;
        return face_direction(get_rotation(direction), duration);
    }

    /// <summary>
    /// Turns to the rotation over duration; a zero duration turns at once and returns null.
    /// </summary>
    public Coroutine face_direction(Quaternion rotation, float duration)
    {
        if (m_coroutine_rotation != null)
        {
            StopCoroutine(m_coroutine_rotation);
            m_coroutine_rotation = null;
        }

        if (duration <= 0f || !gameObject.activeInHierarchy)
        {
            LocalRotation = rotation;
            return null;
        }
        m_coroutine_rotation = StartCoroutine(rotation_coroutine(rotation, duration));
        return m_coroutine_rotation;
    }

    public AttachPoint get_attach_point(AttachPointType attach_point_type)
    {
        if (m_attach_points != null)
        {
            for (int i = 0; i < m_attach_points.Length; ++i)
            {
                if (m_attach_points[i] != null && m_attach_points[i].AttachPointType == attach_point_type)
                {
                    return m_attach_points[i];
                }
            }
        }
        // An object without that point uses its own transform.
        return m_attach_point_default;
    }

    /// <summary>
    /// Rotation from the default facing to the board direction. Enemies are mirrored on X, so their
    /// rotation is inverted.
    /// </summary>
    public Quaternion get_rotation(Vector3 direction)
    {
        var rotation = Quaternion.FromToRotation(BoardManager.get_vector(m_direction_default), direction);
        return m_owner_type == BattlePlayerType.Enemy ? Quaternion.Inverse(rotation) : rotation;
    }

    public Quaternion get_rotation(Direction direction)
    {
        return get_rotation(BoardManager.get_vector(direction));
    }

    /// <summary>
    /// Seconds to turn from the current rotation to the target at m_rotation_speed, e.g. 180
    /// degrees at 720 per second take 0.25 seconds.
    /// </summary>
    public float get_rotation_duration(Quaternion rotation_target)
    {
        if (m_rotation_speed <= 0f)
        {
            return 0f;
        }
        float dot = Mathf.Min(Mathf.Abs(Quaternion.Dot(LocalRotation, rotation_target)), 1f);
        return Mathf.Acos(dot) * 2f * Mathf.Rad2Deg / m_rotation_speed;
    }

    /// <summary>
    /// Animates the visual's scale to the target over duration.
    /// </summary>
    public void scale(Vector3 scale_target, float duration)
    {
        if (m_coroutine_scale != null)
        {
            StopCoroutine(m_coroutine_scale);
            m_coroutine_scale = null;
        }

        if (duration <= 0f || !gameObject.activeInHierarchy)
        {
            m_visual_parent.localScale = scale_target;
            return;
        }
        m_coroutine_scale = StartCoroutine(scale_coroutine(scale_target, duration));
    }

    public void set_layer(int layer)
    {
        NGUITools.SetLayer(gameObject, layer);
    }

    #endregion

    #region Colors

    /// <summary>
    /// Fades every renderer's alpha to the target over duration.
    /// </summary>
    public void fade(float alpha, float duration)
    {
        if (m_coroutine_fade != null)
        {
            StopCoroutine(m_coroutine_fade);
            m_coroutine_fade = null;
        }

        if (duration <= 0f || !gameObject.activeInHierarchy)
        {
            m_alpha = alpha;
            apply_colors();
            return;
        }
        m_coroutine_fade = StartCoroutine(fade_coroutine(alpha, duration));
    }

    /// <summary>
    /// Tints back and forth between the two colours, one full cycle per period, until stopped.
    /// </summary>
    public void start_tint_flicker(Color color_start, Color color_end, float period)
    {
        stop_tint_flicker(color_start);
        if (period > 0f && gameObject.activeInHierarchy)
        {
            m_coroutine_tint = StartCoroutine(tint_flicker_coroutine(color_start, color_end, period));
        }
    }

    public void stop_tint_flicker(Color color_stop)
    {
        if (m_coroutine_tint != null)
        {
            StopCoroutine(m_coroutine_tint);
            m_coroutine_tint = null;
        }
        m_tint = color_stop;
        apply_colors();
    }

    private void apply_colors()
    {
        m_property_block.SetColor(COLOR_PROPERTY, new Color(1f, 1f, 1f, m_alpha));
        m_property_block.SetColor(TINT_PROPERTY, m_tint);
        for (int i = 0; i < m_renderers.Length; ++i)
        {
            if (m_renderers[i] != null)
            {
                m_renderers[i].SetPropertyBlock(m_property_block);
            }
        }
    }

    #endregion

    private void stop_listening()
    {
        if (m_has_listeners)
        {
            m_has_listeners = false;
            remove_listeners();
        }
    }

    #region Coroutines

    private IEnumerator fade_coroutine(float alpha, float duration)
    {
        float alpha_start = m_alpha;
        for (float time = 0f; time < duration; time += Time.deltaTime)
        {
            m_alpha = Mathf.Lerp(alpha_start, alpha, time / duration);
            apply_colors();
            yield return null;
        }
        m_alpha = alpha;
        apply_colors();
        m_coroutine_fade = null;
    }

    private IEnumerator rotation_coroutine(Quaternion rotation, float duration)
    {
        var rotation_start = LocalRotation;
        for (float time = 0f; time < duration; time += Time.deltaTime)
        {
            LocalRotation = Quaternion.Lerp(rotation_start, rotation, time / duration);
            yield return null;
        }
        LocalRotation = rotation;
        m_coroutine_rotation = null;
    }

    private IEnumerator scale_coroutine(Vector3 scale_target, float duration)
    {
        var scale_start = m_visual_parent.localScale;
        for (float time = 0f; time < duration; time += Time.deltaTime)
        {
            m_visual_parent.localScale = Vector3.Lerp(scale_start, scale_target, time / duration);
            yield return null;
        }
        m_visual_parent.localScale = scale_target;
        m_coroutine_scale = null;
    }

    private IEnumerator time_scale_coroutine(float time_scale, float ramp_duration)
    {
        float speed_start = m_animator.speed;
        for (float time = 0f; time < ramp_duration; time += Time.deltaTime)
        {
            m_animator.speed = Mathf.Lerp(speed_start, time_scale, time / ramp_duration);
            yield return null;
        }
        m_animator.speed = time_scale;
        m_coroutine_time_scale = null;
    }

    private IEnumerator tint_flicker_coroutine(Color color_start, Color color_end, float period)
    {
        for (float time = 0f; ; time += Time.deltaTime)
        {
            // 0 at the start of a cycle, 1 halfway, back to 0 at its end.
            float t = (time * 2f / period) % 2f;
            if (t > 1f)
            {
                t = 2f - t;
            }
            m_tint = Color.Lerp(color_start, color_end, t);
            apply_colors();
            yield return null;
        }
    }

    #endregion

    #region MonoBehaviour

    private void Awake()
    {
        m_transform = transform;
        if (m_visual_parent == null)
        {
            m_visual_parent = m_transform;
        }
        m_attach_point_default = new AttachPoint(AttachPointType.Invalid, m_transform);
        m_property_block = new MaterialPropertyBlock();
        load_visual_prefab();
    }

    /// <summary>
    /// Objects placed in the art sandbox spawn themselves.
    /// </summary>
    private void Start()
    {
        if (Bootstrapper.IsSandbox)
        {
            sandbox_spawn();
            spawn();
        }
    }

    private void OnDestroy()
    {
        stop_listening();
        if (Bootstrapper.IsSandbox)
        {
            sandbox_despawn();
        }
    }

    #endregion
}
