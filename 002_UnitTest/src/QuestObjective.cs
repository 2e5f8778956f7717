/*
 * Parses one quest objective from a server dictionary, checking each field in turn and mapping the
 * type string to ObjectiveType. ProgressLastSeen starts at -1 and takes the first applied current
 * value. After that, only outside code changes it, so callers can compare it with Current to
 * detect new progress.
 */
using System.Collections;
using System.Collections.Generic;

public class QuestObjective
{
    private const string KEY_CURRENT = "current";
    private const string KEY_FINISHED = "finished";
    private const string KEY_NAME = "name";
    private const string KEY_TARGET = "target";
    private const string KEY_TYPE = "type";

    /// <summary>
    /// Lookup from server type string to ObjectiveType, built from EnumCache.OBJECTIVE_TYPE once
    /// when the class is first used.
    /// </summary>
    private static readonly Dictionary<string, ObjectiveType> OBJECTIVE_TYPES = DictHelper.transpose(EnumCache.OBJECTIVE_TYPE);

    public QuestObjective()
    {
        ProgressLastSeen = -1;
    }

    public int Current { get; private set; }

    public string DisplayName { get; private set; }

    public bool IsFinished { get; private set; }

    public ObjectiveType ObjectiveType { get; private set; }

    public int ProgressLastSeen { get; set; }

    public int Target { get; private set; }

    public string Sprite
    {
        get { return MonoBehaviourSingleton<ChestManager>.Instance.get_quest_sprite(ObjectiveType); }
    }

    /// <summary>
    /// Returns false at the first missing or unreadable field. Fields read before that point are
    /// already assigned, so an unknown type string leaves the new Current, Target and DisplayName
    /// in place.
    /// </summary>
    public bool apply_data(IDictionary data)
    {
        if (data == null || !DictHelper.contains_all_keys(data, KEY_CURRENT, KEY_FINISHED, KEY_NAME, KEY_TARGET, KEY_TYPE))
        {
            return false;
        }

        var current = 0;
        if (!DictHelper.try_get_int(data, KEY_CURRENT, out current, true))
        {
            return false;
        }

        Current = current;

        var target = 0;
        if (!DictHelper.try_get_int(data, KEY_TARGET, out target, true))
        {
            return false;
        }

        Target = target;

        string name = null;
        if (!DictHelper.try_get_object(data, KEY_NAME, out name, true))
        {
            return false;
        }

        DisplayName = name;

        string typeStr = null;
        if (!DictHelper.try_get_object(data, KEY_TYPE, out typeStr, true))
        {
            return false;
        }

        var type = ObjectiveType.Invalid;
        if (!OBJECTIVE_TYPES.TryGetValue(typeStr, out type))
        {
            return false;
        }

        ObjectiveType = type;


        // The finished value must be a boxed bool; the cast throws InvalidCastException for any
        // other type.
        IsFinished = (bool)data[KEY_FINISHED];

        // Set only on the first successful apply. For example, current 3 gives ProgressLastSeen 3,
        // and a later apply with 5 keeps 3.
        if (ProgressLastSeen < 0)
        {
            ProgressLastSeen = current;
        }

        return true;
    }
}
