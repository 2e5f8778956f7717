/*
 * Parses a pair of grid positions, one to attack and one to move to, from a loosely typed
 * dictionary, returning null instead of a partial object when input is missing or malformed.
 * create_list applies create to every list entry and rejects the whole list if any entry fails.
 */
using System.Collections;
using System.Collections.Generic;

public class MoveAttackPosition
{
  private const string KEY_ATTACK_POSITION = "attack_position";
  private const string KEY_MOVE_POSITION = "move_position";

  public MoveAttackPosition()
  {
  }

  public IntVector2 AttackPosition { get; private set; }
  public IntVector2 MovePosition { get; private set; }

  public static MoveAttackPosition create(IDictionary data)
  {
    if (data == null)
    {
      return null;
    }

    // Both keys are confirmed before the indexers below read them.
    if (!DictHelper.contains_all_keys(data, KEY_ATTACK_POSITION, KEY_MOVE_POSITION))
    {
      return null;
    }

    var attack_position = IntVector2.create(data[KEY_ATTACK_POSITION]);
    var move_position = IntVector2.create(data[KEY_MOVE_POSITION]);

    if (attack_position == null || move_position == null)
    {
      return null;
    }

    return new MoveAttackPosition()
    {
      AttackPosition = attack_position,
      MovePosition = move_position
    };
  }

  public static List<MoveAttackPosition> create_list(IList data)
  {
    if (data == null)
    {
      return null;
    }

    List<MoveAttackPosition> list = new List<MoveAttackPosition>(data.Count);

    for (int i = 0; i < data.Count; ++i)
    {
      // A non-dictionary entry becomes null through the as cast, so one bad entry, such as the
      // third of five, discards the whole list.
      var position = MoveAttackPosition.create(data[i] as IDictionary);
      if (position == null)
      {
        return null;
      }
      list.Add(position);
    }

    return list;
  }
}
