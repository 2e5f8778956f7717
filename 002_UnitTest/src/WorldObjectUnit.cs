/*
 * Drives the on-board visuals of one battle unit by following that unit's action queue and the
 * animator, so that each logical action completes only when its animation, projectiles or effects
 * are done. Static events deliver queued, triggered and beginning actions; queue_animation sets
 * the matching animator trigger ahead of time, and the on_unit_action_begin_listener dispatch
 * either waits for the animation or completes the action at once. Animator state transitions come
 * back through on_anim_state_transition_listener, which completes the finished action and queues
 * the next one. The listeners share m_targets, m_launched_projectiles, m_queued_animation and
 * m_anim_speed_modifier, and complete_current_action holds an action open while projectiles are in
 * flight or its animation state is still playing. Status effects, materials, footsteps, blinking
 * and sounds are layered on the same events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class WorldObjectUnit : WorldObjectBase
{
    /// <summary>
    /// Multiplier stored in m_anim_speed_modifier while Haste is active; set_time_scale multiplies
    /// it into every time scale, so a global scale of 1 runs the animator at 1.35.
    /// </summary>
    private const float HASTE_ANIM_SPEED = 1.35f;

    /// <summary>
    /// Sound bound to one animation state. An OnStateEnter entry plays when that state is entered,
    /// and a looping one is stopped when the state is left. An OnStateExit entry plays when the
    /// state is left.
    /// </summary>
    [Serializable]
    private class AnimimationSoundData
    {
        public UnitAnimStateType m_state;
        public UnitAnimTriggerType m_trigger_state;
        public PlaySoundData m_sound;
    }

    private enum UnitAnimTriggerType
    {
        OnStateEnter,
        OnStateExit
    }

    /// <summary>
    /// Picks which arena footstep effect move_coroutine spawns; None, or a ghost move, spawns no
    /// footstep effect.
    /// </summary>
    private enum UnitStepSize
    {
        None,
        Small,
        Large
    }
    
    // animation parameters and triggers
    private static readonly int ANIM_PARAM_IS_ENRAGED = Animator.StringToHash("is_enraged");
    /// <summary>
    /// Stays true from when is_moving is set in queue_animation until move_coroutine clears it,
    /// which lets the animator leave the Move state and complete the move action.
    /// </summary>
    private static readonly int ANIM_PARAM_IS_MOVING = Animator.StringToHash("is_moving");
    /// <summary>
    /// Kept equal to the number of tiles left in m_targets, and reset to zero whenever the targets
    /// are cleared or the unit spawns.
    /// </summary>
    private static readonly int ANIM_PARAM_NUM_TARGETS = Animator.StringToHash("num_targets");
    public static readonly int ANIM_TRIGGER_ON_ATTACK = Animator.StringToHash("on_attack");
    public static readonly int ANIM_TRIGGER_ON_BATTLECRY = Animator.StringToHash("on_battlecry");
    public static readonly int ANIM_TRIGGER_ON_BLINK = Animator.StringToHash("on_blink");
    public static readonly int ANIM_TRIGGER_ON_CELEBRATE = Animator.StringToHash("on_celebrate");
    public static readonly int ANIM_TRIGGER_ON_DEATHRATTLE = Animator.StringToHash("on_deathrattle");
    public static readonly int ANIM_TRIGGER_ON_FLINCH = Animator.StringToHash("on_flinch");
    public static readonly int ANIM_TRIGGER_ON_SUMMON = Animator.StringToHash("on_summon");
    public static readonly int ANIM_TRIGGER_ON_TAUNT = Animator.StringToHash("on_taunt");

    /// <summary>
    /// Enemy units are mirrored on the x axis; on_owner_changed applies this scale.
    /// </summary>
    private static readonly Vector3 ENEMY_SCALE = new Vector3(-1f, 1f, 1f);

    /// <summary>
    /// Raised by move_coroutine each time the mover crosses into a new path segment. Every
    /// listening unit other than the mover checks whether it stands on the old or the new tile and
    /// fades itself.
    /// </summary>
    public static event Action<WorldObjectUnit, IntVector2, IntVector2> on_unit_enter_tile_event = null;

    public bool IsSelected { get; private set; }

    public UnitBase Unit { get; private set; }

    /// <summary>
    /// Set when a UnitActionDie for this unit is queued and cleared on spawn; begin_enrage uses it
    /// to skip enrage visuals on a unit that is about to die.
    /// </summary>
    public bool WillDie { get; private set; }

    #region Editor Fields

    /// <summary>
    /// -2 selects the global death effect for the owner side. Any other valid index picks from
    /// m_visual_effects, and an invalid index means no effect, in which case begin_die completes
    /// the action at once.
    /// </summary>
    [SerializeField]
    [VisualEffectIndex(true)]
    private int m_effect_index_death = -2;
    /// <summary>
    /// Same convention as the death index: -2 spawns the global summon effect for the owner side,
    /// and a valid index spawns from m_visual_effects.
    /// </summary>
    [SerializeField]
    [VisualEffectIndex(true)]
    private int m_effect_index_summon = -2;
    [SerializeField]
    private List<AnimimationSoundData> m_animation_sounds = null;
    /// <summary>
    /// Layer used only while a UnitActionSpawn is current; on_anim_summon_complete puts the object
    /// back on the Units layer.
    /// </summary>
    [SerializeField]    
    [Layer]
    private int m_spawn_layer = 9;
    /// <summary>
    /// Bounds in seconds for the random wait between blinks; a max of zero or less stops
    /// blink_coroutine from running at all.
    /// </summary>
    [SerializeField]
    private float m_blink_delay_max = 0f;
    [SerializeField]
    private float m_blink_delay_min = 0f;
    /// <summary>
    /// Seconds between ramping the time scale to zero and completing a fatal flinch in
    /// trigger_death_sequence.
    /// </summary>
    [SerializeField]
    private float m_death_delay = 0f;
    /// <summary>
    /// Both materials must be set for owner-based swapping; on_owner_changed replaces the slot
    /// whose texture matches m_material_local.
    /// </summary>
    [SerializeField]
    private Material m_material_enemy = null;
    [SerializeField]
    private Material m_material_local = null;
    /// <summary>
    /// Added to WorldObjectManager.UnitPitch to form the x-axis tilt of m_transform_pitch.
    /// </summary>
    [SerializeField]
    private float m_pitch_modifier = 0f;
    /// <summary>
    /// When this yields no valid resource for the owner, launch_projectile applies each hit
    /// immediately instead of flying a projectile.
    /// </summary>
    [SerializeField]
    private BattlePlayerResourceID m_projectile_resource_id = null;   
    /// <summary>
    /// Per-tile offsets matched by board position after the index is converted for board inversion;
    /// tiles with no entry get no extra offset.
    /// </summary>
    [SerializeField]
    private WorldObjectBoardPositionOffsetData[] m_spawn_position_offsets = null;   
    [SerializeField]
    private UnitStepSize m_step_size = UnitStepSize.Small;
    /// <summary>
    /// Invalid turns off tile flashing in perform_pending_event.
    /// </summary>
    [SerializeField]
    private VisualEffectTileFlashType m_tile_flash_type = VisualEffectTileFlashType.Invalid;
    [SerializeField]
    private float m_tile_flash_delay = 0f;
    /// <summary>
    /// Child that receives the pitch rotation and the tile position offset. When it is null,
    /// offsets are not applied and OffsetPosition falls back to Position.
    /// </summary>
    [SerializeField]
    private Transform m_transform_pitch = null;
    /// <summary>
    /// Played in place of the flinch animation when a frozen unit takes damage.
    /// </summary>
    [SerializeField]
    private UITweener m_tween_freeze_flinch = null;
    [SerializeField]
    private TweenScale m_tween_select = null;
    [SerializeField]
    private TweenScale m_tween_deselect = null;
    /// <summary>
    /// Searched by impact type in get_impact_effect_id; at most the first entry of each type is
    /// used.
    /// </summary>
    [SerializeField]
    private List<VisualEffecttImpactResourceID> m_visual_effects_impact = null;

    #endregion

    /// <summary>
    /// The three state machine behaviours below are fetched from the animator in on_animator_ready
    /// and given this object as their WorldObject.
    /// </summary>
    private AnimStateMachineAttack m_anim_state_machine_attack = null;
    private AnimStateMachineFlinch m_anim_state_machine_flinch = null;
    private AnimStateMachineIdle m_anim_state_machine_idle = null;
    private AnimStateMachineUnit m_anim_state_machine_unit = null;
    /// <summary>
    /// 0 while frozen, 1 normally, HASTE_ANIM_SPEED while hasted; every set_time_scale call
    /// multiplies the requested scale by it.
    /// </summary>
    private float m_anim_speed_modifier = 1f;
    /// <summary>
    /// Projectiles launched by this unit that have not arrived yet; while any remain,
    /// complete_current_action does nothing, and the last arrival completes the action.
    /// </summary>
    private List<WorldObjectProjectileUnit> m_launched_projectiles = new List<WorldObjectProjectileUnit>();
    /// <summary>
    /// Each renderer's shared materials as loaded, captured in load_visual_prefab. They are
    /// restored on return to pool, and every material replacement starts from them, so replacements
    /// never stack.
    /// </summary>
    private Dictionary<Renderer, Material[]> m_materials_original = new Dictionary<Renderer, Material[]>();
    /// <summary>
    /// Action whose animation has already been triggered. While set, queue_animation queues nothing
    /// else. It is cleared when the animator enters a state equal to its AnimationType, when
    /// on_anim_complete finishes it, or by reset_unit.
    /// </summary>
    private UnitActionBase m_queued_animation = null;
    /// <summary>
    /// Looping visual per active status effect; a null value means the effect was removed and a
    /// fresh visual will be spawned when it returns.
    /// </summary>
    private Dictionary<StatusEffectType, VisualEffectBase> m_status_effect_visuals = new Dictionary<StatusEffectType, VisualEffectBase>();
    /// <summary>
    /// Target tiles of the current action, filled by get_target_tiles when the action begins and
    /// taken one per hit by launch_projectile or perform_pending_event.
    /// </summary>
    private List<IntVector2> m_targets = new List<IntVector2>(4);
    private VisualEffectBase m_visual_effect_death = null;
    /// <summary>
    /// Set when a deathrattle is queued for this unit. queue_animation then plays the deathrattle
    /// in place of the die animation, and trigger_death_sequence leaves the flinch alone.
    /// </summary>
    private bool m_will_deathrattle = false;

    public AnimStateMachineUnit AnimStateMachine { get { return m_anim_state_machine_unit; } }

    public IntVector2 BoardPosition { get { return Unit != null ? Unit.BoardPosition : null; } }

    /// <summary>
    /// Head of the unit's action queue, but only once it has become active; a queued but not yet
    /// begun head gives null.
    /// </summary>
    public UnitActionBase CurrentAction
    {
        get
        {
            if (Unit == null || Unit.ActionQueue.Count == 0)
            {
                return null;
            }
            return Unit.ActionQueue[0].IsActive ? Unit.ActionQueue[0] : null;
        }
    }

    /// <summary>
    /// The action after the current one: the head itself when it is not active yet, otherwise the
    /// second entry. With [active attack, damage] it returns the damage, and with [inactive move]
    /// it returns the move.
    /// </summary>
    public UnitActionBase NextAction
    {
        get
        {
            if (Unit == null || Unit.ActionQueue.Count == 0)
            {
                return null;
            }
            else if (!Unit.ActionQueue[0].IsActive)
            {
                return Unit.ActionQueue[0];
            }
            return Unit.ActionQueue.Count > 1 ? Unit.ActionQueue[1] : null;
        }
    }

    /// <summary>
    /// World position of the pitched child, so effects spawned here include the tile offset.
    /// </summary>
    public Vector3 OffsetPosition{ get { return m_transform_pitch != null ? m_transform_pitch.position : Position; } }

    /// <summary>
    /// Restores the captured shared materials so a pooled object does not keep preview or enemy
    /// materials into its next use.
    /// </summary>
    public override void return_to_pool()
    {
        base.return_to_pool();
        for (int i = 0; i < m_renderers.Length; ++i)
        {
            var renderer = m_renderers[i];
            renderer.sharedMaterials = m_materials_original[renderer];
        }
    }

    /// <summary>
    /// Multiplies by the speed modifier, so a frozen unit stays at 0 whatever global scale is
    /// passed, and a hasted unit at global scale 2 runs at 2.7.
    /// </summary>
    public override void set_time_scale(float time_scale, float ramp_duration = 0f)
    {
        base.set_time_scale(time_scale * m_anim_speed_modifier, ramp_duration);
    }

    /// <summary>
    /// Prepares a pooled object for its Unit. It picks the layer, clears the death flags, applies
    /// the tile offset and pitch, resets the animator, and reapplies existing status effects in
    /// spawning mode, so no screen darkening happens and a freeze takes hold at once.
    /// </summary>
    public override void spawn()
    {
        base.spawn();
        // While the spawn action is current the summon animation is expected to play, so the idle
        // state is not forced and the spawn layer is used.
        var is_spawning = CurrentAction is UnitActionSpawn;
        if (is_spawning && m_spawn_layer != LayerDefinitions.Units)
        {
            set_layer(m_spawn_layer);
        }
        else
        {
            set_layer(LayerDefinitions.Units);
        }
        m_will_deathrattle = false;
        WillDie = false;
        
        update_position_offset(get_spawn_position_offset(Unit.BoardPosition));
        if (m_transform_pitch != null)
        {
            m_transform_pitch.localRotation = Quaternion.AngleAxis(WorldObjectManager.UnitPitch + m_pitch_modifier, Vector3.right);
        }
        if (m_animator != null)
        {
            m_animator.speed = 1f;
            set_animation_parameter(ANIM_PARAM_NUM_TARGETS, 0);
            var idle_hash = AnimStateMachineIdle.STATE_HASHES[IdleAnimType.Normal];
            if (!is_spawning && m_animator.HasState(0, idle_hash))
            {
                m_animator.Play(idle_hash);
            }
        }
        // Status effects the unit already carries get their visuals back after pooling.
        for (int i = 0; i < Unit.StatusEffects.Count; ++i)
        {
            apply_status_effect(Unit.StatusEffects[i], true);
        }
    }

    /// <summary>
    /// During an attack, effects are placed at the attack's target tile rather than where the base
    /// class would put them; an invalid index yields null.
    /// </summary>
    public override VisualEffectBase spawn_visual_effect(int index)
    {
        var current_attack_action = CurrentAction as UnitActionAttack;
        if (current_attack_action == null)
        {
            return base.spawn_visual_effect(index);
        }

        if (!m_visual_effects.is_index_valid(index))
        {
            return null;
        }
        var world_position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(current_attack_action.TargetPosition);
        return m_visual_effects[index].spawn_effect(this, world_position);
    }

    public override void editor_validate()
    {
        for (var i = 0; i < m_visual_effects_impact.Count; ++i)
        {
        }
    }

    /// <summary>
    /// Called on the performer of an action to choose the impact effect shown on its target.
    /// Battlecry and deathrattle have their own types, and attacks try critical, then enraged, then
    /// normal. A missing entry falls through, so a critical hit from an enraged unit with no
    /// AttackCritical entry uses the enraged effect, and with neither it uses the normal one.
    /// </summary>
    public ResourceID get_impact_effect_id(UnitActionBase action)
    {
        if (action == null)
        {
            return null;
        }

        VisualEffecttImpactResourceID visual_effect = null;

        if (action is UnitActionBattlecry)
        {
            visual_effect = m_visual_effects_impact.Find(x => x.ImpactType == VisualEffectImpactType.Battlecry);
            if (visual_effect != null)
            {
                return visual_effect.get_resource_id(OwnerType);
            }
        }

        if (action is UnitActionDeathrattle)
        {
            visual_effect = m_visual_effects_impact.Find(x => x.ImpactType == VisualEffectImpactType.Deathrattle);
            if (visual_effect != null)
            {
                return visual_effect.get_resource_id(OwnerType);
            }
        }

        // A battlecry or deathrattle action with no matching entry also ends here, since it is not
        // an attack and returns null.
        var attack_action = action as UnitActionAttack;
        if (attack_action == null)
        {
            return null;
        }

        if (attack_action.IsCritical)
        {
            visual_effect = m_visual_effects_impact.Find(x => x.ImpactType == VisualEffectImpactType.AttackCritical);
            if (visual_effect != null)
            {
                return visual_effect.get_resource_id(OwnerType);
            }
        }

        if (Unit.IsEnraged)
        {
            visual_effect = m_visual_effects_impact.Find(x => x.ImpactType == VisualEffectImpactType.AttackEnraged);
            if (visual_effect != null)
            {
                return visual_effect.get_resource_id(OwnerType);
            }
        }

        visual_effect = m_visual_effects_impact.Find(x => x.ImpactType == VisualEffectImpactType.AttackNormal);
        return visual_effect != null ? visual_effect.get_resource_id(OwnerType) : null;
    }

    // AnimEventAttack
    public void launch_projectile()
    {
        var action = CurrentAction;
        if (action == null)
        {
            return;
        }

        var action_tower = action as UnitActionTowerAbility;
        if (action_tower != null)
        {
            action_tower.spawn_visuals();
            return;
        }

        // Extra animation events after every target is used do nothing.
        if (m_targets == null || m_targets.Count == 0)
        {
            return;
        }
        var target_position = m_targets.pop();
        set_animation_parameter(ANIM_PARAM_NUM_TARGETS, m_targets.Count);

        var resource_id = m_projectile_resource_id.get_resource_id(OwnerType);
        if (resource_id == null || !resource_id.IsValid)
        {
            perform_pending_event(target_position);
            return;
        }

        var world_object_projectile = MonoBehaviourSingleton<WorldObjectManager>.Instance.spawn_projectile<WorldObjectProjectileUnit>(resource_id);
        if (world_object_projectile == null)
        {
            perform_pending_event(target_position);
            return;
        }
        
        // Registered before launch so complete_current_action stays blocked until
        // on_projectile_target_reached_listener sees this projectile arrive.
        m_launched_projectiles.Add(world_object_projectile);

        // A projectile aimed at an occupied tile follows that unit's object; an empty tile is
        // targeted by position.
        var target_world_object = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(target_position);
        if (target_world_object != null)
        {
            world_object_projectile.launch(this, target_world_object);
        }
        else
        {
            world_object_projectile.launch(this, target_position);
        }
    }

    /// <summary>
    /// Applies the effects of one hit. Without an explicit tile it takes the next one from
    /// m_targets, and with neither it does nothing. Sub-events fire for the target tile and the
    /// unit's own tile, then the tiles flash, widened by a splash ability when the unit has one.
    /// </summary>
    public void perform_pending_event(IntVector2 target_position = null)
    {
        if (target_position == null && m_targets.Count == 0)
        {
            return;
        }

        var action = CurrentAction;
        if (action == null)
        {
            return;
        }

        if (target_position == null)
        {
            target_position = m_targets.pop();
            set_animation_parameter(ANIM_PARAM_NUM_TARGETS, m_targets.Count);
        }

        action.trigger_sub_events(target_position);
        action.trigger_sub_events(BoardPosition);

        if (m_tile_flash_type != VisualEffectTileFlashType.Invalid)
        {
            // Null when the unit has no splash ability; flash_tiles then receives null.
            var effect_splash = Unit.Abilities.FirstOrDefault(x => x is CardAbilityReferenceSplash) as CardAbilityReferenceSplash;
            MonoBehaviourSingleton<BoardManager>.Instance.flash_tiles(m_tile_flash_type, target_position, effect_splash, m_tile_flash_delay);
        }
    }

    /// <summary>
    /// Ignores repeated calls with the same value. Selecting a busy unit plays no tween now;
    /// complete_current_action scales it up once its queue empties, and
    /// on_unit_action_begin_listener deselects it visually when its last action begins.
    /// </summary>
    public void select(bool selected)
    {
        if (selected == IsSelected)
        {
            return;
        }
        IsSelected = selected;
        if (selected)
        {
            if (Unit.ActionQueue.Count == 0)
            {
                UIHelper.play_tween(m_tween_select);
            }
        }
        else
        {
            UIHelper.play_tween(m_tween_deselect);
        }
    }

    /// <summary>
    /// Hit-stop: the animation stops, and after pause_duration it returns to the global time scale,
    /// still multiplied by the speed modifier. The pause is passed on to the unit this one is
    /// attacking, and the chain goes on only while each target's own current action is an attack
    /// with a target unit.
    /// </summary>
    public void pause_animation(float pause_duration)
    {
        set_time_scale(0f);
        GameHelper.wait_to_call(this, () =>
        {
            set_time_scale(WorldObjectManager.TimeScale);
        }, pause_duration);

        var action_attack = CurrentAction as UnitActionAttack;
        if (action_attack == null || action_attack.TargetUnit == null)
        {
            return;
        }
        var world_object_unit = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(action_attack.TargetUnit);
        if (world_object_unit == null)
        {
            return;
        }

        world_object_unit.pause_animation(pause_duration);
    }

    /// <summary>
    /// Places a preview copy on board_position without a Unit. The preview is always forced to
    /// idle, uses the owner's preview material on every slot, and is sampled to the end of the
    /// select tween so it shows at selected scale.
    /// </summary>
    public void preview_spawn(IntVector2 board_position)
    {
        base.spawn();
        m_will_deathrattle = false;
        WillDie = false;

        update_position_offset(get_spawn_position_offset(board_position));
        if (m_transform_pitch != null)
        {
            m_transform_pitch.localRotation = Quaternion.AngleAxis(WorldObjectManager.UnitPitch + m_pitch_modifier, Vector3.right);
        }
        if (m_animator != null)
        {
            m_animator.speed = 1f;
            var idle_hash = AnimStateMachineIdle.STATE_HASHES[IdleAnimType.Normal];
            if (m_animator.HasState(0, idle_hash))
            {
                m_animator.Play(idle_hash);
            }
        }
        replace_materials(OwnerType == BattlePlayerType.Enemy ? WorldObjectManager.MaterialPreviewEnemy : WorldObjectManager.MaterialPreviewLocal);

        m_tween_select.Sample(1f, true);
    }

    /// <summary>
    /// Snaps the object back to its logical tile and drops all pending animation state. Each call
    /// to cancel must take the head action out of ActionQueue; otherwise the while loop never ends.
    /// </summary>
    public void reset_unit()
    {
        Position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(Unit.BoardPosition);
        m_queued_animation = null;

        m_targets.Clear();
        m_launched_projectiles.Clear();
        while (Unit.ActionQueue.Count > 0)
        {
            Unit.ActionQueue.first().cancel();
        }
    }

    /// <summary>
    /// Outside the sandbox a unit needs an owner, whose side becomes OwnerType. In the sandbox the
    /// existing OwnerType is kept.
    /// </summary>
    public void set_unit(UnitBase unit)
    {
        if (unit == null || (Bootstrapper.IsSandbox == false && unit.Owner == null))
        {
            return;
        }

        set_unit(unit, Bootstrapper.IsSandbox ? OwnerType : unit.Owner.BattlePlayerType);
    }

    /// <summary>
    /// Only a critical attack that is current gets the pause and flyoffs; any other call is
    /// ignored.
    /// </summary>
    public void trigger_critical_strike(float pause_duration)
    {
        var action = CurrentAction as UnitActionAttack;
        if (action == null || !action.IsCritical)
        {
            return;
        }
        pause_animation(pause_duration);
        action.trigger_flyoffs();
    }

    /// <summary>
    /// For lethal flinch damage (HPNew of 0 or less) the animation ramps to a stop and the damage
    /// action completes after m_death_delay. It calls complete directly, so the checks in
    /// complete_current_action do not apply. A pending deathrattle skips this, because that
    /// animation plays instead.
    /// </summary>
    public void trigger_death_sequence(float ramp_duration)
    {
        if (m_will_deathrattle)
        {
            return;
        }

        var current_action = CurrentAction;
        if (current_action == null || current_action.AnimationType != UnitAnimStateType.Flinch)
        {
            return;
        }
        
        var damaged_event = current_action as BattleEventDamage;
        if (damaged_event == null || damaged_event.HPNew > 0)
        {
            return;
        }

        set_time_scale(0f, ramp_duration);
        GameHelper.wait_to_call(
            this,
            current_action.complete,
            m_death_delay);        
    }

    /// <summary>
    /// Loops the move path endlessly without footprints. Duration is path length over move speed,
    /// so 4 path points at speed 2 take 2 seconds per pass. With no path or no speed it just snaps
    /// to the unit's tile.
    /// </summary>
    public void move_ghost(UnitActionMove action)
    {
        if (action.Path == null || m_move_speed <= 0f)
        {
            Position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(Unit.BoardPosition);
            return;
        }

        var move_duration = action.Path.Count / m_move_speed;
        StartCoroutine(move_ghost_coroutine(action, move_duration));
    }

    #region Virtual override methods

    /// <summary>
    /// Sum of the board-wide offset for the tile and this unit's own offset for the inverted tile
    /// index. A tile without its own entry adds Vector3.zero.
    /// </summary>
    override protected Vector3 get_spawn_position_offset(IntVector2 board_position)
    {
        var global_spawn_position_offset = MonoBehaviourSingleton<BoardManager>.Instance.get_unit_global_spawn_position_offset(board_position);

        board_position = MonoBehaviourSingleton<BoardManager>.Instance.convert_board_index_for_inversion(board_position);
        var pos_data = m_spawn_position_offsets.FirstOrDefault(x => x.BoardPosition == board_position);        
        return (pos_data != null ? pos_data.PositionOffset : Vector3.zero) + global_spawn_position_offset;
    }

    /// <summary>
    /// Only the pitched child moves, so Position keeps the exact tile centre.
    /// </summary>
    override protected void update_position_offset(Vector3 position)
    {
        if (m_transform_pitch != null)
        {
            m_transform_pitch.localPosition = position;
        }
    }

    /// <summary>
    /// All of these are static events that keep a reference to this object, so remove_listeners
    /// must undo exactly the same set.
    /// </summary>
    override protected void add_listeners()
    {
        base.add_listeners();
        AnimStateMachineUnit.on_anim_state_transition_event += on_anim_state_transition_listener;
        Battle.on_battle_over_event += on_battle_over_listener;
        Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
        UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
        UnitActionBase.on_unit_action_queue_event += on_unit_action_queue_listener;
        UnitActionBase.on_unit_action_trigger_event += on_unit_action_trigger_listener;
        UnitBase.on_unit_status_effect_removed_event += on_unit_status_effect_removed_listener;
        UnitBase.on_unit_force_sychronize_event += on_unit_force_sychronize_listener;
        WorldObjectProjectile.on_projectile_target_reached_event += on_projectile_target_reached_listener;
        on_unit_enter_tile_event += on_unit_enter_tile_listener;
    }

    override protected void remove_listeners()
    {
        base.remove_listeners();
        AnimStateMachineUnit.on_anim_state_transition_event -= on_anim_state_transition_listener;
        Battle.on_battle_over_event -= on_battle_over_listener;
        Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
        UnitActionBase.on_unit_action_begin_event -= on_unit_action_begin_listener;
        UnitActionBase.on_unit_action_queue_event -= on_unit_action_queue_listener;
        UnitActionBase.on_unit_action_trigger_event -= on_unit_action_trigger_listener;
        UnitBase.on_unit_status_effect_removed_event -= on_unit_status_effect_removed_listener;
        UnitBase.on_unit_force_sychronize_event -= on_unit_force_sychronize_listener;
        WorldObjectProjectile.on_projectile_target_reached_event -= on_projectile_target_reached_listener;
        on_unit_enter_tile_event -= on_unit_enter_tile_listener;
    }

    /// <summary>
    /// The originals are captured right after the visual loads and before any owner or preview
    /// material is applied. AnimEventAttack is added to the visual so animation events from that
    /// instance reach this object.
    /// </summary>
    override protected void load_visual_prefab()
    {
        base.load_visual_prefab();

        for (int i = 0; i < m_renderers.Length; ++i)
        {
            Renderer renderer = m_renderers[i];
            m_materials_original[renderer] = renderer.sharedMaterials;
        }

        // Add attack event listener
        if (m_current_visual != null)
        {
            var anim_event_attack = m_current_visual.AddComponent<AnimEventAttack>();
            anim_event_attack.WorldObject = this;
        }
    }

    /// <summary>
    /// Links each state machine behaviour the animator has back to this object, corrects the
    /// animation parameter cache, and starts blinking. Nothing is wired if the animator is missing.
    /// </summary>
    override protected void on_animator_ready()
    {
        base.on_animator_ready();
        if (m_animator == null)
        {
            return;
        }

        m_anim_state_machine_attack = m_animator.GetBehaviour<AnimStateMachineAttack>();
        if (m_anim_state_machine_attack != null)
        {
            m_anim_state_machine_attack.WorldObject = this;
        }
        m_anim_state_machine_flinch = m_animator.GetBehaviour<AnimStateMachineFlinch>();
        if (m_anim_state_machine_flinch != null)
        {
            m_anim_state_machine_flinch.WorldObject = this;
        }
        m_anim_state_machine_idle = m_animator.GetBehaviour<AnimStateMachineIdle>();
        if (m_anim_state_machine_idle != null)
        {
            m_anim_state_machine_idle.WorldObject = this;
        }
        m_anim_state_machine_unit = m_anim_state_machine as AnimStateMachineUnit;

        setup_animations();
        StartCoroutine(blink_coroutine());
    }

    /// <summary>
    /// Mirrors enemy units. When both owner materials are set, the slot whose original texture
    /// matches the local material gets the material for the current side.
    /// </summary>
    override protected void on_owner_changed()
    {
        base.on_owner_changed();
        Scale = m_owner_type == BattlePlayerType.Enemy ? ENEMY_SCALE : Vector3.one;

        if (m_material_local != null && m_material_enemy != null)
        {
            var mat = OwnerType == BattlePlayerType.Enemy ? m_material_enemy : m_material_local;
            replace_materials(mat, m_material_local);
        }
    }

    /// <summary>
    /// In the art sandbox an object placed by hand gets a unit created at the tile under its
    /// position.
    /// </summary>
    override protected void sandbox_spawn()
    {
        if (!ArtSandbox.IsInitialized)
        {
            return;
        }

        if (Unit == null)
        {
            var unit = MonoBehaviourSingleton<ArtSandbox>.Instance.UnitManager.sandbox_create_unit(MonoBehaviourSingleton<BoardManager>.Instance.world_to_board(Position));
            set_unit(unit, OwnerType);
        }
    }

    override protected void sandbox_despawn()
    {
        if (ArtSandbox.IsInitialized)
        {
            MonoBehaviourSingleton<ArtSandbox>.Instance.UnitManager.sandbox_despawn_unit(Unit);
        }
        Unit = null;
    }

    #endregion

    #region Status Effects

    /// <summary>
    /// Spawns the looping visual if none is live. Freezing on spawn and haste change the speed
    /// modifier and ramp the time scale. Freeze outside spawning is handled by begin_freeze
    /// instead. Screen darkening happens only outside spawning.
    /// </summary>
    private void add_status_effect(StatusEffectType status_effect_type, bool is_spawning)
    {
        if (!m_status_effect_visuals.ContainsKey(status_effect_type) || m_status_effect_visuals[status_effect_type] == null)
        {
            m_status_effect_visuals[status_effect_type] = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(status_effect_type, this, false);
        }

        if (m_animator != null)
        {
            if (status_effect_type == StatusEffectType.Freeze && is_spawning)
            {
                m_anim_speed_modifier = 0f;
                set_time_scale(WorldObjectManager.TimeScale, WorldObjectManager.FreezeRampDuration);
            }
            else if (status_effect_type == StatusEffectType.Haste)
            {
                m_anim_speed_modifier = HASTE_ANIM_SPEED;
                set_time_scale(WorldObjectManager.TimeScale, WorldObjectManager.HasteRampDuration);
            }
        }

        if (is_spawning)
        {
            return;
        }

        var visual_effect = m_status_effect_visuals[status_effect_type];
        if (visual_effect != null && visual_effect.DarkenScreen)
        {
            MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(visual_effect.LifeSpan, this);
        }
    }

    /// <summary>
    /// Stops the looping visual and remembers its outro time. The speed modifier is worked out
    /// again from what remains: removing Freeze gives haste speed if Haste is still present,
    /// otherwise 1, and removing Haste gives 0 if still frozen, otherwise 1. The removal effect
    /// then spawns after the outro, or at once if there is none.
    /// </summary>
    private void remove_status_effect(StatusEffectType status_effect_type)
    {
        var delay = 0f;
        if (m_status_effect_visuals.ContainsKey(status_effect_type) && m_status_effect_visuals[status_effect_type] != null)
        {
            delay = m_status_effect_visuals[status_effect_type].LoopOutroTime;
            m_status_effect_visuals[status_effect_type].stop();
            m_status_effect_visuals[status_effect_type] = null;
        }

        if (m_animator != null)
        {
            var ramp_duration = 0f;
            // Other effect types leave the modifier alone, and the time scale is set again with no
            // ramp.
            if (status_effect_type == StatusEffectType.Freeze)
            {
                m_anim_speed_modifier = Unit.StatusEffects.Contains(StatusEffectType.Haste) ? HASTE_ANIM_SPEED : 1f;
                ramp_duration = WorldObjectManager.UnfreezeRampDuration;
            }
            else if (status_effect_type == StatusEffectType.Haste)
            {
                m_anim_speed_modifier = Unit.IsFrozen ? 0f : 1f;
                ramp_duration = WorldObjectManager.HasteRampDuration;
            }
            set_time_scale(WorldObjectManager.TimeScale, ramp_duration);
        }

        if (delay > 0f)
        {
            GameHelper.wait_to_call(this, () =>
            {
                spawn_remove_status_visual_effect(status_effect_type);
            }, delay);
        }
        else
        {
            spawn_remove_status_visual_effect(status_effect_type);
        }
    }

    /// <summary>
    /// One-shot visual marking the end of a status effect.
    /// </summary>
    private void spawn_remove_status_visual_effect(StatusEffectType status_effect_type)
    {
        var visual_effect = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(status_effect_type, this);
        if (visual_effect != null && visual_effect.DarkenScreen)
        {
            MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(visual_effect.LifeSpan, this);
        }
    }

	#endregion

	#region Animation Action Events

    // on_unit_action_begin_listener
    private void begin_action<T>(int anim_trigger) where T : UnitActionBase
    {
        if (!check_current_action<T>())
        {
            return;
        }

        if (!has_animation_parameter(anim_trigger) || Unit.IsFrozen)
        {
            complete_current_action();
        }
    }

    // on_unit_action_begin_listener
    private void begin_attack()
    {
        if (!check_current_action<UnitActionAttack>())
        {
            return;
        }

        var action = CurrentAction as UnitActionAttack;
        if (action.TargetPosition == null)
        {
            complete_current_action();
            return;
        }

        if (!has_animation_parameter(ANIM_TRIGGER_ON_ATTACK) || Unit.IsFrozen)
        {
            complete_current_action();
        }
    }

    // on_unit_action_begin_listener
    private void begin_die()
    {
        if (!check_current_action<UnitActionDie>())
        {
            return;
        }

        if (m_effect_index_death == -2)
        {
            var visual_effect_type = OwnerType == BattlePlayerType.Enemy ? VisualEffectType.UnitDeath_Enemy : VisualEffectType.UnitDeath_Local;
            m_visual_effect_death = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(visual_effect_type, OffsetPosition);
        }
        else if (m_visual_effects.is_index_valid(m_effect_index_death))
        {
            m_visual_effect_death = m_visual_effects[m_effect_index_death].spawn_effect(this);
        }

        if (m_visual_effect_death == null)
        {
            complete_current_action();
            return;
        }

        if (m_visual_effect_death.DarkenScreen)
        {
            MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(m_visual_effect_death.LifeSpan, this);
        }

        if (m_current_visual != null)
        {
            GameHelper.wait_to_call(this, () =>
            {
                m_current_visual.SetActive(false);
            }, 0f);
        }
        GameHelper.wait_to_call(this, complete_current_action, m_visual_effect_death.LifeSpan);
    }

    // on_unit_action_begin_listener
    private void begin_damage()
    {
        if (!check_current_action<BattleEventDamage>())
        {
            return;
        }

        BattleEventDamage action = CurrentAction as BattleEventDamage;
        spawn_impact_effect(action);
        Unit.apply_damage(action);

        if (Unit.IsFrozen)
        {
            UIHelper.play_tween(m_tween_freeze_flinch);
            action.complete();
        }
        // NOTE: Complete flinch animation of the JSON indicates a null animation
        else if (action.AnimationType != UnitAnimStateType.Flinch || !has_animation_parameter(ANIM_TRIGGER_ON_FLINCH))
        {
            action.complete();
        }
    }

    // on_unit_action_begin_listener
    private void begin_enrage()
    {
        if (!check_current_action<UnitActionEnrage>())
        {
            return;
        }

        if (!WillDie && Unit.ActionQueue.Count(x => x is UnitActionEnrage) == 1)
        {
            set_animation_parameter(ANIM_PARAM_IS_ENRAGED, true);
            spawn_triggered_ability_effect();
        }
        complete_current_action();
    }

    // on_unit_action_begin_listener
    private void begin_freeze()
    {
        if (!check_current_action<UnitActionFreeze>())
        {
            return;
        }

        m_anim_speed_modifier = 0f;
        set_time_scale(WorldObjectManager.TimeScale, WorldObjectManager.FreezeRampDuration);
        GameHelper.wait_to_call(this, complete_current_action, WorldObjectManager.FreezeRampDuration);
    }

    // on_unit_action_begin_listener
    private void begin_heal()
    {
        if (!check_current_action<BattleEventHeal>())
        {
            return;
        }

        BattleEventHeal action = CurrentAction as BattleEventHeal;
        Unit.apply_heal(action);

        if (action.AnimationType == UnitAnimStateType.Null || Unit.IsFrozen)
        {
            complete_current_action();
        }
    }

    // on_unit_action_begin_listener
    private void begin_move()
    {
        if (!check_current_action<UnitActionMove>())
        {
            return;
        }

        var action = CurrentAction as UnitActionMove;

        if (action.Path == null || m_move_speed <= 0f)
        {
            Position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(Unit.BoardPosition);
            on_anim_complete<UnitActionMove>();
            return;
        }

        var move_duration = action.Path.Count / m_move_speed;
        StartCoroutine(move_coroutine(action, move_duration));
    }

    // on_unit_action_begin_listener
    private void begin_property_modification()
    {
        if (!check_current_action<BattleEventModifyProperty>())
        {
            return;
        }

        var action = CurrentAction as BattleEventModifyProperty;
        Unit.apply_property_modification(action);

        if (action.AnimationType == UnitAnimStateType.Null)
        {
            action.complete();
        }

        apply_status_effect(action.StatusEffectType, false);
    }

    /// <summary>
    /// AttackBuff and Disarm both show the sign of AttackDamageBonus and never show together: a
    /// bonus of -2 shows Disarm, and 0 shows neither. Freeze adds its own visual and removes every
    /// other live visual except Shield. Shield always shows. Other effects and the attack visuals
    /// are skipped while frozen, and are reapplied when the freeze is removed.
    /// </summary>
    private void apply_status_effect(StatusEffectType status_effect_type, bool is_spawning)
    {
        switch (status_effect_type)
        {
            case StatusEffectType.AttackBuff:
            case StatusEffectType.Disarm:
                if (Unit.IsFrozen)
                {
                    break;
                }
                if (Unit.AttackDamageBonus > 0)
                {
                    add_status_effect(StatusEffectType.AttackBuff, is_spawning);
                    remove_status_effect(StatusEffectType.Disarm);
                }
                else if (Unit.AttackDamageBonus < 0)
                {
                    remove_status_effect(StatusEffectType.AttackBuff);
                    add_status_effect(StatusEffectType.Disarm, is_spawning);
                }
                else
                {
                    remove_status_effect(StatusEffectType.AttackBuff);
                    remove_status_effect(StatusEffectType.Disarm);
                }
                break;
            case StatusEffectType.Freeze:
                add_status_effect(status_effect_type, is_spawning);
                // Types are gathered first, so the dictionary is not changed while it is being
                // enumerated.
                var status_effect_types = new List<StatusEffectType>(2);
                foreach (var status_effect_visual in m_status_effect_visuals)
                {
                    if (status_effect_visual.Value != null &&
                        status_effect_visual.Key != StatusEffectType.Shield &&
                        status_effect_visual.Key != StatusEffectType.Freeze)
                    {
                        status_effect_types.Add(status_effect_visual.Key);
                    }
                }
                for (int i = 0; i < status_effect_types.Count; ++i)
                {
                    remove_status_effect(status_effect_types[i]);
                }
                break;
            case StatusEffectType.Shield:
                add_status_effect(status_effect_type, is_spawning);
                break;
            default:
                if (!Unit.IsFrozen)
                {
                    add_status_effect(status_effect_type, is_spawning);
                }
                break;
        }
    }

    // on_unit_action_begin_listener
    private void begin_spawn()
    {
        if (m_effect_index_summon == -2)
        {
            var visual_effect_type = OwnerType == BattlePlayerType.Enemy ? VisualEffectType.UnitSummon_Enemy : VisualEffectType.UnitSummon_Local;
            var visual_effect = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(visual_effect_type, OffsetPosition);
            if (visual_effect != null && visual_effect.DarkenScreen)
            {
                MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(visual_effect.LifeSpan, this);
            }
        }
        else if (m_visual_effects.is_index_valid(m_effect_index_summon))
        {
            m_visual_effects[m_effect_index_summon].spawn_effect(this);
        }
    }

	#endregion

    private bool check_current_action<T>() where T : UnitActionBase
    {
        if (!(CurrentAction is T))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Refuses to finish while projectiles are still flying, and while the animator is running in
    /// the state that belongs to the current action, because that state's exit will call again. A
    /// missing action only resets the targets. After completion a selected unit with an empty queue
    /// scales back up.
    /// </summary>
    private void complete_current_action()
    {
        if (m_launched_projectiles.Count > 0)
        {
            return;
        }

        var current_action = CurrentAction;
        if (current_action == null)
        {
            m_targets.Clear();
            set_animation_parameter(ANIM_PARAM_NUM_TARGETS, 0);
            return;
        }

        if (m_anim_state_machine_unit != null &&
            current_action.AnimationType != UnitAnimStateType.Null &&
            m_anim_state_machine_unit.CurrentState == current_action.AnimationType &&
            m_animator.speed > 0f)
        {
            return;
        }
        m_targets.Clear();
        set_animation_parameter(ANIM_PARAM_NUM_TARGETS, 0);

        if (current_action != null)
        {
            current_action.complete();
        }

        if (IsSelected && Unit.ActionQueue.Count == 0)
        {
            scale(m_tween_select.to, m_tween_select.duration);
        }
    }

    /// <summary>
    /// Sets the animator trigger for an action so its animation is ready. The action must be the
    /// current one, or the next one after an active current. Only one queued animation is allowed
    /// at a time, a second consecutive move is not queued, and nothing is queued while frozen. The
    /// action is recorded only when the trigger or parameter was actually set.
    /// </summary>
    private void queue_animation(UnitActionBase action)
    {
        if (action == null || m_queued_animation != null)
        {
            return;
        }

        var current_action = CurrentAction;
        var next_action = NextAction;

        if (current_action == null && next_action == null)
        {
            return;
        }
        else if (action != current_action)
        {
            if (current_action == null || action != next_action)
            {
                return;
            }
            else if (current_action is UnitActionMove && action is UnitActionMove)
            {
                return; // Add only one move sequence during a turn, subsequent action set the target
            }
        }

        if (Unit.IsFrozen)
        {
            return;
        }
        
        bool queue = false;
        if (action is UnitActionAttack)
        {
            queue = queue_attack(action as UnitActionAttack);
        }
        else if (action is UnitActionBattlecry)
        {
            queue = set_animation_trigger(ANIM_TRIGGER_ON_BATTLECRY);
        }
        else if (action is UnitActionDeathrattle)
        {
            queue = set_animation_trigger(ANIM_TRIGGER_ON_DEATHRATTLE);
        }
        else if (m_will_deathrattle && action is UnitActionDie)
        {
            // The recorded action becomes the queued deathrattle, so its AnimationType matches the
            // state the animator enters and clears m_queued_animation.
            action = Unit.ActionQueue.Find(x => x is UnitActionDeathrattle);
            queue = set_animation_trigger(ANIM_TRIGGER_ON_DEATHRATTLE);
        }
        else if (action is UnitActionMove)
        {
            queue = set_animation_parameter(ANIM_PARAM_IS_MOVING, true);
        }
        else if (action is UnitActionTaunt)
        {
            queue = set_animation_trigger(ANIM_TRIGGER_ON_TAUNT);
        }
        else if (action is BattleEventTargeted)
        {
            var targeted_event = action as BattleEventTargeted;
            // Targeted events without a flinch animation leave queue false and are not recorded.
            if (targeted_event.AnimationType == UnitAnimStateType.Flinch)
            {
                queue = queue_flinch();
            }
        }

        if (queue)
        {
            m_queued_animation = action;
        }
    }

    /// <summary>
    /// Gives the attack state machine the turn from the unit's default facing toward the target
    /// tile, inverted for enemy-owned units, whose scale is mirrored by ENEMY_SCALE.
    /// </summary>
    private bool queue_attack(UnitActionAttack action)
    {
        if (m_anim_state_machine_attack != null)
        {
            var from = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(action.Position);
            var to = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(action.TargetPosition);
            var direction = to - from;
            var rotation_target = Quaternion.FromToRotation(BoardManager.get_vector(m_direction_default), direction);
            if (OwnerType == BattlePlayerType.Enemy)
            {
                rotation_target = Quaternion.Inverse(rotation_target);
            }
            m_anim_state_machine_attack.add_rotation_target(rotation_target);
        }

        return set_animation_trigger(ANIM_TRIGGER_ON_ATTACK);
    }

    /// <summary>
    /// A unit already flinching restarts the flinch state from its start instead of waiting for a
    /// trigger, and this always counts as queued.
    /// </summary>
    private bool queue_flinch()
    {
        if (m_anim_state_machine_unit != null && m_anim_state_machine_unit.CurrentState == UnitAnimStateType.Flinch)
        {
            m_animator.Play(m_anim_state_machine_unit.CurrentStateHash, 0, 0f);
            return true;
        }
        return set_animation_trigger(ANIM_TRIGGER_ON_FLINCH);
    }

    /// <summary>
    /// With no mat_old every slot of each renderer gets mat_new. Otherwise only the first original
    /// slot whose texture matches mat_old is replaced. Renderers without captured originals are
    /// skipped.
    /// </summary>
    private void replace_materials(Material mat_new, Material mat_old = null)
    {
        for (int i = 0; i < m_renderers.Length; ++i)
        {
            replace_materials(m_renderers[i], mat_new, mat_old);
        }
    }

    private void replace_materials(Renderer renderer, Material mat_new, Material mat_old)
    {
        Material[] materials_original = null;
        if (!m_materials_original.TryGetValue(renderer, out materials_original))
        {
            return;
        }
        Material[] materials_new = null;

        // Each call starts again from the captured originals, so applying one material after
        // another never leaves a mix.
        if (mat_old == null)
        {
            materials_new = new Material[materials_original.Length];

            for (int i = 0; i < materials_new.Length; ++i)
            {
                materials_new[i] = mat_new;
            }
        }
        else
        {
            materials_new = materials_original.Clone() as Material[];
            int index = Array.FindIndex(materials_original, x => x != null && x.mainTexture == mat_old.mainTexture);
            if (materials_new.is_index_valid(index))
            {
                materials_new[index] = mat_new;
            }
        }

        renderer.sharedMaterials = materials_new;
    }

    /// <summary>
    /// Sets the owner before Position so on_owner_changed sees the new unit.
    /// </summary>
    private void set_unit(UnitBase unit, BattlePlayerType owner_type)
    {
        Unit = unit;
        OwnerType = owner_type;
        Position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(Unit.BoardPosition);
    }

    /// <summary>
    /// An animator parameter may exist without a matching state. These entries are narrowed to
    /// whether the state machine really has each animation, so begin_action and queue_animation
    /// treat a missing animation as none.
    /// </summary>
    private void setup_animations()
    {
        if (m_anim_state_machine_unit == null)
        {
            return;
        }

        if (has_animation_parameter(ANIM_TRIGGER_ON_BATTLECRY))
        {
            m_has_anim_param[ANIM_TRIGGER_ON_BATTLECRY] = m_anim_state_machine_unit.HasBattlecry;
        }

        if (has_animation_parameter(ANIM_TRIGGER_ON_CELEBRATE))
        {
            m_has_anim_param[ANIM_TRIGGER_ON_CELEBRATE] = m_anim_state_machine_unit.HasCelebrate;
        }

        if (has_animation_parameter(ANIM_TRIGGER_ON_DEATHRATTLE))
        {
            m_has_anim_param[ANIM_TRIGGER_ON_DEATHRATTLE] = m_anim_state_machine_unit.HasDeathrattle;
        }

        if (has_animation_parameter(ANIM_TRIGGER_ON_TAUNT))
        {
            m_has_anim_param[ANIM_TRIGGER_ON_TAUNT] = m_anim_state_machine_unit.HasTaunt;
        }
    }

    /// <summary>
    /// Asks the performer's world object which impact effect fits the action that caused this
    /// event, and spawns it at this unit's Impact attach point. Darkening is applied both for this
    /// unit and at that point. Any missing link along the way means no effect.
    /// </summary>
    private void spawn_impact_effect(BattleEventTargeted targeted_event)
    {
        if (targeted_event == null || targeted_event.PerformerUnit == null)
        {
            return;
        }

        var target_world_object = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(targeted_event.PerformerUnit);
        if (target_world_object == null)
        {
            return;
        }

        var action = targeted_event.find_source_unit_action();
        if (action == null)
        {
            return;
        }
        var attach_point = get_attach_point(AttachPointType.Impact);
        var impact_effect_id = target_world_object.get_impact_effect_id(action);
        if (impact_effect_id == null)
        {
            return;
        }

        // Play effect on impact
        var impact_effect = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(impact_effect_id, attach_point.Position);
        if (impact_effect != null && impact_effect.DarkenScreen)
        {
            MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(impact_effect.LifeSpan, this);
            MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen_at_world_position(impact_effect.LifeSpan, attach_point.Position);
        }
    }

    /// <summary>
    /// Generic burst at the pitched position, used when enrage takes effect.
    /// </summary>
    private void spawn_triggered_ability_effect()
    {
        var visual_effect = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(VisualEffectType.UnitTriggeredAbility, OffsetPosition);
        if (visual_effect != null && visual_effect.DarkenScreen)
        {
            MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(visual_effect.LifeSpan, this);
        }
    }

    #region Coroutines

    /// <summary>
    /// Waits a random time between the min and max bounds, and blinks only if the unit is idle
    /// then, so blinks never cut into other animations. It loops until the coroutine is stopped.
    /// </summary>
    private IEnumerator blink_coroutine()
    {
        if (m_anim_state_machine_unit == null ||m_blink_delay_max <= 0f || has_animation_parameter(ANIM_TRIGGER_ON_BLINK) == false)
        {
            yield break;
        }

        while (true)
        {
            var delay = UnityEngine.Random.Range(m_blink_delay_min, m_blink_delay_max);
            yield return new WaitForSeconds(delay);
            if (m_anim_state_machine_unit.CurrentState == UnitAnimStateType.Idle)
            {
                set_animation_trigger(ANIM_TRIGGER_ON_BLINK);
            }
        }
    }

    /// <summary>
    /// Turns the tile path into world points and per-tile offsets, turns toward the first segment,
    /// and waits for the Move state. It then advances Progress by deltaTime over the duration along
    /// a bezier through the points and raises on_unit_enter_tile_event on each segment change.
    /// Finally it snaps to the end, faces the unit's direction and clears is_moving.
    /// </summary>
    private IEnumerator move_coroutine(UnitActionMove action, float move_duration, bool leave_footprints = true)
    {
        // Invalid input completes the move at once instead of animating.
        if (move_duration <= 0f || action == null || action.Path == null || action.Path.Count == 0)
        {
            on_anim_complete<UnitActionMove>();
            yield break;
        }

        var path = new Vector3[action.Path.Count];
        var position_offsets = new Vector3[action.Path.Count];
        for (int i = 0; i < action.Path.Count; ++i)
        {
            path[i] = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(action.Path[i]);
            position_offsets[i] = get_spawn_position_offset(action.Path[i]);            
        }

        var direction = path[1] - path[0];
        var rotation_target = get_rotation(direction);
        var offset_start = position_offsets.first();
        var offset_end = position_offsets.last();
        yield return face_direction(rotation_target, get_rotation_duration(rotation_target));
        yield return new WaitUntil(() => { return m_anim_state_machine_unit.CurrentState == UnitAnimStateType.Move; });

        var position = Position;
        // Progress rate per second: a 2 second move adds 0.5 per second, about 0.0083 per frame at
        // 60 fps.
        var dt = 1f / (move_duration > 0f ? move_duration : 1f);
        action.Progress = 0f;

        // spawn walk effect
        var arena = Bootstrapper.IsSandbox ? FindObjectOfType(typeof(WorldObjectArena)) as WorldObjectArena : MonoBehaviourSingleton<ArenaManager>.Instance.CurrentArena;
        var step_size = leave_footprints ? m_step_size : UnitStepSize.None;
        VisualEffectBase fx_step = null;
        if (arena != null)
        {
            ResourceID fx_step_resource_id = null;
            switch (step_size)
            {
                case UnitStepSize.Small: fx_step_resource_id = arena.UnitStepSmall; break;
                case UnitStepSize.Large: fx_step_resource_id = arena.UnitStepLarge; break;
            }
            if (fx_step_resource_id != null)
            {
                fx_step = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(fx_step_resource_id, get_attach_point(AttachPointType.Feet));
            }
        }

        var segment = 0;
        do
        {
            var prev_segment = segment;
            segment = path.bezier_evaluate(action.Progress, out position, out direction);
            // The tile offset is blended from the first tile's offset to the last one's over the
            // whole path, not per tile.
            update_position_offset(Vector3.Lerp(offset_start, offset_end, action.Progress));
            Position = position;
            LocalRotation = get_rotation(direction);
            // Clamped so the loop ends with Progress at exactly 1.
            action.Progress = Mathf.Clamp01(action.Progress + Time.deltaTime * dt);

            if (prev_segment != segment && on_unit_enter_tile_event != null)
            {
                on_unit_enter_tile_event(this, action.Path[prev_segment], action.Path[segment]);
            }

            yield return null;
        }
        while (action.Progress < 1f);

        if (fx_step != null)
        {
            fx_step.stop();
        }

        // Final snap to the exact end point, since the last frame may have sampled just before
        // Progress reached 1.
        path.bezier_evaluate(1f, out position, out direction);
        update_position_offset(offset_end);
        Position = position;
        LocalRotation = get_rotation(direction);
        rotation_target = get_rotation(Direction);
        if (LocalRotation != rotation_target)
        {
            face_direction(Direction, get_rotation_duration(rotation_target));
        }

        set_animation_parameter(ANIM_PARAM_IS_MOVING, false);
    }

    /// <summary>
    /// Restarts the move each time move_coroutine finishes, setting is_moving again because each
    /// pass clears it at the end.
    /// </summary>
    private IEnumerator move_ghost_coroutine(UnitActionMove action, float move_duration)
    {
        while (true)
        {
            set_animation_parameter(ANIM_PARAM_IS_MOVING, true);
                yield return move_coroutine(action, move_duration, false);
        }
    }
    
	#endregion

	#region Listeners

    /// <summary>
    /// A flinch state ending completes the current targeted event only if it carried a flinch
    /// animation.
    /// </summary>
    private void on_anim_flinch_complete()
    {
        if (!(CurrentAction is BattleEventTargeted))
        {
            return;
        }

        var targeted_event = CurrentAction as BattleEventTargeted;
        if (targeted_event.AnimationType == UnitAnimStateType.Flinch)
        {
            targeted_event.complete();
        }
    }

    /// <summary>
    /// Leaving the summon state always restores the Units layer, and it completes the spawn only
    /// when a spawn is current.
    /// </summary>
    private void on_anim_summon_complete()
    {
        if (m_spawn_layer != LayerDefinitions.Units)
        {
            set_layer(LayerDefinitions.Units);
        }

        if (CurrentAction is UnitActionSpawn)
        {
            complete_current_action();
        }
    }

    private void on_anim_taunt_complete()
    {
        if (CurrentAction is UnitActionTaunt)
        {
            complete_current_action();
        }
    }

    /// <summary>
    /// Completes the current action if it is of type T. When an attack ends and the new current
    /// action is damage that this unit dealt, that damage completes too, because
    /// on_unit_action_begin_listener already applied it and no flinch plays for it.
    /// </summary>
    private void on_anim_complete<T>() where T : UnitActionBase
    {
        if (!check_current_action<T>())
        {
            return;
        }

        var current_action = CurrentAction;
        if (m_queued_animation == CurrentAction)
        {
            m_queued_animation = null;
        }
        complete_current_action();

        var next_action = CurrentAction;
        if (current_action is UnitActionAttack && next_action is BattleEventDamage)
        {
            var damaged_event = next_action as BattleEventDamage;
            if (damaged_event.PerformerUnit == Unit)
            {
                damaged_event.complete();                
            }
        }
    }

    /// <summary>
    /// Reacts to this unit's animator changing state: the state that ended completes its action,
    /// entering the queued action's state clears the queue slot, and the next action gets queued
    /// unless the new state is Attack or the next action is damage. Sounds bound to the two states
    /// are then stopped or played.
    /// </summary>
    private void on_anim_state_transition_listener(AnimStateMachineUnit state_machine, UnitAnimStateType prev_state, UnitAnimStateType new_state)
    {
        // Runs before the filter below, because the event is static and shared by every unit's
        // state machine.
        init_animator();
        if (state_machine != m_anim_state_machine_unit)
        {
            return;
        }

        switch (prev_state)
        {
            case UnitAnimStateType.Attack:
                on_anim_complete<UnitActionAttack>();
                break;
            case UnitAnimStateType.Battlecry:
                on_anim_complete<UnitActionBattlecry>();
                break;
            case UnitAnimStateType.Deathrattle:
                on_anim_complete<UnitActionDeathrattle>();
                break;
            case UnitAnimStateType.Flinch:
                on_anim_flinch_complete();
                break;
            case UnitAnimStateType.Move:
                on_anim_complete<UnitActionMove>();
                break;
            case UnitAnimStateType.Summon:
                on_anim_summon_complete();
                break;
            case UnitAnimStateType.Taunt:
                on_anim_taunt_complete();
                break;
        }

        if (m_queued_animation != null && m_queued_animation.AnimationType == new_state)
        {
            m_queued_animation = null;
        }

        var next_action = NextAction;
        if (new_state != UnitAnimStateType.Attack && next_action != null && !(next_action is BattleEventDamage))
        {
            queue_animation(next_action);
        }

        foreach (var entry in m_animation_sounds)
        {
            // Stop Looping Sound
            if (prev_state != UnitAnimStateType.Null && entry.m_state == prev_state)
            {
                if (entry.m_trigger_state == UnitAnimTriggerType.OnStateEnter && entry.m_sound.IsLooping)
                {
                    MonoBehaviourSingleton<SoundManager>.Instance.stop_sound(entry.m_sound);
                }
                else if (entry.m_trigger_state == UnitAnimTriggerType.OnStateExit)
                {
                    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(entry.m_sound);
                }
            }

            // Play Sound
            if (new_state != UnitAnimStateType.Null && entry.m_state == new_state && entry.m_trigger_state == UnitAnimTriggerType.OnStateEnter)
            {
                MonoBehaviourSingleton<SoundManager>.Instance.play_sound(entry.m_sound);
            }
        }
    }

    /// <summary>
    /// Towers are left alone. Winners play celebrate. Losers get damage equal to their current HP
    /// queued, with the deathrattle flag cleared so the lethal flinch can run
    /// trigger_death_sequence.
    /// </summary>
    private void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
    {
        if (winner == null || Unit.UnitType == UnitType.Tower)
        {
            return;
        }

        bool has_won = winner.BattlePlayerType == OwnerType;
        if (has_won)
        {
            set_animation_trigger(ANIM_TRIGGER_ON_CELEBRATE);
        }
        else
        {
            m_will_deathrattle = false;
            battle.ActionManager.enqueue_event(new BattleEventDamage(Unit, Unit.CurrentHP, DamageType.Basic), true);
        }
    }

    /// <summary>
    /// A unit whose object stands on a different tile from its logical position at turn start is
    /// snapped back and its queue cleared.
    /// </summary>
    private void on_battle_turn_begin_listener(Battle battle)
    {
        var board_position = MonoBehaviourSingleton<BoardManager>.Instance.world_to_board(Position);
        if (Unit.BoardPosition != board_position)
        {
            reset_unit();
        }
    }

    /// <summary>
    /// Ignores projectiles that this unit did not launch. Each arrival applies one hit, and the
    /// last one lets the action complete.
    /// </summary>
    private void on_projectile_target_reached_listener(WorldObjectProjectile projectile)
    {
        var projectile_unit = projectile as WorldObjectProjectileUnit;
        if (projectile_unit == null)
        {
            return;
        }

        if (!m_launched_projectiles.Remove(projectile_unit))
        {
            return;
        }
        perform_pending_event(projectile.Target);

        if (m_launched_projectiles.Count == 0)
        {            
            complete_current_action();
        }
    }

    /// <summary>
    /// Reacts to an action of this unit starting. Damage from this unit's own current attack is
    /// applied at once and left for on_anim_complete. Other actions proceed only if current:
    /// targets are filled, the animation is queued, the unit is visually deselected when this is
    /// its last action, and the matching begin handler runs.
    /// </summary>
    private void on_unit_action_begin_listener(UnitActionBase action)
    {
        if (action == null)
        {
            return;
        }

        if (Unit == null || Unit != action.Unit)
        {
            return;
        }
        var current_action = CurrentAction;

        if (current_action is UnitActionAttack && action is BattleEventDamage)
        {
            var damaged = action as BattleEventDamage;
            if (damaged.PerformerUnit == Unit)
            {
                Unit.apply_damage(damaged);
                return;
            }
        }

        if (current_action != action)
        {
            return;
        }

        action.get_target_tiles(ref m_targets);
        set_animation_parameter(ANIM_PARAM_NUM_TARGETS, m_targets.Count);

        queue_animation(action);

        if (IsSelected && Unit.ActionQueue.Count == 1)
        {
            UIHelper.play_tween(m_tween_deselect);
        }

        if (action is UnitActionAttack)
        {
            begin_attack();
        }
        else if (action is UnitActionBattlecry)
        {
            begin_action<UnitActionBattlecry>(ANIM_TRIGGER_ON_BATTLECRY);
        }
        else if (action is UnitActionDeathrattle)
        {
            begin_action<UnitActionDeathrattle>(ANIM_TRIGGER_ON_DEATHRATTLE);
        }
        else if (action is UnitActionDie)
        {
            begin_die();
        }
        else if (action is UnitActionEnrage)
        {
            begin_enrage();
        }
        else if (action is UnitActionMove)
        {
            begin_move();
        }
        else if (action is UnitActionTaunt)
        {
            // Completes at once unless the animator is already in the taunt's state, in which case
            // on_anim_taunt_complete finishes it when the state ends.
            complete_current_action();
        }
        else if (action is UnitActionSpawn)
        {
            // The spawn tile comes from the action itself, since the object may not yet sit where
            // the unit will appear.
            Position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(action.Position);
            update_position_offset(get_spawn_position_offset(action.Position));
            begin_spawn();
        }
        else if (action is BattleEventDamage)
        {
            begin_damage();
        }
        else if (action is UnitActionFreeze)
        {
            begin_freeze();
        }
        else if (action is BattleEventHeal)
        {
            begin_heal();
        }
        else if (action is BattleEventModifyProperty)
        {
            begin_property_modification();
        }
        else if (action is UnitActionCriticalStrike)
        {
            // NOTE: Nothing to do other than pausing the animation and playing vfx.
        }
    }

    /// <summary>
    /// Records pending deathrattle and death, then tries to queue the animation early. Damage is
    /// not queued here; its flinch is queued when it becomes next or begins.
    /// </summary>
    private void on_unit_action_queue_listener(UnitActionBase action)
    {
        if (action == null || action.Unit != Unit)
        {
            return;
        }

        if (action is UnitActionDeathrattle)
        {
            m_will_deathrattle = true;
        }
        else if (action is UnitActionDie)
        {
            WillDie = true;
        }
        else if (action is BattleEventDamage)
        {
            return; // Don't queue damage directly, unless it's attack damage
        }

        queue_animation(action);
    }

    /// <summary>
    /// A triggered action gets the same early queuing as a newly queued one.
    /// </summary>
    private void on_unit_action_trigger_listener(UnitActionBase action)
    {
        if (action == null || action.Unit != Unit)
        {
            return;
        }
        queue_animation(action);
    }

    /// <summary>
    /// Freeze suppressed other status visuals, so when it ends every remaining effect except
    /// Shield, which freeze kept, is applied again.
    /// </summary>
    private void on_unit_status_effect_removed_listener(UnitBase unit, StatusEffectType status_effect_type)
    {
        if (Unit == unit)
        {
            remove_status_effect(status_effect_type);
            if (status_effect_type == StatusEffectType.Freeze)
            {
                for (int i = 0; i < Unit.StatusEffects.Count; ++i)
                {
                    var se = Unit.StatusEffects[i];
                    if (se != StatusEffectType.Freeze && se != StatusEffectType.Shield)
                    {
                        apply_status_effect(se, false);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Another unit moving through this unit's tile fades this one to the pass-through amount on
    /// entry, and back to fully opaque when it leaves.
    /// </summary>
    private void on_unit_enter_tile_listener(WorldObjectUnit world_object_unit, IntVector2 prev_tile, IntVector2 new_tile)
    {
        if (this == world_object_unit)
        {
            return;
        }

        if (Unit.BoardPosition == prev_tile)
        {
            fade(1f, WorldObjectManager.FadeDuration);
        }
        else if (Unit.BoardPosition == new_tile)
        {
            fade(WorldObjectManager.FadeAmountPassThrough, WorldObjectManager.FadeDuration);
        }
    }

    /// <summary>
    /// A forced sync for this unit drops all animation state and pending actions through
    /// reset_unit.
    /// </summary>
    private void on_unit_force_sychronize_listener(UnitBase unit)
    {
        if (Unit != unit)
        {
            return;
        }
        reset_unit();
    }

	#endregion
}
