/*
 * Records a unit's death, and on the event path reads the dead unit from "dead_unit_id".
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Unit Death: used when a unit has died. Contains dead unit id
///     unitDeath
/// </summary>
public class UnitActionDie : UnitActionBase
{
    public const string NAME = "unitDeath";
    private const string KEY_DEAD_UNIT_ID = "dead_unit_id";

    protected override string KeyUnitID { get { return KEY_DEAD_UNIT_ID; } }

    public UnitActionDie(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
        : base(battle, units, event_dict)
    { }

    public UnitActionDie(UnitBase unit)
        : base(NAME, unit) 
    { }

    /// <summary>
    /// Replaces the inherited damage calculation with only marking the stats lethal. A null stats
    /// object is ignored.
    /// </summary>
    protected override void calculate_damage_stats(DamageStats damage_stats, IDamageSource performer)
    {
        if (damage_stats != null)
        {
            damage_stats.IsLethal = true;
        }
    }
}
