using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Battlecry: General activation of a battlecry 
///      unitBattleCry
///           -> per unit ActivationGroup
/// </summary>
public class UnitActionBattlecry : UnitActionBase
{
    /// <summary>
    /// The server event name for a battlecry.
    /// </summary>
    public const string NAME = "unitBattlecry";

    public UnitActionBattlecry(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
        : base(battle, units, event_dict)
    { }

    /// <summary>
    /// Uses the unit's current board position.
    /// </summary>
    public UnitActionBattlecry(UnitBase unit) 
        : base(NAME, unit) 
    { }
}
