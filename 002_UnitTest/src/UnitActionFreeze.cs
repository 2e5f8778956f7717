/*
 * Event for a unit that has been frozen, built from battle event data through its targeted-event
 * base and shown with the Flinch animation.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
///  Event received when our unit has been frozen
/// </summary>
public class UnitActionFreeze : BattleEventTargeted
{
    public const string NAME = "unitFreeze";
    private const string KEY_UNIT_ID = "unit_id";

    public UnitActionFreeze(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
        : base(battle, units, event_dict)
    { }

    public override UnitAnimStateType AnimationType { get { return UnitAnimStateType.Flinch; } }
    protected override string KeyUnitID { get { return KEY_UNIT_ID; } }
}
