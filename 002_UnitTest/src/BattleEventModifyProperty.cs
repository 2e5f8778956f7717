/*
 * Represents a status-effect change on a unit, built either from log data or directly from a
 * target, an effect type and a parent. Validity requires both the targeted base checks and a known
 * StatusEffectType, and that type also selects the flinch animation and decides whether attack
 * damage is affected.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class BattleEventModifyProperty : BattleEventTargeted
{
    /// <summary>
    /// new hides the NAME constant inherited from a base class; the factory registers this event
    /// under this value.
    /// </summary>
    public new const string NAME = "unitModifyProperty";

    // Data.
    private const string KEY_TYPE = "type";

    public BattleEventModifyProperty(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict) : base(battle, units, event_dict)
    {
        StatusEffectType = StatusEffectType.Invalid;

        //Ensure from the superclass's check that we're ok to go.
        if (!base.IsValid)
        {
            return;
        }

        var data_dict = get_data_dictionary(event_dict);

        // A missing data dictionary or type entry leaves StatusEffectType Invalid, so IsValid is
        // false; once both exist, the type is resolved by passing the whole event dictionary, not
        // data_dict, to StatusEffectHelper.
        if (data_dict == null ||
            !data_dict.Contains(KEY_TYPE))
        {
            return;
        }

        //Determine which type of event this should be.
        StatusEffectType = StatusEffectHelper.get_status_effect_event(event_dict);
    }

    public BattleEventModifyProperty(UnitBase target_unit, StatusEffectType status_effect_type, BattleEventBase parent) : base(NAME, target_unit, parent)
    {
        StatusEffectType = status_effect_type;
    }

    public StatusEffectType StatusEffectType { get; private set; }

    public override UnitAnimStateType AnimationType
    {
        get
        {
            switch (StatusEffectType)
            {
                // Only Confuse and Disarm make the target flinch; every other effect type plays no
                // reaction.
                case StatusEffectType.Confuse:
                case StatusEffectType.Disarm:
                {
                    return UnitAnimStateType.Flinch;
                }
                default:
                {
                    return UnitAnimStateType.Invalid;
                }
            }
        }
    }

    public override bool IsValid { get { return base.IsValid && StatusEffectType != StatusEffectType.Invalid; } }

    public bool ModifiesAttackDamage
    {
        get
        {
            // True for Disarm and AttackBuff, the two effects here that change the target's attack
            // damage.
            return StatusEffectType == StatusEffectType.Disarm || StatusEffectType == StatusEffectType.AttackBuff;
        }
    }
}
