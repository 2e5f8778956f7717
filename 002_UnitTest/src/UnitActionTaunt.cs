/*
 * Represents a unit taunting in response to an attacker, built either on the client from a unit
 * and attacker or from a received event. The attacker position falls back to the attacker's
 * current board position when none is supplied. The action counts as valid only once an attacker
 * is known, and its affected tiles are the taunting unit's tile and the attacker position.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitActionTaunt : UnitActionBase
{
  #region Interface

  public const string NAME = "unitTaunt";

  private const string KEY_ATTACKER_UNIT_ID = "attacker_unit_id";
  private const string KEY_ATTACKER_UNIT_POSITION = "attacker_unit_position";

  public UnitActionTaunt(UnitBase unit, UnitBase attacker, IntVector2 attacker_position = null, BattleEventBase parent = null)
      : base(NAME, unit)
  {
    this.Attacker = attacker;
    // When no position is passed, attacker must be non-null because its BoardPosition is read.
    this.AttackerPosition = attacker_position ?? attacker.BoardPosition;

    if (parent != null)
    {
      this.Parent = parent;
      this.ParentID = parent.ID;
    }
  }

  public UnitActionTaunt(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
      : base(battle, units, event_dict)
  {
    if (this.Unit == null)
    {
      return;
    }

    var data = this.get_data_dictionary(event_dict);
    if (data == null)
    {
      return;
    }

    if (!DictHelper.contains_all_keys(data, KEY_ATTACKER_UNIT_ID))
    {
      return;
    }

    int attacker_unit_id = -1;
    if (!DictHelper.try_get_int(data, KEY_ATTACKER_UNIT_ID, out attacker_unit_id))
    {
      return;
    }

    // If get_unit yields null, IsValid becomes false.
    this.Attacker = battle.UnitManager.get_unit(attacker_unit_id);

    // Prefers the sent position, then the attacker's current tile, and ends as null when neither
    // exists.
    this.AttackerPosition = IntVector2.create(data[KEY_ATTACKER_UNIT_POSITION]) ?? (this.Attacker != null ? this.Attacker.BoardPosition : null);

    // Only deserialized taunts are marked as triggered by an attack; client-built ones keep false.
    this.IsTriggeredByAttack = true;
  }

  public UnitBase Attacker { get; private set; }
  public IntVector2 AttackerPosition { get; private set; }
  public bool IsTriggeredByAttack { get; private set; }

  public override UnitAnimStateType AnimationType { get { return UnitAnimStateType.Taunt; } }
  public override bool IsValid { get { return base.IsValid && this.Attacker != null; } }
  protected override string KeyPosition { get { return null; } }

  public override IEnumerable<IntVector2> get_effected_tiles()
  {
    yield return this.Unit.BoardPosition;
    yield return this.AttackerPosition;
  }

  #endregion
}
