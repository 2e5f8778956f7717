/*
 * Describes a unit moving along a path, built either directly from a unit and path or from a
 * received event dictionary. Deserializing reads the old position and the raw path, merges them
 * into one list that starts at the tile the unit left, and optionally reads lists of valid move,
 * attack and move-attack positions. TargetPosition and the affected tiles both come from that
 * path.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitActionMove : UnitActionBase
{
  #region Interface

  public const string NAME = "unitMove";

  private const string KEY_MOVE_COUNT_NEW = "new_move_count";
  private const string KEY_PATH = "path";
  private const string KEY_POSITION_OLD = "old_position";
  private const string KEY_UNIT_ID = "unit_id";
  private const string KEY_VALID_MOVE_POSITIONS = "valid_move_positions";
  private const string KEY_VALID_ATTACK_POSITIONS = "valid_attack_positions";
  private const string KEY_VALID_MOVE_ATTACK_POSITIONS = "valid_move_attack_positions";

  /// <summary>
  /// Creates instance of <c>UnitActionMove</c> blueprint for the client.
  /// </summary>
  public UnitActionMove(UnitBase unit, List<IntVector2> path)
    : base(NAME, unit)
  {
    this.Path = path;
  }

  /// <summary>
  /// Deserializes instance of <c>UnitActionMove</c> from the received event dictionary.
  /// </summary>
  public UnitActionMove(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
    : base(battle, units, event_dict)
  {
    // Every early return in this constructor leaves Path and the other properties at their
    // defaults, so Path stays null.
    if (this.Unit == null)
    {
      return;
    }

    var data = this.get_data_dictionary(event_dict);
    if (data == null)
    {
      return;
    }

    if (!DictHelper.contains_all_keys(data, KEY_POSITION_OLD, KEY_MOVE_COUNT_NEW, KEY_PATH, KEY_UNIT_ID))
    {
      return;
    }

    var old_position = IntVector2.create(data[KEY_POSITION_OLD]);
    if (old_position == null)
    {
      return;
    }

    // A missing, non-list or empty path stops deserialization here.
    var path = data[KEY_PATH] as IList;
    if (path == null || path.Count == 0)
    {
      return;
    }

    int move_count_new = -1;
    DictHelper.try_get_int(data, KEY_MOVE_COUNT_NEW, out move_count_new);
    this.MoveCountNew = move_count_new;

    // Each valid-position list is optional; an absent key leaves its property null.
    if (data.Contains(KEY_VALID_ATTACK_POSITIONS))
    {
      this.ValidAttackPositions = IntVector2.create_list(data[KEY_VALID_ATTACK_POSITIONS] as IList);
    }
    if (data.Contains(KEY_VALID_MOVE_POSITIONS))
    {
      this.ValidMovePositions = IntVector2.create_list(data[KEY_VALID_MOVE_POSITIONS] as IList);
    }
    if (data.Contains(KEY_VALID_MOVE_ATTACK_POSITIONS))
    {
      // MoveAttackPosition.create_list returns null when the value is not a list or any entry
      // fails to parse.
      this.ValidMoveAttackPositions = MoveAttackPosition.create_list(data[KEY_VALID_MOVE_ATTACK_POSITIONS] as IList);
    }

    // The old position goes in first so Path runs from the start tile to the destination; with two
    // received steps, Path holds the old position and then those steps, making the last step
    // TargetPosition.
    this.Path = new List<IntVector2>(path.Count);
    this.Path.Add(old_position);
    GameHelperVelrerio.update_position_list(this.Path, path, clear: false);
  }

  public int MoveCountNew { get; private set; }
  public List<IntVector2> Path { get; private set; }
  public float Progress { get; set; }
  public List<IntVector2> ValidAttackPositions { get; private set; }
  public List<IntVector2> ValidMovePositions { get; private set; }
  public List<MoveAttackPosition> ValidMoveAttackPositions { get; private set; }
  public override UnitAnimStateType AnimationType { get { return UnitAnimStateType.Move; } }
  protected override string KeyPosition { get { return KEY_POSITION_OLD; } }
  /// <summary>
  /// For the client constructor this is simply the last entry of the path passed in.
  /// </summary>
  public IntVector2 TargetPosition { get { return this.Path.last(); } }

  /// <summary>
  /// For deserialized moves this includes the starting tile as well as every step, in path order.
  /// </summary>
  public override IEnumerable<IntVector2> get_effected_tiles()
  {
    for (int i = 0; i < this.Path.Count; ++i)
    {
      yield return this.Path[i];
    }
  }

  #endregion
}
