using System;
using System.Collections;
using System.Collections.Generic;
using SerializableStateMachine;

// Manages all the units in a game.
public class UnitManager
{
    // Maps player types to their towers
    private Dictionary<BattlePlayerType, UnitBase> m_towers = new Dictionary<BattlePlayerType, UnitBase>(2);

    int m_sandbox_last_id_registered = 0;
    
    #region Properties

    public FallbackDictionary<int, UnitBase> PreviewUnits
    {
        get; private set;
    }
    public Dictionary<int, UnitBase> SpawnedUnits
    {
        get; private set;
    }

    #endregion

    #region Core

    /// <summary>
    /// Call once before any other member; both dictionaries are null until then. The tower map is
    /// created with the instance, not here, and shutdown() sets it to null.
    /// </summary>
    public void setup()
    {
        add_listeners();
        
        SpawnedUnits = new Dictionary<int, UnitBase>(35);
        // PreviewUnits takes SpawnedUnits as its constructor argument, so SpawnedUnits must be
        // created first.
        PreviewUnits = new FallbackDictionary<int, UnitBase>(SpawnedUnits, 5);
    }
    public void shutdown()
    {
        remove_listeners();

        PreviewUnits = null;
        SpawnedUnits = null;
        m_towers = null;
    }

    #endregion

    /// <summary>
    /// Sandbox only. Returns null outside the sandbox or for a null position. The unit is keyed by
    /// its own InstanceID.
    /// </summary>
    public UnitBase sandbox_create_unit(IntVector2 board_position)
    {
        if (!Bootstrapper.IsSandbox)
            return null;
        
        if (board_position == null)    
            return null;
        
        UnitBase unit = new UnitBase();
            
        SpawnedUnits[unit.InstanceID] = unit;
            
        return unit;
    }
    // Remove unit from spawned units
    public void sandbox_despawn_unit(UnitBase unit)
    {
        if (!Bootstrapper.IsSandbox)
            return;

        if (unit == null)
            return;

        SpawnedUnits.Remove(unit.InstanceID);
    }
    
    // Preview unit data is stored in a separate Dictionary until it is required to be spawned
    public void apply_preview_unit_data(IDictionary data, Battle battle)
    {
        // A preview unit goes only into PreviewUnits, never into SpawnedUnits. If apply_data
        // fails, the unit is dropped.
        UnitBase preview_unit = new UnitBase();
        
        if (!preview_unit.apply_data(data, battle))
            return;

        PreviewUnits[preview_unit.InstanceID] = preview_unit;

    }

    /// <summary>
    /// Creates units.
    /// </summary>
    /// <param name="force_synchronize">
    /// Synchronize data if unit already exist in SpawnedUnits,
    /// otherwise synchronize data is defaulted in UnitBase when creating a new one to compare against (like for Tower).
    /// </param>
    /// <returns>The newly created unit</returns>
    public UnitBase apply_unit_data(IDictionary data, Battle battle, bool force_synchronize = false)
    {
        if (data == null)
            return null;
        
        int instance_id = -1;
        // Data without an "id" yields null and changes nothing.
        if (!DictHelper.try_get_int(data, "id", out instance_id, true))
            return null;
        
        UnitBase unit = null;

        int unit_hp = 0;
        // A new unit is made only for an unknown id whose data has "hp" above 0. Data for an
        // unknown id with missing or zero hp returns null, so a dead unit is never recreated. A
        // known id is updated whatever its hp.
        if (!SpawnedUnits.TryGetValue(instance_id, out unit) && DictHelper.try_get_int(data, "hp", out unit_hp, false) && unit_hp > 0) // New unit
        {
            unit = new UnitBase();
        }

        if (unit == null)
            return null;
        
        // On failure a new unit is not registered, but an existing one stays in SpawnedUnits.
        if (!unit.apply_data(data, battle))
            return null;

        // Read before the assignment below, so it tells whether this id was already known.
        bool was_spawned = SpawnedUnits.ContainsKey(instance_id);
        SpawnedUnits[instance_id] = unit;

        // New units to spawn are spawned immediately, but if reinforcing units are spawned they remain in the queue to be spawned during PlayerAction resolving
        // This is potentially technical debt that will need to be split into a function that simply makes a new UnitBase and a second function that differentiates
        // between reinforcements and first time spawning
        if(!was_spawned)
        {
            // Towers always spawn. Other new units spawn only while the battle is before
            // Resolving; with a null battle they are registered but not spawned.
            if(unit.UnitType == UnitType.Tower 
               || (battle != null && battle.BattleState < BattleState.Resolving))  
            {
                // A tower without an Owner spawns but is not recorded in m_towers. A later tower
                // of the same player type replaces the earlier one.
                if (unit.UnitType == UnitType.Tower && unit.Owner != null)
                    m_towers[unit.Owner.BattlePlayerType] = unit;
                unit.spawn();
            }
        }

        // Runs after spawn(), so a newly spawned unit is synchronized too.
        if (force_synchronize)
            unit.force_synchronize();

        return unit;
    }

    // As we synchronize the state between the client and the server, we remove any existing preview units.
    // This avoids units lingering around past when they are supposed to be removed.
    // This can occur with a unit that is in the preview set but deployment fails. In that event it should stand that
    // the preview region should go away for the next synchronization run. 
    public void clear_preview()
    {
        PreviewUnits.Clear();
    }

    public UnitBase get_tower(BattlePlayerType player_type)
    {
        // Invalid returns null. Any other type with no tower recorded makes the indexer throw
        // KeyNotFoundException.
        if (player_type == BattlePlayerType.Invalid)
            return null;
        
        return m_towers[player_type];
    }
    public UnitBase get_unit(int unit_id)
    {
        UnitBase unit = null;
        SpawnedUnits.TryGetValue(unit_id, out unit);
        return unit;
    }
    // Returns the unit at the current position else null
    public UnitBase get_unit(IntVector2 board_position)
    {
        // Linear scan of SpawnedUnits. If two units share a position, the first one in enumeration
        // order is returned.
        if (board_position == null)
            return null;

        foreach (KeyValuePair<int, UnitBase> keyPair in SpawnedUnits)
        {
            if (board_position.Equals(keyPair.Value.BoardPosition))
                return keyPair.Value;
        }
        return null;
    }

    // When unit data is applied HasAppliedData is set to true. After data is fully applied during synchronization
    // we determine any units that did not have data applied and therefore should be removed. This could signify death,
    // or another instance where they just don't exist any more. This should only ever occur during a synchronize that
    // occurs when the client and server don't agree on something locally.

    // We're going to setup for synchronizing our units (basically indicate that they don't currently have any applied data)
    public void setup_for_synchronize()
    {
        // Call before applying server data, then call handle_unsynchronized_units() once all data
        // is applied.
        foreach (KeyValuePair<int, UnitBase> pair in SpawnedUnits)
        {
            UnitBase unit = pair.Value;

            unit.HasAppliedData = false;
        }
    }

    /// <summary>
    /// Adds a force synchronization data for units without synchronize data applied that have no UnitActionDie for their ActionQueue
    /// </summary>
    public void handle_unsynchronized_units()
    {
        // Removing a key mid foreach operation leads to: InvalidOperationException: Collection was modified after the enumerator was instantiated.
        List<UnitBase> pending_removal = new List<UnitBase>();
        
        foreach (KeyValuePair<int, UnitBase> pair in SpawnedUnits)
        {
            UnitBase unit = pair.Value;

            if (!unit.HasAppliedData)
            {
                // If the unit has to be removed because it's dying, leave it.  No need to remove it since UnitActionDie will handle that.
                var unit_action_die_search = unit.ActionQueue.Find((UnitActionBase x) => { return x is UnitActionDie; });
                // A unit already queued to die is removed by that action, so it is skipped here.
                if (unit_action_die_search != null)
                    continue;
            
                pending_removal.Add(unit);
            }
        }
        
        foreach (UnitBase unit_base in pending_removal)
        {
            string action_debug_str = (unit_base.ActionQueue.Count == 0) ? "Empty" : string.Empty;
            for (int i = 0; i < unit_base.ActionQueue.Count; i++)
            {
                action_debug_str += string.Format("[{0}] {1}", i, unit_base.ActionQueue[i].GetType().Name);
            }
            
            // Synchronize first so the unit is in server state before the die action runs.
            unit_base.force_synchronize();

            UnitActionDie die = new UnitActionDie(unit_base);
            die.on_queued(-1); // Initialize the action with the unit.
            // Triggered directly rather than queued. When it completes,
            // on_unit_action_complete_listener removes the unit, except in the sandbox or for a
            // tower.
            die.trigger();
        }
    }
    
    /// <summary>
    /// The order of checks decides which error is reported, e.g. a null target with no attacks left
    /// gives InvalidTarget.
    /// </summary>
    public PlayerActionError check_attack(UnitBase attacker, UnitBase target)
    {
        // Error checking.
        if (attacker == null || target == null)
            return PlayerActionError.InvalidTarget;

        if (attacker.AttackCount == 0)
            return PlayerActionError.NoActionsRemaining;

        // Attack the unit.
        if (attacker.Owner == target.Owner)
            return PlayerActionError.InvalidTarget;

        int target_taunt_range = target.TauntRange;
        int distance = IntVector2.distance(attacker.BoardPosition, target.BoardPosition);

        if (distance <= attacker.AttackRange) //Standard attack
        {
            // A taunted attacker in range may still hit a target whose TauntRange is non-zero.
            if (target_taunt_range == 0 && attacker.IsTaunted)
                return PlayerActionError.AttackFoiledByTaunt;
            if (!attacker.is_valid_attack(target))
                return PlayerActionError.InvalidTarget;
        }
        else
        {
            // Not in range, check for if we can move attack.
            if (distance > (attacker.MoveCount * attacker.MoveRange) + attacker.AttackRange)
                return PlayerActionError.OutOfRange;

            // The target passes if either a direct attack or a move-then-attack to its position is
            // valid.
            if (!attacker.is_valid_attack(target) && !attacker.is_valid_move_attack(target.BoardPosition))
                return PlayerActionError.InvalidTarget;
        }
        
        return PlayerActionError.None;
    }
    
#region Listeners

    /// <summary>
    /// These events are static, so the manager stays subscribed and reachable until
    /// remove_listeners() runs. Keep this list mirrored there.
    /// </summary>
    void add_listeners()
    {
        Battle.on_battle_debug_clearing_all_units_event += on_battle_debug_clearing_all_units_listener;
        Battle.on_battle_debug_setting_deck_event += on_battle_debug_setting_deck_listener;
        Battle.on_battle_debug_unit_toggling_owner_event += on_battle_debug_unit_toggling_owner_listener;
        
        Battle.on_battle_quit_event += on_battle_quit_listener;

        UnitActionBase.on_unit_action_complete_event += on_unit_action_complete_listener;
    }

    void remove_listeners()
    {
        Battle.on_battle_debug_clearing_all_units_event -= on_battle_debug_clearing_all_units_listener;
        Battle.on_battle_debug_setting_deck_event -= on_battle_debug_setting_deck_listener;
        Battle.on_battle_debug_unit_toggling_owner_event -= on_battle_debug_unit_toggling_owner_listener;
        
        Battle.on_battle_quit_event -= on_battle_quit_listener;
        
        UnitActionBase.on_unit_action_complete_event -= on_unit_action_complete_listener;
    }

    void on_battle_debug_clearing_all_units_listener(Battle battle)
    {
        // Ids are collected first because removing entries while enumerating a Dictionary throws.
        // Towers are kept.
        var spawned_unit_ids_to_remove = new List<int>(4);
        foreach (KeyValuePair<int, UnitBase> pair in SpawnedUnits)
        {
            if (pair.Value.UnitType == UnitType.Tower) // Keep tower
                continue;

            spawned_unit_ids_to_remove.Add(pair.Key);
        }
        for (int spawned_unit_index = 0; spawned_unit_index < spawned_unit_ids_to_remove.Count; spawned_unit_index++)
        {
            SpawnedUnits.Remove(spawned_unit_ids_to_remove[spawned_unit_index]); 
        }
    }
    
    void on_battle_debug_setting_deck_listener(Battle battle)
    {
        // The mirror of the clear-all case: only towers are removed.
        var spawned_unit_ids_to_remove = new List<int>(1);
        foreach (KeyValuePair<int, UnitBase> pair in SpawnedUnits)
        {
            if (pair.Value.UnitType != UnitType.Tower)
                continue;

            spawned_unit_ids_to_remove.Add(pair.Key);
        }
        for (int spawned_unit_index = 0; spawned_unit_index < spawned_unit_ids_to_remove.Count; spawned_unit_index++)
        {
            SpawnedUnits.Remove(spawned_unit_ids_to_remove[spawned_unit_index]); 
        }
    }
    
    void on_battle_debug_unit_toggling_owner_listener(int unit_id)
    {
        var spawned_unit_ids_to_remove = new List<int>(1);
        foreach (KeyValuePair<int, UnitBase> pair in SpawnedUnits)
        {
            if (pair.Value.InstanceID != unit_id)
                continue;
            
            spawned_unit_ids_to_remove.Add(pair.Key);
        }

        for (int spawned_unit_index = 0; spawned_unit_index < spawned_unit_ids_to_remove.Count; spawned_unit_index++)
        {
            SpawnedUnits.Remove(spawned_unit_ids_to_remove[spawned_unit_index]); 
        }
    }
    
    /// <summary>
    /// Clears towers as well, unlike the debug clear.
    /// </summary>
    void on_battle_quit_listener(Battle battle, BattleQuitSource source)
    {
        SpawnedUnits.Clear();
        PreviewUnits.Clear();
        m_towers.Clear();
    }

    void on_unit_action_complete_listener(UnitActionBase action)
    {
        // In the sandbox, units leave only through sandbox_despawn_unit. Towers stay registered
        // after dying.
        if(Bootstrapper.IsSandbox || !(action is UnitActionDie) || action.Unit.UnitType == UnitType.Tower) // Unit Die & Tower
            return;

        SpawnedUnits.Remove(action.Unit.InstanceID);
    }

#endregion
}
