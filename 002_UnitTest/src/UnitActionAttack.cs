/*
 * Represents one unit attacking a board position or another unit, built either directly in code or
 * from a battle event dictionary. On the event path the base resolves the attacker and reads its
 * "unit_position", then the target is looked up by "target_unit_id" in the supplied units map.
 * When the action is queued it creates fresh DamageStats and fills them from the attacker.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Attack: Source unit performs an attack
///      unitAttack
/// </summary>
public class UnitActionAttack : UnitActionBase
{
    public const string NAME = "unitAttack";
    public DamageStats DamageStats { get; private set; }
    public bool IsCritical { get; set; }
    public bool IsSiege { get; private set; }
    public override UnitAnimStateType AnimationType { get { return UnitAnimStateType.Attack; } }
    private const string KEY_TARGET_POSITION = "target_position";
    private const string KEY_TARGET_UNIT_ID = "target_unit_id";
    private const string KEY_UNIT_POSITION = "unit_position";
    protected override string KeyPosition { get { return KEY_UNIT_POSITION; } }

    public UnitActionAttack(UnitBase unit, IntVector2 target, bool is_siege=false)
        : base(NAME, unit)
    {
        TargetPosition = target;
        IsSiege = is_siege;
    }

    public UnitActionAttack(UnitBase unit, UnitBase target)
        : base(NAME, unit)
    {
        TargetUnit = target;
        TargetPosition = target.BoardPosition;
    }

    /// <summary>
    /// Each early return leaves TargetUnit null and TargetPosition unset, while the inherited
    /// IsValid still depends only on Unit.
    /// </summary>
    public UnitActionAttack(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
        : base(battle, units, event_dict)
    {
        if (Unit == null)
        {
            return;
        }

        IDictionary data = get_data_dictionary(event_dict);
        if (data == null)
        {
            return;
        }

        int target_id = 0;
        if (!DictHelper.try_get_int(data, KEY_TARGET_UNIT_ID, out target_id, true))
        {
            return;
        }

        UnitBase target = null;
        if (!units.TryGetValue(target_id, out target))
        {
            return;
        }

        // IsSiege is set only when the target is a tower and the attacker has the Siege ability;
        // otherwise it stays false.
        if (target.UnitType == UnitType.Tower && Unit.has_ability(CardAbilityType.Siege))
        {
            IsSiege = true;
        }

        TargetUnit = target;
        TargetPosition = IntVector2.create(data[KEY_TARGET_POSITION]);
    }

    public IntVector2 TargetPosition { get; private set; }
    public UnitBase TargetUnit { get; private set; }

    public override IEnumerable<IntVector2> get_effected_tiles()
    {
        yield return Position;
        yield return TargetPosition;

        // Adds positions of pending sub-events, skipping nulls and any position equal to the
        // action's own Position or the attacker's current board tile.
        for (int i = 0; i < PendingEvents.Count; i++)
        {
            if (PendingEvents[i].Position != null && PendingEvents[i].Position != Position && PendingEvents[i].Position != Unit.BoardPosition)
            {
                yield return PendingEvents[i].Position;
            }
        }
    }

    /// <summary>
    /// Reuses the caller's list when one is given, clearing it first, so the result holds just
    /// TargetPosition.
    /// </summary>
    public override void get_target_tiles(ref List<IntVector2> targets)
    {
        if (targets == null)
        {
            targets = new List<IntVector2>();
        }
        else
        {
            targets.Clear();
        }

        targets.Add(TargetPosition);
    }

    public override void on_queued(int sequence_id)
    {
        base.on_queued(sequence_id);

        // A new DamageStats replaces any earlier one each time the action is queued.
        // base.on_queued has already registered the action with the unit by this point.
        DamageStats = new DamageStats();

        calculate_damage_stats(DamageStats, Unit);
    }
}
