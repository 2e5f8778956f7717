/*
 * Carries the outcome of a critical-strike roll for an attacking unit and passes it on to attack
 * sub-events. From event data, the attacker comes from "attacker_id" and Success from the
 * "success" entry inside "roll". Success stays false on any early return.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Critical strike: Start of a player attack, a critical_strike determines if there was a critical attack
///     unitCriticalStrike
///     unitAttack
/// </summary>
public class UnitActionCriticalStrike : UnitActionBase
{
    private const string KEY_ATTACKER_ID = "attacker_id";
    private const string KEY_ROLL = "roll";
    private const string KEY_SUCCESS = "success";
    public const string NAME = "unitCriticalStrike";

    public bool Success { get { return m_success; } }
    private bool m_success;
    /// <summary>
    /// Null makes the base skip reading a position from event data and fall back to the unit's
    /// board position.
    /// </summary>
    protected override string KeyPosition { get { return null; } }

    protected override string KeyUnitID { get { return KEY_ATTACKER_ID; } }

    public UnitActionCriticalStrike(UnitBase unit, bool success)
        : base(NAME, unit)
    {
        m_success = success;
    }

    public UnitActionCriticalStrike(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
        : base(battle, units, event_dict)
    {
        if (Unit == null)
        {
            return;
        }

        IDictionary data = get_data_dictionary(event_dict);
        if (data == null)
        {
            return;
        }

        IDictionary roll = null;
        if (!DictHelper.try_get_object(data, KEY_ROLL, out roll, true))
        {
            return;
        }

        DictHelper.try_get_bool(roll, KEY_SUCCESS, out m_success, true);
    }

    public override bool apply_sub_event(BattleEventBase sub_event)
    {
        if (!base.apply_sub_event(sub_event))
        {
            return false;
        }

        UnitActionAttack attack = sub_event as UnitActionAttack;
        if (attack != null)
        {
            //set whether this attack is critical
            attack.IsCritical = m_success;
        }

        return true;
    }

    protected override void on_begin()
    {
        base.on_begin();

        // Completes right after beginning, so this action takes no time of its own.
        complete();
    }
}
