/*
 * Activates a unit's deathrattle, built from event data or directly from a unit, and plays the
 * Deathrattle animation.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Deathrattle: General activation of a deathrattle
///     unitDeathRattle
///         -> per unit ActivationGroup
/// </summary>
public class UnitActionDeathrattle : UnitActionBase
{
    public const string NAME = "unitDeathrattle";

    public UnitActionDeathrattle(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict) 
        : base(battle, units, event_dict)
    { }

    public UnitActionDeathrattle(UnitBase unit)
        : base(NAME, unit) 
    { }

    public override UnitAnimStateType AnimationType { get { return UnitAnimStateType.Deathrattle; } }
    /// <summary>
    /// Null skips reading a position from event data, so the base uses the unit's board position.
    /// </summary>
    protected override string KeyPosition { get { return null; } }
}
