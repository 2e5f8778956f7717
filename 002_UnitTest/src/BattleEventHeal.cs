/*
 * Reads a heal event from log data, taking the heal amount and the HP before and after from the
 * data sub-dictionary, and uses heal-specific keys for the target's unit ID and position.
 */
using System.Collections;
using System.Collections.Generic;

public class BattleEventHeal : BattleEventTargeted
{
    // Action.
    public const string NAME = "unitHeal";

    private const string KEY_HEAL_AMOUNT = "heal_amount";

    private const string KEY_HEALED_UNIT_ID = "healed_unit_id";

    private const string KEY_HP_AFTER = "target_hp_after";
    private const string KEY_HP_BEFORE = "hp_before";
    private const string KEY_TARGET_POSITION = "healed_unit_position";

    public BattleEventHeal(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict) : base(battle, units, event_dict)
    {
        var data_dict = get_data_dictionary(event_dict);

        if (data_dict == null)
        {
            return;
        }

        // All three keys must be present before any of them is parsed; the properties are assigned
        // together at the end, so any missing or unparsable value leaves all three at 0.
        var keys = new string[3] {KEY_HEAL_AMOUNT, KEY_HP_BEFORE, KEY_HP_AFTER};

        if (!DictHelper.contains_all_keys(data_dict, keys))
        {
            return;
        }

        var heal_amount = 0;

        if (!DictHelper.try_get_int(data_dict, KEY_HEAL_AMOUNT, out heal_amount, false))
        {
            return;
        }

        var hp_before = 0;

        if (!DictHelper.try_get_int(data_dict, KEY_HP_BEFORE, out hp_before, false))
        {
            return;
        }

        var hp_after = 0;

        if (!DictHelper.try_get_int(data_dict, KEY_HP_AFTER, out hp_after, false))
        {
            return;
        }

        HealAmount = heal_amount;
        HPBefore = hp_before;
        HPAfter = hp_after;
    }

    public int HealAmount { get; private set; }
    public int HPBefore { get; private set; }
    public int HPAfter { get; private set; }
    /// <summary>
    /// These override BattleEventTargeted's target_position and target_unit_id keys with
    /// healed_unit_position and healed_unit_id.
    /// </summary>
    protected override string KeyPosition { get { return KEY_TARGET_POSITION; } }
    protected override string KeyUnitID { get { return KEY_HEALED_UNIT_ID; } }
}
