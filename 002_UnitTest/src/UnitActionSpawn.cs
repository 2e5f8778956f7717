using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Spawn action; the deserializing constructor adds no data beyond what the base reads.
/// </summary>
public class UnitActionSpawn : UnitActionBase
{
  #region Interface

  public const string NAME = "unitSpawn";

  /// <summary>
  /// Deserializes instance of <c>UnitActionSpawn</c> from the received event dictionary.
  /// </summary>
  public UnitActionSpawn(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
    : base(battle, units, event_dict)
  {
  }

  /// <summary>
  /// Creates instance of <c>UnitActionSpawn</c> blueprint for the client.
  /// </summary>
  public UnitActionSpawn(UnitBase unit)
    : base(NAME, unit)
  {
  }

  public override UnitAnimStateType AnimationType { get { return UnitAnimStateType.Summon; } }

  /// <summary>
  /// The spawn preview is placed before the base preview so the unit exists at its position first.
  /// </summary>
  public override void preview()
  {
    this.Unit.preview_spawn(this.Position);
    base.preview();
  }

  #endregion
}
