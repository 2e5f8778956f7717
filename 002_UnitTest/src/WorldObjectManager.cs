using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This manager is used to display whatever is happening on the game board visually, such as spawning Units when they are deployed,
/// animating Unit action queues (play, move, and attack), and tracking and modifying the progression of time throughout the game.
/// 
/// IT DOES NOT allow for projecting the FUTURE state of the board... to clarify, it shows what IS HAPPENING right now, but does not provide any sort
/// of way to reliably predict the future outcome of the current state of the game.
/// </summary>
public class WorldObjectManager : MonoBehaviourSingleton<WorldObjectManager>
{
    /// <summary>
    /// Scale applied to every spawned world object's animation and movement; 1 is normal speed, and
    /// the projectiles multiply their per-frame step by it.
    /// </summary>
    public static float TimeScale { get; private set; }
    
    // PUBLIC INSPECTOR VARIABLES
    public static float FadeAmountPassThrough { get { return Instance.m_fade_amount_pass_through; } }
    public static float FadeDuration { get { return Instance.m_fade_duration; } }
    public static float FreezeRampDuration { get { return Instance.m_freeze_ramp_duration; } }
    public static float HasteRampDuration { get { return Instance.m_haste_ramp_duration; } }
    public static Material MaterialPreviewEnemy { get { return Instance.m_material_preview_enemy; } }
    public static Material MaterialPreviewLocal { get { return Instance.m_material_preview_local; } }
    public static float UnfreezeRampDuration { get { return Instance.m_unfreeze_ramp_duration; } }
    public static float UnitPitch { get { return Instance.m_unit_pitch; } }
    public static ResourceID FallbackTowerResourceID { get { return Instance.m_fallback_tower_resource_id; } }
    public static ResourceID FallbackUnitResourceID { get { return Instance.m_fallback_unit_resource_id; } }

    [SerializeField] private float m_fade_amount_pass_through = 0.5f;
    [SerializeField] private float m_fade_duration;
    [SerializeField] private float m_freeze_ramp_duration;
    [SerializeField] private float m_unfreeze_ramp_duration;
    [SerializeField] private float m_haste_ramp_duration;
    [SerializeField] private Material m_material_preview_enemy;
    [SerializeField] private Material m_material_preview_local;
    [SerializeField] private Transform m_temp_object_container;
    [SerializeField] private float m_tower_destroyed_time_scale = 0.33f;
    [SerializeField] private float m_unit_pitch;

    [SerializeField] private ResourceID m_fallback_tower_resource_id;
    [SerializeField] private ResourceID m_fallback_unit_resource_id;

    [SerializeField] private List<TimeScaleDefinition> m_time_scale_definitions;

    // PRIVATE OBJECT VARIABLES
    
    private TimeScaleDefinition m_active_time_scale;
    /// <summary>
    /// Keyed by unit InstanceID, so a second preview for the same unit overwrites the entry, while
    /// the old object stays in m_spawned_objects until it is pooled.
    /// </summary>
    private Dictionary<int, WorldObjectUnit> m_preview_units = new Dictionary<int, WorldObjectUnit>(4);
    private List<WorldObjectBase> m_spawned_objects = new List<WorldObjectBase>(100);
    private Coroutine m_coroutine_time_scale;
    /// <summary>
    /// Keyed by unit InstanceID; this holds only live units, and dead ones are removed here before
    /// their delayed pooling runs.
    /// </summary>
    private Dictionary<int, WorldObjectUnit> m_units = new Dictionary<int, WorldObjectUnit>(35);

    // PUBLIC INTERFACE

    public void clear_preview()
    {
        // During the first-battle tutorial the forced-move ghost must stay up, so ordinary preview
        // clears are ignored and only the tutorial listeners clear it.
        if (should_show_tutorial_move_ghost()) return;
        
        clear_preview_internal();
    }

    private void clear_preview_internal()
    {
        foreach (KeyValuePair<int, WorldObjectUnit> kvp in m_preview_units)
        {
            pool_world_object(kvp.Value);
        }

        m_preview_units.Clear();
    }

    /// <summary>
    /// A negative duration means use the inspector fade duration; units fade to zero alpha and are
    /// pooled only once the fade has had time to finish.
    /// </summary>
    public void fade_units(float duration = -1)
    {
        if (duration < 0)
        {
            duration = m_fade_duration;
        }

        foreach (KeyValuePair<int, WorldObjectUnit> kvp in m_units)
        {
            kvp.Value.fade(0f, duration);
        }

        // Pooling waits for the fade, otherwise units would vanish at full opacity.
        this.wait_to_call(pool_all_units, duration, false);
    }

    // Gets the world object associated with the unit on the given board position
    public WorldObjectUnit get_world_object(IntVector2 board_position)
    {
        // The art sandbox has no running battle, so units come from its own UnitManager.
        UnitManager manager = Bootstrapper.IsSandbox ?  MonoBehaviourSingleton<ArtSandbox>.Instance.UnitManager : Main.BattleManager.Battle.UnitManager;
        if (manager == null) return null;
        
        UnitBase unit = manager.get_unit(board_position);
        return get_world_object(unit);
    }

    // Gets the world object associated with the unit id
    public WorldObjectUnit get_world_object(UnitBase unit)
    {
        WorldObjectUnit world_object = null;
        // A null unit, or one with no spawned visual, gives null rather than throwing.
        if (unit != null && m_units.TryGetValue(unit.InstanceID, out world_object))
        {
            return world_object;
        }

        return null;
    }

    // Returns the tower owned by the given player
    public WorldObjectUnit get_tower(BattlePlayerType owner_type)
    {
        foreach (KeyValuePair<int, WorldObjectUnit> kvp in m_units)
        {
            // Gives the first tower found for that owner, or null when none is spawned.
            if (kvp.Value.Unit.UnitType == UnitType.Tower && kvp.Value.OwnerType == owner_type)
            {
                return kvp.Value;
            }
        }

        return null;
    }

    // Sets up the WorldObjectManager at the start of the battle
    public void setup()
    {
        add_listeners();
        // Resets to normal speed in case a slowdown from an earlier battle was left in place.
        set_time_scale(1.0f);
    }

    public WorldObjectProjectile spawn_projectile(ResourceID resource_id)
    {
        return spawn_projectile<WorldObjectProjectile>(resource_id);
    }

    // Creates a projectile object
    public T spawn_projectile<T>(ResourceID resource_id) where T : WorldObjectProjectile
    {
        T projectile = ResourceManager.create<T>(resource_id, m_temp_object_container);
        // Returns null when the resource cannot be created, and the object is never added to the
        // spawned list.
        if (projectile == null) return null;

        spawn(projectile);
        return projectile;
    }
    
    public static bool should_show_tutorial_move_ghost()
    {
        Battle battle = Main.BattleManager.Battle;
        if (battle == null) return false;
        
        return should_show_tutorial_move_ghost(battle.ForcedMove);
    }
    
    public static bool should_show_tutorial_move_ghost(ForcedMove forced_move)
    {
        if (forced_move == null || forced_move.MoveType != ForcedMoveType.UnitMove) return false;
        
        // The ghost shows only for a unit-move forced move, and only in TutorialBattle01 with the
        // tutorial-improvements flag on.
        return ABVariables.TUTORIAL_IMPROVEMENTS.Value && MonoBehaviourSingleton<TutorialManager>.Instance.CurrentTutorial is TutorialBattle01;
    }

    // PRIVATE INTERFACE

    // Adds the listeners from this class to the proper events
    private void add_listeners()
    {
        remove_listeners();
        Battle.on_battle_debug_clearing_all_units_event += on_battle_debug_clearing_all_units_listener;
        Battle.on_battle_debug_setting_deck_event += on_battle_debug_setting_deck_listener;
        Battle.on_battle_debug_unit_toggling_owner_event += on_battle_debug_unit_toggling_owner_listener;
        Battle.on_battle_init_start_event += on_battle_init_start_listener;
        Battle.on_battle_over_event += on_battle_over_listener;
        Battle.on_battle_quit_event += on_battle_quit_listener;
        BattleEventBase.on_battle_event_preview_event += on_battle_event_preview_listener;
        BattleTutorial.on_battle_tutorial_force_move_event += on_battle_tutorial_force_move_listener;
        BattleTutorial.on_battle_tutorial_force_move_complete_event += on_battle_tutorial_force_move_complete_listener;
        UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
        UnitActionBase.on_unit_action_complete_event += on_unit_action_complete_listener;
        UnitBase.on_unit_force_sychronize_event += on_unit_force_sychronize_listener;
        UnitBase.on_unit_spawn_event += on_unit_spawn_listener;
        WorldObjectProjectile.on_projectile_target_reached_event += on_projectile_target_reached_listener;

        // Sandbox objects are not spawned through spawn_unit, so they are tracked when they
        // announce themselves.
        if (Bootstrapper.IsSandbox)
        {
            WorldObjectBase.on_world_object_spawn_event += on_world_object_spawn_listener;
        }
    }

    // Removes the listeners from this class from the events
    private void remove_listeners()
    {
        Battle.on_battle_debug_clearing_all_units_event -= on_battle_debug_clearing_all_units_listener;
        Battle.on_battle_debug_setting_deck_event -= on_battle_debug_setting_deck_listener;
        Battle.on_battle_debug_unit_toggling_owner_event -= on_battle_debug_unit_toggling_owner_listener;
        Battle.on_battle_init_start_event -= on_battle_init_start_listener;
        Battle.on_battle_over_event -= on_battle_over_listener;
        Battle.on_battle_quit_event -= on_battle_quit_listener;
        BattleEventBase.on_battle_event_preview_event -= on_battle_event_preview_listener;
        BattleTutorial.on_battle_tutorial_force_move_event -= on_battle_tutorial_force_move_listener;
        BattleTutorial.on_battle_tutorial_force_move_complete_event -= on_battle_tutorial_force_move_complete_listener;
        UnitActionBase.on_unit_action_begin_event -= on_unit_action_begin_listener;
        UnitActionBase.on_unit_action_complete_event -= on_unit_action_complete_listener;
        UnitBase.on_unit_force_sychronize_event -= on_unit_force_sychronize_listener;
        UnitBase.on_unit_spawn_event -= on_unit_spawn_listener;
        WorldObjectProjectile.on_projectile_target_reached_event -= on_projectile_target_reached_listener;
        WorldObjectBase.on_world_object_spawn_event -= on_world_object_spawn_listener;
    }

    // Destroys all Unit WorldObjects
    private void on_battle_debug_clearing_all_units_listener(Battle battle)
    {
        // Walks backwards so that RemoveAt does not skip the next element.
        for (int i = m_spawned_objects.Count - 1; i >= 0; --i)
        {
            WorldObjectUnit world_object = m_spawned_objects[i] as WorldObjectUnit;
            if (world_object == null || world_object.Unit == null || world_object.Unit.UnitType == UnitType.Tower) continue;

            world_object.return_to_pool();
            m_spawned_objects.RemoveAt(i);
            // The InstanceID is read before the object is pooled again, so the unit reference has
            // to outlive return_to_pool.
            m_units.Remove(world_object.Unit.InstanceID);
            m_preview_units.Remove(world_object.Unit.InstanceID);
        }
    }

    // Destroys all Tower WorldObjects
    private void on_battle_debug_setting_deck_listener(Battle battle)
    {
        // Walks backwards for RemoveAt, and removes towers only, which is the reverse of the
        // clear-all-units handler.
        for (int i = m_spawned_objects.Count - 1; i >= 0; --i)
        {
            WorldObjectUnit world_object = m_spawned_objects[i] as WorldObjectUnit;
            if (world_object == null || world_object.Unit == null || world_object.Unit.UnitType != UnitType.Tower) continue;
            
            world_object.return_to_pool();
            m_spawned_objects.RemoveAt(i);
            m_units.Remove(world_object.Unit.InstanceID);
            m_preview_units.Remove(world_object.Unit.InstanceID);
        }
    }
    
    // Called when a unit owner type is toggled for debuging
    private void on_battle_debug_unit_toggling_owner_listener(int unit_id)
    {
        // Walks backwards for RemoveAt; every visual of that unit goes, previews included, and its
        // next spawn or sync rebuilds it.
        for (int i = m_spawned_objects.Count - 1; i >= 0; --i)
        {
            WorldObjectUnit world_object = m_spawned_objects[i] as WorldObjectUnit;
            if (world_object == null || world_object.Unit == null || world_object.Unit.InstanceID != unit_id) continue;
            
            world_object.return_to_pool();
            m_spawned_objects.RemoveAt(i);
            m_units.Remove(world_object.Unit.InstanceID);
            m_preview_units.Remove(world_object.Unit.InstanceID);
        }
    }

    // Pools all the world objects
    private void pool_all_world_objects()
    {
        for (int i = 0; i < m_spawned_objects.Count; ++i)
        {
            if (m_spawned_objects[i] != null)
            {
                m_spawned_objects[i].return_to_pool();
            }
        }

        m_spawned_objects.Clear();
        m_units.Clear();
        m_preview_units.Clear();
    }
    
    // Pools all the units
    private void pool_all_units()
    {
        // Units get pooled but m_spawned_objects is searched for each one, so the cost is O(units
        // × spawned).
        foreach (KeyValuePair<int, WorldObjectUnit> kvp in m_units)
        {
            kvp.Value.return_to_pool();
            m_spawned_objects.Remove(kvp.Value);
        }

        m_units.Clear();
        m_preview_units.Clear();
    }

    // Pools the given world object
    private void pool_world_object(WorldObjectBase world_object)
    {
        // A failed removal means the object was already pooled or was never tracked, so returning
        // here prevents pooling it twice.
        if (m_spawned_objects.Remove(world_object) == false)
        {
            return;
        }
        
        // In the sandbox the objects are not pool-created, so they are only hidden.
        if (Bootstrapper.IsSandbox)
        {
            world_object.gameObject.SetActive(false);
        }
        else
        {
            world_object.return_to_pool();
        }
    }

    // Sets the time scale and applies it to all world objects
    private void set_time_scale(float time_scale)
    {
        // A negative scale is ignored; zero is accepted and freezes movement.
        if (time_scale < 0) return;

        TimeScale = time_scale;
        
        for (int i = 0; i < m_spawned_objects.Count; ++i)
        {
            m_spawned_objects[i].set_time_scale(time_scale);
        }
    }

    // Sets the given world object up at its board position and adds it to the world object list
    private void spawn(WorldObjectBase world_object)
    {
        world_object.gameObject.SetActive(true);
        world_object.spawn();
        m_spawned_objects.Add(world_object);
    }

    // Spawns a preview world object based on the given unit action
    private WorldObjectUnit spawn_preview(UnitActionBase unit_action)
    {
        return spawn_preview(unit_action.Unit, unit_action.Position);
    }

    // Spawns a preview of the given unit type at the given board position
    private WorldObjectUnit spawn_preview(UnitBase unit, IntVector2 board_position)
    {
        ResourceID resource_id = unit.WorldObjectResourceID;
        WorldObjectUnit world_object = ResourceManager.create<WorldObjectUnit>(resource_id, m_temp_object_container);

        if (world_object == null)
        {
            // When the unit's own visual cannot be created, a generic tower or unit visual stands
            // in for it.
            resource_id = unit.UnitType == UnitType.Tower ? m_fallback_tower_resource_id : m_fallback_unit_resource_id;
            world_object = ResourceManager.create<WorldObjectUnit>(resource_id, m_temp_object_container);
        }

        world_object.gameObject.SetActive(true);
        world_object.set_unit(unit);
        m_preview_units[unit.InstanceID] = world_object;

        // The object is placed at the given position and not at the unit's current board position,
        // so it can show where the unit will end up.
        world_object.preview_spawn(board_position);
        m_spawned_objects.Add(world_object);
        return world_object;
    }
    
    // Creates the world object for the given unit
    private void spawn_unit(UnitBase unit)
    {
        // We don't need to spawn in the world_object in the Art Sandox
        if (Bootstrapper.IsSandbox) return;

        // This sequence mirrors spawn_preview, but spawn() is used here so the object goes through
        // its normal spawn.
        ResourceID resource_id = unit.WorldObjectResourceID;
        WorldObjectUnit world_object = ResourceManager.create<WorldObjectUnit>(resource_id, m_temp_object_container);

        if (world_object == null)
        {
            resource_id = unit.UnitType == UnitType.Tower ? m_fallback_tower_resource_id : m_fallback_unit_resource_id;
            world_object = ResourceManager.create<WorldObjectUnit>(resource_id, m_temp_object_container);
        }

        world_object.set_unit(unit);
        spawn(world_object);

        if (world_object is WorldObjectUnit)
        {
            WorldObjectUnit unit_world_object = world_object;
            m_units[unit_world_object.Unit.InstanceID] = unit_world_object;
        }        
    }

    // Sets the worldobject TimeScale value for a [Duration] period of time before returning to normal time
    private IEnumerator time_scale_coroutine()
    {
        // Slowdowns are started only after m_active_time_scale has been set; the null check covers
        // it being cleared in the meantime.
        if (m_active_time_scale == null)
        {
            m_coroutine_time_scale = null;
            yield break;
        }

        set_time_scale(m_active_time_scale.TimeScale);
        yield return new WaitForSeconds(m_active_time_scale.Duration);
        // Once the slowdown ends, the speed goes back to 1 whatever it was before, which includes
        // any tower-destroyed slowdown.
        set_time_scale(1.0f);
        m_active_time_scale = null;
        m_coroutine_time_scale = null;
    }
    
    // Listener functions:

    // Called when a battle event is previewed to spawn previews of things
    private void on_battle_event_preview_listener(BattleEventBase battle_event)
    {
        // Previews are made only for spawn and move actions; other events do not change where
        // units stand.
        if (!(battle_event is UnitActionSpawn) && !(battle_event is UnitActionMove)) return;

        spawn_preview(battle_event as UnitActionBase);
    }

    // Called when the battle inits to reset anything
    private void on_battle_init_start_listener(Battle battle, bool is_reconnecting)
    {
        // Reset the time scale values
        set_time_scale(1.0f);
    }

    // Called when the battle is over
    private void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
    {
        // Slow down the world if the tower was destroyed
        if (battle.WasTowerDestroyed)
        {
            // Stays slowed until the next battle init or setup resets it.
            set_time_scale(m_tower_destroyed_time_scale);
        }
    }

    // Called when the battle is quit
    private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
    {
        if (m_coroutine_time_scale != null)
        {
            // Stopped so the slowdown cannot fire set_time_scale on objects after they are pooled.
            StopCoroutine(m_coroutine_time_scale);
        }

        pool_all_world_objects();
    }

    // Called when a projectile reaches its target position
    private void on_projectile_target_reached_listener(WorldObjectProjectile projectile)
    {
        // Pooling is deferred, so the effect and listeners set off by target-reached finish before
        // the object is recycled.
        this.wait_to_call(() => pool_world_object(projectile));
    }

    // Called when an action begins
    private void on_unit_action_begin_listener(UnitActionBase action)
    {
        BattleEventDamage damage_action = action as BattleEventDamage;
        if (damage_action == null) return;

        // If there's no threshold small enough to activate for this damage, no point in continuing
        TimeScaleDefinition time_scale_definition = m_time_scale_definitions.Find(x => x.DamageIntensityThreshold < damage_action.DamageIntensity);
        if (time_scale_definition == null) return;
        
        // If there's already one active and it's a longer slowdown than this one from a higher damage value, then we should keep the old one
        if (m_active_time_scale != null && m_active_time_scale.DamageIntensityThreshold > time_scale_definition.DamageIntensityThreshold) return;

        // This is the highest threshold any damage dealt has made, so kick this off (possibly replacing an existing one)
        m_active_time_scale = time_scale_definition;

        if (m_coroutine_time_scale != null)
        {
            // The running coroutine is stopped before the new one starts, so only one of them ever
            // resets the time scale.
            StopCoroutine(m_coroutine_time_scale);
        }

        m_coroutine_time_scale = StartCoroutine(time_scale_coroutine());
    }

    // Called when an action completes
    private void on_unit_action_complete_listener(UnitActionBase action)
    {
        // Only do stuff for dead units
        if (action.Unit == null || !action.Unit.IsDead || action.Unit.ActionQueue.Count > 0) return;

        WorldObjectUnit world_object_unit = null;
        if (m_units.TryGetValue(action.Unit.InstanceID, out world_object_unit) == false)
        {
            return;
        }

        // Removed at once so that lookups no longer find it, while the pooling itself is deferred.
        m_units.Remove(action.Unit.InstanceID);
        this.wait_to_call(() => pool_world_object(world_object_unit));
    }

    // Called to force a unit sync for visual elements
    private void on_unit_force_sychronize_listener(UnitBase unit)
    {
        // Spawns only when the unit is missing, which keeps a sync from duplicating an existing
        // visual.
        if (m_units.ContainsKey(unit.InstanceID) == false)
        {
            spawn_unit(unit);
        }
    }

    // Called when a unit is spawned visually
    private void on_unit_spawn_listener(UnitBase unit)
    {
        spawn_unit(unit);
    }

    // Called when a WorldObject spawns
    private void on_world_object_spawn_listener(WorldObjectBase world_object)
    {
        m_spawned_objects.add_unique(world_object, false);

        WorldObjectUnit world_object_unit = world_object as WorldObjectUnit;
        if (world_object_unit != null)
        {
            // Assumes a sandbox unit object already has its Unit set.
            m_units[world_object_unit.Unit.InstanceID] = world_object_unit;
        }
    }

    private void on_battle_tutorial_force_move_listener(ForcedMove forced_move, TutorialIndicatorType indicator_type)
    {
        if (!should_show_tutorial_move_ghost(forced_move)) return;
        
        // Only one ghost is shown at a time.
        clear_preview_internal();

        UnitBase unit = forced_move.Unit;
        IntVector2 target = forced_move.Target;
        WorldObjectUnit preview = spawn_preview(unit, target);

        List<IntVector2> path = unit.get_path_with_end_point(target);
        // The move path has to start from the unit's current cell for the ghost to walk the whole
        // route.
        path.Insert(0, unit.BoardPosition);

        UnitActionMove action = new UnitActionMove(unit, path);
        preview.move_ghost(action);
    }

    private void on_battle_tutorial_force_move_complete_listener(ForcedMove forced_move)
    {
        if (!should_show_tutorial_move_ghost(forced_move)) return;
        clear_preview_internal();
    }

    // OBJECT FUNCTIONS

    // Sets the global instance.  Called on load
    private void Awake()
    {
        // Assigned in Awake so that the static accessors work before setup runs.
        Instance = this;
    }
}
