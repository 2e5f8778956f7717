/*
 * Keeps the client-side state of one unit on a battle board. apply_data fills it from a dictionary
 * snapshot, and battle events (damage, heal, property modification) and queued unit actions then
 * change it. enqueue_action appends actions, get_next_action reads the front one, begin_action
 * starts it, and complete_action or cancel_action removes it; force_synchronize cancels them all.
 * Move and attack options come from the snapshot or a move action, and the can_* checks and the
 * ValidAttackPositions/ValidMovePositions properties narrow them to the battle's forced move when
 * one is loaded. Static delegates tell listeners about spawns, updates, status effect changes and
 * forced synchronization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Represents an instance of a card that has been summoned into a battle.
[Serializable]
public class UnitBase : IDamageSource
{
    // Path constants.
    public const string UNIT_PATH = "WorldObjects/Units/";

    // Dictionary keys.
    public const string KEY_CURRENT_HP = "hp";
    public const string KEY_INSTANCE_ID = "id";
    private const string KEY_ABILITIES = "abilities";
    private const string KEY_ALL = "all";
    private const string KEY_ATTACK_BLOCKED_BY_TAUNT_POSITIONS = "attack_blocked_by_taunter_positions";
    private const string KEY_ATTACK_COUNT = "attack_count";
    private const string KEY_ATTACK_DAMAGE = "attack_damage";
    private const string KEY_ATTACK_RANGE = "attack_range";
    private const string KEY_BASE_ID = "base_id";
    private const string KEY_CARD_LEVEL_ID = "card_level";
    private const string KEY_EFFECTS = "effects";
    private const string KEY_IS_ATTACK_ENABLED = "is_attack_enabled";
    private const string KEY_IS_MOVE_ENABLED = "is_move_enabled";
    private const string KEY_MAX_HP = "max_hp";
    private const string KEY_MOVE_COUNT = "move_count";
    private const string KEY_MOVE_COUNT_ORIG = "orig_move_count";
    private const string KEY_MOVE_RANGE = "move_range";
    private const string KEY_NAME = "name";
    private const string KEY_NEARBY_TAUNTER_POSITIONS = "nearby_taunter_position";
    private const string KEY_OWNER_ID = "owner_id";
    private const string KEY_POSITION = "position";
    private const string KEY_TOWER_ABILITY_BASE_ID = "tower_ability_base_id";
    private const string KEY_TUTORIAL_RESOURCE_NAME = "tutorial_resource_name";
    private const string KEY_UNIT_RESOURCE_NAME = "unit_resource_name";
    private const string KEY_UNIT_TYPE = "unit_type";
    private const string KEY_VALID_ATTACK_POSITIONS = "valid_attack_positions";
    private const string KEY_VALID_MOVE_POSITIONS = "valid_move_positions";
    private const string KEY_VALID_MOVE_PATHS = "valid_move_paths";
    private const string KEY_VALID_MOVE_ATTACK_POSITIONS = "valid_move_attack_positions";
    private const string KEY_VALUES = "values";
    private const string KEY_VALUES_BONUS = "value_bonus";

    /// <summary>
    /// apply_data returns false before assigning any property when DictHelper.contains_all_keys
    /// reports one of these keys missing, so a rejected snapshot leaves the unit as it was.
    /// </summary>
    private static readonly string[] REQUIRED_KEYS = new string[]
    {
        KEY_ATTACK_COUNT,
        KEY_BASE_ID,
        KEY_CURRENT_HP,
        KEY_INSTANCE_ID,
        KEY_IS_ATTACK_ENABLED,
        KEY_IS_MOVE_ENABLED,
        KEY_MAX_HP,
        KEY_MOVE_COUNT,
        KEY_MOVE_COUNT_ORIG,
        KEY_MOVE_RANGE,
        KEY_NAME,
        KEY_OWNER_ID,
        KEY_POSITION,
        KEY_UNIT_TYPE
    };

    /// <summary>
    /// These delegates are static, so they are shared by every unit, and each raise passes the
    /// affected unit as the first argument. Every raise is guarded by a null check, so having no
    /// subscriber is allowed.
    /// </summary>
    public static Action<UnitBase> on_unit_force_sychronize_event = null;
    public static Action<UnitBase> on_unit_spawn_event = null;
    public static Action<UnitBase, StatusEffectType> on_unit_status_effect_added_event = null;
    public static Action<UnitBase, StatusEffectType> on_unit_status_effect_removed_event = null;
    public static Action<UnitBase> on_unit_updated_event = null;

    /// <summary>
    /// Positions removed from ValidAttackPositions. For example, valid {A, B, C} with blocked {B}
    /// yields A then C.
    /// </summary>
    private List<IntVector2> m_attack_blocked_by_taunt_positions = new List<IntVector2>(2);
    /// <summary>
    /// IsTaunted is true whenever this list is non-empty.
    /// </summary>
    private List<IntVector2> m_nearby_taunter_positions = new List<IntVector2>(2);
    /// <summary>
    /// Raw attack targets. apply_data refreshes the list when its key is present; begin_move_action
    /// swaps in the move action's list by reference.
    /// </summary>
    private List<IntVector2> m_valid_attack_positions = new List<IntVector2>(6);
    private List<IntVector2> m_valid_move_positions = new List<IntVector2>(12);
    /// <summary>
    /// Each entry is one path. get_path_with_end_point returns the first path whose last element
    /// matches a requested end point.
    /// </summary>
    private List<List<IntVector2>> m_valid_move_paths = new List<List<IntVector2>>(12);
    private List<MoveAttackPosition> m_valid_move_attack_positions = new List<MoveAttackPosition>(12);

    public UnitBase()
    {
        // Abilities stays null here so that the first successful apply_data can build it from the
        // card definition. The queue and status list must exist now because IsBusy, IsFrozen and
        // the action methods read them without null checks.
        ActionQueue = new List<UnitActionBase>(4);
        StatusEffects = new List<StatusEffectType>(4);
        // Instantiate 2D path array.
        for (int i = 0; i < m_valid_move_paths.Count; ++i)
        {
            m_valid_move_paths[i] = new List<IntVector2>(5);
        }
    }

    // NOTE: By making these properties rather than fields, the compiler does not add the [NonSerialized]
    //       which Unity's default serializer expects 
    public List<CardAbilityReferenceBase> Abilities { get; private set; }

    public List<UnitActionBase> ActionQueue { get; private set; }

    public int AttackCount { get; private set; }

    public int AttackDamageBase { get; private set; }

    public int AttackDamageBonus { get; private set; }

    /// <summary>
    /// The sum is clamped at zero: base 3 with bonus -5 gives 0, not -2.
    /// </summary>
    public int AttackDamageTotal { get { return Mathf.Max(0, AttackDamageBase + AttackDamageBonus); } }

    public int AttackRange { get; private set; }

    public IntVector2 BoardPosition { get; private set; }

    public string CardID { get; private set; }

    public int CurrentHP { get; private set; }

    public bool HasAppliedData { get; set; }

    public int InstanceID { get; private set; }

    /// <summary>
    /// A begun action still counts, because only complete_action, cancel_action and
    /// force_synchronize remove entries.
    /// </summary>
    public bool IsBusy { get { return ActionQueue.Count > 0; } }

    public bool IsDead { get; private set; }

    public bool IsEnraged { get; private set; }

    public bool IsFrozen { get { return StatusEffects.Contains(StatusEffectType.Freeze); } }

    public bool IsMoveEnabled { get; private set; }

    public bool IsAttackEnabled { get; private set; }

    public bool IsTaunted { get { return m_nearby_taunter_positions.Count > 0; } }

    public int Level { get; private set; }

    public int MaxHP { get; private set; }

    public int MoveCount { get; private set; }

    public int MoveCountOrig { get; private set; }

    public int MoveRange { get; private set; }

    public string Name { get; private set; }

    public BattlePlayer Owner { get; private set; }

    public string OwnerID { get; private set; }

    /// <summary>
    /// The cast happens before the division, so 30 HP of 40 gives 0.75 instead of the integer
    /// result 0.
    /// </summary>
    public float HpPercentage { get { return (float)CurrentHP / MaxHP; } }

    public int TauntRange
    {
        get
        {
            // Uses the first taunt ability in Abilities and falls back to 0 when the unit has
            // none.
            CardAbilityReferenceTaunt taunt_ability = Abilities.FirstOrDefault(x => x is CardAbilityReferenceTaunt) as CardAbilityReferenceTaunt;
            return taunt_ability != null ? taunt_ability.TauntRange : 0;
        }
    }

    public UnitType UnitType { get; private set; }

    public List<IntVector2> NearbyTaunterPositions { get { return m_nearby_taunter_positions; } }

    public List<StatusEffectType> StatusEffects { get; private set; }

    /// <summary>
    /// This is a lazy iterator, so each enumeration re-reads the forced move and the lists. While a
    /// forced move is loaded, it yields the target only when that move is an attack by this unit;
    /// otherwise it yields nothing, even if normal targets exist.
    /// </summary>
    public IEnumerable<IntVector2> ValidAttackPositions
    {
        get
        {
            if (HasForcedPosition)
            {
                IntVector2 forced_play_position = ForcedAttackPosition;
                if (forced_play_position != null)
                {
                    yield return ForcedAttackPosition;
                }
            }
            else
            {
                for (int i = 0; i < m_valid_attack_positions.Count; ++i)
                {
                    IntVector2 position = m_valid_attack_positions[i];
                    if (!m_attack_blocked_by_taunt_positions.Contains(position))
                    {
                        yield return m_valid_attack_positions[i];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works like ValidAttackPositions but skips the taunt filtering. A forced move of another
    /// kind, or for another unit, hides every move position.
    /// </summary>
    public IEnumerable<IntVector2> ValidMovePositions
    {
        get
        {
            if (HasForcedPosition)
            {
                IntVector2 forced_play_position = ForcedMovePosition;
                if (forced_play_position != null)
                {
                    yield return ForcedMovePosition;
                }
            }
            else
            {
                for (int i = 0; i < m_valid_move_positions.Count; ++i)
                {
                    yield return m_valid_move_positions[i];
                }
            }
        }
    }

    /// <summary>
    /// Returns the live list. begin_move_action replaces the field, so a reference held from before
    /// a move no longer tracks the unit.
    /// </summary>
    public List<MoveAttackPosition> ValidMoveAttackPositions { get { return m_valid_move_attack_positions; } }

    public ResourceID WorldObjectResourceID { get; private set; }

    /// <summary>
    /// apply_data uses this only when the snapshot names no usable resource. Towers get a different
    /// fallback from every other unit type.
    /// </summary>
    private ResourceID FallbackResourceID
    {
        get
        {
            if (UnitType == UnitType.Tower)
            {
                return WorldObjectManager.FallbackTowerResourceID;
            }
            return WorldObjectManager.FallbackUnitResourceID;
        }
    }

    // true if we have a forced position loaded and it is for this unit
    private IntVector2 ForcedAttackPosition
    {
        // The target is returned only when a forced move exists, its type is UnitAttack, and its
        // Unit is this exact instance; otherwise the result is null.
        get
        {
            // no forced pos loaded at all
            if (!HasForcedPosition)
            {
                return null;

            }

            // forced pos is not of the right type
            if (Main.BattleManager.Battle.ForcedMove.MoveType != ForcedMoveType.UnitAttack)
            {
                return null;
            }

            // its not for this unit
            if (Main.BattleManager.Battle.ForcedMove.Unit != this)
            {
                return null;
            }

            // yay forced pos for this unit!
            return Main.BattleManager.Battle.ForcedMove.Target;
        }
    }

    // true if we have a forced position loaded and it is for this unit
    private IntVector2 ForcedMovePosition
    {
        // Follows the same rules as ForcedAttackPosition but requires the UnitMove type.
        get
        {
            // no forced pos loaded at all
            if (!HasForcedPosition)
            {
                return null;
            }

            // forced pos is not of the right type
            if (Main.BattleManager.Battle.ForcedMove.MoveType != ForcedMoveType.UnitMove)
            {
                return null;
            }

            // its not for this unit
            if (Main.BattleManager.Battle.ForcedMove.Unit != this)
            {
                return null;
            }

            // yay forced pos for this unit!
            return Main.BattleManager.Battle.ForcedMove.Target;

        }
    }

    private bool HasForcedPosition
    {
        get
        {
            // The order of the && operands matters: Battle is only read after BattleManager is
            // known to be non-null and in battle.
            return Main.BattleManager != null && Main.BattleManager.IsInBattle && Main.BattleManager.Battle.ForcedMove != null;
        }
    }

    public override string ToString()
    {
        return string.Format("{0}({1})", Name, InstanceID);
    }

    /// <summary>
    /// Returns false for null data, missing required keys, no position, or a failed numeric or
    /// boolean conversion. A conversion failure inside the try block still leaves CardID, Level,
    /// OwnerID, Name, Owner and BoardPosition with their new values. On success it raises
    /// on_unit_updated_event.
    /// </summary>
    public bool apply_data(IDictionary data, Battle battle)
    {
        if (data == null)
        {
            return false;
        }

        // Check for required keys (data must not be out of date, etc.).
        if (!DictHelper.contains_all_keys(data, REQUIRED_KEYS))
        {
            return false;
        }

        // Note: We started out with TowerAbilities and switched to
        //       CardAbilities. To make things easier on our end we will
        //       temporarily support both formats here.
        CardID = (data.Contains(KEY_TOWER_ABILITY_BASE_ID)
                ? data[KEY_TOWER_ABILITY_BASE_ID]
                : data[KEY_BASE_ID]) as string;

        Level = Convert.ToInt32(data[KEY_CARD_LEVEL_ID]);

        OwnerID = data[KEY_OWNER_ID] as string;
        Name = data[KEY_NAME] as string;

        // Without a battle, Owner keeps its previous value.
        if (battle != null)
        {
            Owner = battle.get_player(OwnerID);
        }

        IntVector2 new_board_position = IntVector2.create(data[KEY_POSITION]);
        // A null parse keeps the previous position. A first apply therefore needs a parsable
        // position, while later snapshots may carry one that does not parse.
        BoardPosition = new_board_position != null ? new_board_position : BoardPosition; 
        
        if (BoardPosition == null)
        {
            return false;
        }

        try
        {
            UnitType = (UnitType)Convert.ToInt32(data[KEY_UNIT_TYPE]);
            // Negative HP from the snapshot is clamped, so -5 is stored as 0.
            CurrentHP = Mathf.Max(0, Convert.ToInt32(data[KEY_CURRENT_HP]));
            InstanceID = Convert.ToInt32(data[KEY_INSTANCE_ID]);
            MaxHP = Convert.ToInt32(data[KEY_MAX_HP]);
            MoveCount = Convert.ToInt32(data[KEY_MOVE_COUNT]);
            MoveCountOrig = Convert.ToInt32(data[KEY_MOVE_COUNT_ORIG]);
            MoveRange = Convert.ToInt32(data[KEY_MOVE_RANGE]);
            AttackCount = Convert.ToInt32(data[KEY_ATTACK_COUNT]);
            AttackRange = Convert.ToInt32(data[KEY_ATTACK_RANGE]);
            IsAttackEnabled = Convert.ToBoolean(data[KEY_IS_ATTACK_ENABLED]);
            IsMoveEnabled = Convert.ToBoolean(data[KEY_IS_MOVE_ENABLED]);
        }
        catch (Exception)
        {
            return false;
        }

        // Attack damage is updated first because it may clear IsEnraged. Status effects are then
        // rebuilt from the snapshot.
        update_attack_damage(data);
        update_status_effects(data);     

        // Each position list is replaced only when its key is present, so a snapshot without a key
        // keeps the previous list.
        if (data.Contains(KEY_ATTACK_BLOCKED_BY_TAUNT_POSITIONS))
        {
            GameHelperVelrerio.update_position_list(
                    m_attack_blocked_by_taunt_positions,
                    data[KEY_ATTACK_BLOCKED_BY_TAUNT_POSITIONS] as IList,
                    /*force_update=*/ true
                    );
        }

        if (data.Contains(KEY_NEARBY_TAUNTER_POSITIONS))
        {
            GameHelperVelrerio.update_position_list(
                    m_nearby_taunter_positions,
                    data[KEY_NEARBY_TAUNTER_POSITIONS] as IList,
                    /*force_update=*/ true
                    );
        }

        if (data.Contains(KEY_VALID_ATTACK_POSITIONS))
        {
            GameHelperVelrerio.update_position_list(
                    m_valid_attack_positions,
                    data[KEY_VALID_ATTACK_POSITIONS] as IList,
                    /*force_update=*/ true
                    );
        }

        if (data.Contains(KEY_VALID_MOVE_POSITIONS))
        {
            GameHelperVelrerio.update_position_list(
                    m_valid_move_positions,
                    data[KEY_VALID_MOVE_POSITIONS] as IList,
                    /*force_update=*/ true
                    );
        }

        if (data.Contains(KEY_VALID_MOVE_PATHS))
        {
            GameHelperVelrerio.update_path_list(
                    m_valid_move_paths,
                    data[KEY_VALID_MOVE_PATHS] as IList,
                    /*force_update=*/ true
                    );
        }

        if (data.Contains(KEY_VALID_MOVE_ATTACK_POSITIONS))
        {
            GameHelperVelrerio.update_position_list(
                    m_valid_move_attack_positions,
                    data[KEY_VALID_MOVE_ATTACK_POSITIONS] as IList,
                    /*force_update=*/ true
                    );
        }

        // Abilities are built once, at the Level of the first successful apply. Later snapshots
        // with a new Level do not rebuild them.
        if (Abilities == null && Main.CardManager != null)
        {
            CardDefinitionUnit card_def = Main.CardManager.get_definition_external(CardID) as CardDefinitionUnit;
            if (card_def != null)
            {
                Abilities = CardAbilityReferenceBase.create(Level, card_def.Abilities);
            }
        }

        // An empty list means TauntRange and other readers of Abilities never see null after a
        // successful apply.
        if (Abilities == null)
        {
            Abilities = new List<CardAbilityReferenceBase>();
        }

        // The world object resource is resolved on the first successful apply only and then kept.
        if (WorldObjectResourceID == null)
        {
            WorldObjectResourceID = get_world_object_resource_id(data, battle);
            if (WorldObjectResourceID == null)
            {
                WorldObjectResourceID = FallbackResourceID;
            }
        }

        // HasAppliedData is set, and the event raised, only when every earlier check has passed.
        HasAppliedData = true;

        if (on_unit_updated_event != null)
        {
            on_unit_updated_event(this);
        }

        return true;
    }

    /// <summary>
    /// Only the status effect of the event is applied; None is rejected with false. The added event
    /// is raised even when the effect was already in the list.
    /// </summary>
    public bool apply_property_modification(BattleEventModifyProperty buff_event)
    {
        if (buff_event.StatusEffectType == StatusEffectType.None)
        {
            return false;
        }

        StatusEffects.add_unique(buff_event.StatusEffectType);

        if (on_unit_status_effect_added_event != null)
        {
            on_unit_status_effect_added_event(this, buff_event.StatusEffectType);
        }

        return true;
    }

    public bool apply_damage(BattleEventDamage damage_event)
    {
        // HP is taken from the event's absolute new value, not computed by subtracting damage, and
        // is floored at 0.
        CurrentHP = Mathf.Max(0, damage_event.HPNew);
        return true;
    }

    public bool apply_heal(BattleEventHeal heal_event)
    {
        // The healed value is stored as given, with no clamp against MaxHP here.
        CurrentHP = heal_event.HPAfter;
        return true;
    }

    /// <summary>
    /// Starts an action without removing it from the queue. A die action strips status effects as
    /// it starts, but IsDead becomes true only in complete_action. Any other action type changes
    /// nothing here.
    /// </summary>
    public void begin_action(UnitActionBase action)
    {
        if (action == null)
        {
            return;
        }

        if (action is UnitActionMove)
        {
            begin_move_action(action as UnitActionMove);
        }
        else if (action is UnitActionSpawn)
        {
            this.spawn();
        }
        else if (action is UnitActionDie)
        {
            this.remove_all_status_effects();
        }
    }

    public bool can_attack(bool ignore_forced_position = false)
    {
        if (AttackCount == 0 || !IsAttackEnabled)
        {
            return false;
        }
        // The conditional operator binds loosest, so this reads (!ignore && forced) ? forced check
        // : list check. For example, when a forced move for another unit is loaded, this returns
        // false even though m_valid_attack_positions is non-empty.
        return !ignore_forced_position && HasForcedPosition ? ForcedAttackPosition != null : m_valid_attack_positions.Count > 0;
    }

    public bool can_move(bool ignore_forced_position = false)
    {
        if (MoveCount == 0 || !IsMoveEnabled)
        {
            return false;
        }
        // Uses the same precedence as can_attack but checks ForcedMovePosition and the move list.
        return !ignore_forced_position && HasForcedPosition ? ForcedMovePosition != null : m_valid_move_positions.Count > 0;
    }

    /// <summary>
    /// Requires both attack and move to be available. The forced case tests ForcedMovePosition, and
    /// the unforced case tests the move-attack list.
    /// </summary>
    public bool can_move_attack(bool ignore_forced_position = false)
    {
        if (AttackCount == 0 || !IsAttackEnabled) { return false; }
        if (MoveCount == 0 || !IsMoveEnabled) { return false; }
        return !ignore_forced_position && HasForcedPosition ? ForcedMovePosition != null : m_valid_move_attack_positions.Count > 0;
    }

    public void cancel_action(UnitActionBase action)
    {
        if (action != null)
        {
            // Removes the action without calling its cancel method; force_synchronize is the path
            // that calls cancel.
            ActionQueue.Remove(action);
        }
    }

    public void complete_action(UnitActionBase action)
    {
        if (action == null)
        {
            return;
        }

        // The flags are set before the action is removed, so IsDead or IsEnraged is already true
        // by the time IsBusy can turn false.
        if (action is UnitActionDie)
        {
            IsDead = true;
        }
        else if (action is UnitActionEnrage)
        {
            IsEnraged = true;
        }
        ActionQueue.Remove(action);
    }

    public UnitActionBase get_next_action()
    {
        // The queue is served from the front, so actions run in the order they were enqueued.
        return ActionQueue.Count > 0 ? ActionQueue[0] : null;
    }

    public bool has_ability(CardAbilityType ability_type)
    {
        // Not sure if we need to cache these. They seem to stick around while the battle is in progress.
        if (Main.CardManager == null)
        {
            return false;
        }

        // The card definition is looked up on every call; TauntRange instead reads the cached
        // Abilities list.
        CardDefinitionUnit unit_card_def = Main.CardManager.get_definition_external(CardID) as CardDefinitionUnit;
        return unit_card_def != null && unit_card_def.has_ability(ability_type);
    }

    public bool has_remaining_actions(bool ignore_forced_position = false)
    {
        // Counts attack or move only; a move-attack on its own does not make this true.
        return can_attack(ignore_forced_position) || can_move(ignore_forced_position);
    }

    public bool is_valid_attack(UnitBase target)
    {
        // Attacks on units with the same OwnerID are rejected, and can_attack applies the
        // forced-move rules first.
        if (target == null || target.OwnerID == OwnerID || !can_attack(/*ignore_forced_position=*/false))
        {
            return false;
        }

        // Check attack action.
        return m_valid_attack_positions.Find(x => target.BoardPosition.Equals(x)) != null;
    }

    public bool is_valid_move(IntVector2 board_position)
    {
        // Gated by can_move before the target position is matched.
        if (board_position == null || !can_move(/*ignore_forced_position=*/false))
        {
            return false;
        }

        // Check move action.
        return m_valid_move_positions.Find(x => board_position.Equals(x)) != null;
    }

    public bool is_valid_move_attack(IntVector2 board_position)
    {
        if (board_position == null || !can_move(/*ignore_forced_position=*/false))
        {
            return false;
        }

        // Check move and attack action.
        return m_valid_move_attack_positions.Find(x => board_position.Equals(x.AttackPosition)) != null;
    }

    /// <summary>
    /// Changes no state; it only tells listeners, and begin_action calls it for a spawn action.
    /// </summary>
    public void spawn()
    {
        if (on_unit_spawn_event != null)
        {
            on_unit_spawn_event(this);
        }
    }

    public void force_synchronize()
    {
        // Walking backwards keeps the indices valid even if an action's cancel removes itself from
        // the queue, and Clear then empties whatever is left.
        for (int i = ActionQueue.Count - 1; i >= 0; --i)
        {
            ActionQueue[i].cancel();
        }
        ActionQueue.Clear();

        if (on_unit_force_sychronize_event != null)
        {
            on_unit_force_sychronize_event(this);
        }
    }

    public void preview_spawn(IntVector2 board_position)
    {
        // Sets only the position, with no event and no validation, for showing a unit before it is
        // really spawned.
        BoardPosition = board_position;
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to this method are dropped from builds without
    /// UNITY_EDITOR, and at runtime it also does nothing outside the sandbox.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void sandbox_init(int instance_id, IntVector2 board_position)
    {
        if (!Bootstrapper.IsSandbox)
        {
            return;
        }

        if (board_position == null)
        {
            return;
        }

        InstanceID = instance_id;
        BoardPosition = board_position;
        // HP is set to 1 so the sandbox unit does not start at zero HP.
        CurrentHP = 1;
    }

    /// <summary>
    /// After a true call, can_attack(true) returns true, because attack is enabled, AttackCount is
    /// at least 1, and at least one target position exists.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void sandbox_set_can_attack(bool can_attack)
    {
        if (!Bootstrapper.IsSandbox)
        {
            return;
        }

        if (!can_attack)
        {
            IsAttackEnabled = false;
            return;
        }

        // Activate and create dummy attack option.
        IsAttackEnabled = true;
        if (AttackCount < 1)
        {
            AttackCount = 1;
        }

        if (m_valid_attack_positions.Count == 0)
        {
            m_valid_attack_positions.Add(new IntVector2(0, 0));
        }
    }

    public void enqueue_action(UnitActionBase action)
    {
        // Actions that belong to another unit are ignored silently, so each queue holds only this
        // unit's actions.
        if (action == null || action.Unit != this)
        {
            return;
        }

        ActionQueue.Add(action);
    }

    /// <summary>
    /// Empty paths are skipped. When no path ends at end_point, a new empty list is returned, never
    /// null.
    /// </summary>
    public List<IntVector2> get_path_with_end_point(IntVector2 end_point)
    {
        for (int i = 0; i < m_valid_move_paths.Count; ++i)
        {
            List<IntVector2> path = m_valid_move_paths[i];
            int end_index = path.Count - 1;
            if (end_index < 0)
            {
                continue;
            }

            if (path[end_index] == end_point)
            {
                return path;
            }
        }

        return new List<IntVector2>();
    }

    private ResourceID get_world_object_resource_id(IDictionary data, Battle battle)
    {
        string material_name = null;
        // In a tutorial battle the tutorial resource name wins if present; otherwise the unit
        // resource name is used.
        if (battle is BattleTutorial && data.Contains(KEY_TUTORIAL_RESOURCE_NAME))
        {
            material_name = data[KEY_TUTORIAL_RESOURCE_NAME] as string;
        }
        else if (data.Contains(KEY_UNIT_RESOURCE_NAME))
        {
            material_name = data[KEY_UNIT_RESOURCE_NAME] as string;
        }

        if (String.IsNullOrEmpty(material_name))
        {
            return null;
        }

        // For example, a name of Knight looks up the path WorldObjects/Units/Knight.
        string path = UNIT_PATH + material_name;
        return ResourceRecords.Instance.get_resource_id(path);
    }

    /// <summary>
    /// The unit moves to the last point of the path as the move begins, not when it completes. Each
    /// non-null list from the action replaces the unit's list by reference, so the unit and the
    /// action share it afterwards.
    /// </summary>
    private void begin_move_action(UnitActionMove move_action)
    {
        BoardPosition = move_action.Path.last();
        MoveCount = move_action.MoveCountNew;

        if (move_action.ValidAttackPositions != null)
        {
            m_valid_attack_positions = move_action.ValidAttackPositions;
        }

        if (move_action.ValidMovePositions != null)
        {
            m_valid_move_positions = move_action.ValidMovePositions;
        }

        if (move_action.ValidMoveAttackPositions != null)
        {
            m_valid_move_attack_positions = move_action.ValidMoveAttackPositions;
        }
    }

    /// <summary>
    /// Expects data of the form attack_damage: { values: { all: n }, value_bonus: m }. A missing or
    /// empty level leaves both damage values unchanged.
    /// </summary>
    private void update_attack_damage(IDictionary data)
    {
        if (!data.Contains(KEY_ATTACK_DAMAGE))
        {
            return;
        }

        IDictionary unit_damage_data = data[KEY_ATTACK_DAMAGE] as IDictionary;
        if (unit_damage_data == null || unit_damage_data.Count == 0)
        {
            return;
        }

        IDictionary unit_damage_values = unit_damage_data[KEY_VALUES] as IDictionary;
        if (unit_damage_values == null || unit_damage_values.Count == 0)
        {
            return;
        }

        // Get base value.
        int all = 0;
        if (DictHelper.try_get_int(unit_damage_values, KEY_ALL, out all))
        {
            AttackDamageBase = all;
        }

        // Get bonus value (if it exists).
        int bonus = 0;
        if (DictHelper.try_get_int(unit_damage_data, KEY_VALUES_BONUS, out bonus))
        {
            AttackDamageBonus = bonus;
        }

        // A bonus of 0 clears IsEnraged. For example, all 4 with bonus 2 gives a total of 6 and
        // leaves IsEnraged as it was, while bonus 0 resets it to false.
        if (bonus == 0)
        {
            IsEnraged = false;
        }
    }

    private void remove_all_status_effects()
    {
        // Removes effects one at a time until the list is empty, raising the removed event for
        // each, and is called both on death and for snapshots with no effects.
        while (StatusEffects.Count > 0)
        {
            StatusEffectType status_effect_type = StatusEffects.pop();
            if (on_unit_status_effect_removed_event != null)
            {
                on_unit_status_effect_removed_event(this, status_effect_type);
            }
        }
    }
    
    /// <summary>
    /// Rebuilds the effect list from the snapshot. Only removals are announced, and only when a
    /// listener is subscribed; effects that appear here raise no added event. For example, old
    /// {Freeze, A} and new {A} raise a removed event for Freeze alone.
    /// </summary>
    private void update_status_effects(IDictionary data)
    {
        if (!data.Contains(KEY_EFFECTS))
        {
            remove_all_status_effects();
            return;
        }
        
        IList effect_array = data[KEY_EFFECTS] as IList;
        if (effect_array == null || effect_array.Count == 0)
        {
            remove_all_status_effects();
            return;
        }

        // Cache old status effects.
        List<StatusEffectType> old_status_effects_types = StatusEffects;

        // Create new list of (assumed) the same size.
        StatusEffects = new List<StatusEffectType>(effect_array.Count);
        for (int i = /*start*/0; i < effect_array.Count; ++i)
        {
            IDictionary effect_data = effect_array[i] as IDictionary;
            if (effect_data == null)
            {
                return;
            }

            StatusEffectType effect_type = StatusEffectHelper.get_status_effect_unit(effect_data);

            // Shouldn't ever hit this since get_status_effect_unit() never returns a None type,
            // but include it for safetly in case we change that in the future. It doesn't make sense
            // to try and buffer an empty effect type if the current type is empty.
            if (effect_type == StatusEffectType.None)
            {
                continue;
            }

            // add_unique keeps each effect type at most once even if the snapshot repeats it.
            StatusEffects.add_unique(effect_type);
        }

        if (on_unit_status_effect_removed_event != null)
        {
            // Notify newly removed effects.
            for (int i = 0; i < old_status_effects_types.Count; ++i)
            {
                if (!StatusEffects.Contains(old_status_effects_types[i]))
                {
                    on_unit_status_effect_removed_event(this, old_status_effects_types[i]);
                }
            }
        }
    }
}
