/*
 * Maps status effect dictionaries from battle data to a StatusEffectType, and SPRITE_NAMES gives
 * the icon sprite for each type. The two entry points read different layouts.
 * get_status_effect_event looks under a nested "data" dictionary and reads changes from
 * "property_modifies", each wrapped in a dictionary holding "modify_amount".
 * get_status_effect_unit reads flat values from "properties". Both first check the "type" string
 * for confuse or shield, and only a "modifyProperty" type is examined further. Anything
 * unrecognised gives Invalid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class StatusEffectHelper
{
    private const string EFFECT_BUFF = "buff";
    private const string EFFECT_CONFUSE = "confuse";
    private const string EFFECT_SHIELD = "shield";
    private const string EFFECT_MODIFY_PROPERTY = "modifyProperty";

    /// <summary>
    /// Invalid maps to an empty string, so an indexer lookup for it finds an entry instead of
    /// throwing.
    /// </summary>
    public static readonly Dictionary<StatusEffectType, string> SPRITE_NAMES = new Dictionary<StatusEffectType, string> 
    { 
        {StatusEffectType.Invalid, string.Empty},
        {StatusEffectType.AttackBuff, "IconStatusEffectAttackIncrease"},
        {StatusEffectType.Confuse, "IconStatusEffectConfuse"},
        {StatusEffectType.Disarm, "IconStatusEffectAttackDecrease"},
        {StatusEffectType.Freeze, "IconStatusEffectFreeze"},
        {StatusEffectType.Haste, "IconStatusEffectHaste"},
        {StatusEffectType.Shield, "IconStatusEffectTaunt"},
    };

    private const string KEY_ATTACK_DAMAGE = "attack_damage";
    private const string KEY_DATA = "data";
    private const string KEY_IS_ATTACK_ENABLED = "can_attack";
    private const string KEY_IS_MOVE_ENABLED = "can_move";
    private const string KEY_MODIFY_AMOUNT = "modify_amount";
    private const string KEY_MOVE_COUNT = "move_count";
    private const string KEY_PROPERTIES = "properties";
    private const string KEY_PROPERTY_MODIFIES = "property_modifies";
    private const string KEY_TYPE = "type";

    public static StatusEffectType get_status_effect_event(System.Collections.IDictionary effect_data)
    {
        //try to get the original case data
        //this is used when the effect came with the ability trigger event
        System.Collections.IDictionary evt_data = null;
        // The type and modifies sit in the nested "data" dictionary, not at the top level of
        // effect_data.
        if (!DictHelper.try_get_object(effect_data, KEY_DATA, out evt_data, true))
        {
            return StatusEffectType.Invalid;
        }

        string effect_type = get_type_string(evt_data);
        if (string.IsNullOrEmpty(effect_type))
        {
            return StatusEffectType.Invalid;
        }

        StatusEffectType se = get_status_effect(effect_type);
        if (se != StatusEffectType.Invalid)
        {
            return se;
        }

        if (effect_type != EFFECT_MODIFY_PROPERTY 
            || !evt_data.Contains(KEY_PROPERTY_MODIFIES))
        {
            return StatusEffectType.Invalid;
        }

        System.Collections.IDictionary property_modifies = evt_data[KEY_PROPERTY_MODIFIES] as System.Collections.IDictionary;
        if (property_modifies == null || property_modifies.Count == 0)
        {
            return StatusEffectType.Invalid;
        }

        // Attack damage wins over movement keys when both are present. Any amount not above zero
        // reads as Disarm, including the 0 returned for a null wrapper: modify_amount -2 gives
        // Disarm and 3 gives AttackBuff.
        if (property_modifies.Contains(KEY_ATTACK_DAMAGE))
        {
            int modify_value = get_modify_value_int(property_modifies[KEY_ATTACK_DAMAGE] as System.Collections.IDictionary);

            return modify_value > 0 ? StatusEffectType.AttackBuff : StatusEffectType.Disarm;
        }

        // Because of the else-if, a move_count entry of zero or below returns Invalid without
        // can_move ever being checked.
        if (property_modifies.Contains(KEY_MOVE_COUNT))
        {
            int modify_value = get_modify_value_int(property_modifies[KEY_MOVE_COUNT] as System.Collections.IDictionary);
            if (modify_value > 0)
            {
                return StatusEffectType.Haste;
            }
        }
        else if (property_modifies.Contains(KEY_IS_MOVE_ENABLED))
        {
            // A can_move amount of false means movement is off, giving Freeze. A null wrapper also
            // reads as false and so gives Freeze.
            bool modify_value = get_modify_value_bool(property_modifies[KEY_IS_MOVE_ENABLED] as System.Collections.IDictionary);
            if (!modify_value)
            {
                return StatusEffectType.Freeze;
            }
        }

        return StatusEffectType.Invalid;
    }

    public static StatusEffectType get_status_effect_unit(System.Collections.IDictionary effect_data)
    {
        string effect_type = get_type_string(effect_data);
        if (string.IsNullOrEmpty(effect_type))
        {
            return StatusEffectType.Invalid;
        }

        StatusEffectType se = get_status_effect(effect_type);
        if (se != StatusEffectType.Invalid)
        {
            return se;
        }

        if (effect_type != EFFECT_MODIFY_PROPERTY || !effect_data.Contains(KEY_PROPERTIES))
        {
            return StatusEffectType.Invalid;
        }

        //our effect is a modification to a unit property. figure out which property
        System.Collections.IDictionary properties = effect_data[KEY_PROPERTIES] as System.Collections.IDictionary;
        if (properties == null || properties.Count == 0)
        {
            return StatusEffectType.Invalid;
        }

        int modify_value = 0;

        // Unlike the event path, values here are plain ints and bools stored directly in
        // properties, with no modify_amount wrapper.
        if (DictHelper.try_get_int(properties, KEY_ATTACK_DAMAGE, out modify_value))
        {
            return modify_value > 0 ? StatusEffectType.AttackBuff : StatusEffectType.Disarm;
        }

        // A move_count of zero or below falls through to the freeze check instead of ending here.
        if (DictHelper.try_get_int(properties, KEY_MOVE_COUNT, out modify_value) && modify_value > 0)
        {
            return StatusEffectType.Haste;
        }

        bool freeze_in_effect = false;
        bool no_move = false;
        // Freeze needs both can_attack and can_move present and false. The && chain reads can_move
        // only after can_attack is found false, so a unit that can still attack is never reported
        // as frozen.
        if (DictHelper.try_get_bool(properties, KEY_IS_ATTACK_ENABLED, out freeze_in_effect) && !freeze_in_effect
            && DictHelper.try_get_bool(properties, KEY_IS_MOVE_ENABLED, out no_move) && !no_move)
        {
            return StatusEffectType.Freeze;
        }

        return StatusEffectType.Invalid;
    }

    #region helpers

    /// <summary>
    /// Null data returns 0, which callers treat as Disarm for attack damage and as no Haste for
    /// move count.
    /// </summary>
    private static int get_modify_value_int(System.Collections.IDictionary data)
    {
        int modify_value = 0;
        if (data != null)
        {
            DictHelper.try_get_int(data, KEY_MODIFY_AMOUNT, out modify_value);
        }

        return modify_value;
    }

    /// <summary>
    /// Null data returns false, which the event path treats as movement disabled.
    /// </summary>
    private static bool get_modify_value_bool(System.Collections.IDictionary data)
    {
        bool modify_value = false;
        if (data != null)
        {
            DictHelper.try_get_bool(data, KEY_MODIFY_AMOUNT, out modify_value);
        }

        return modify_value;
    }

    private static StatusEffectType get_status_effect(string effect_type_string)
    {
        if (effect_type_string == EFFECT_CONFUSE)
        {
            return StatusEffectType.Confuse;
        }
        else if (effect_type_string == EFFECT_SHIELD)
        {
            return StatusEffectType.Shield;
        }

        return StatusEffectType.Invalid;
    }

    /// <summary>
    /// Returns null when the dictionary is null, lacks "type", or holds a non-string there. Callers
    /// treat null and empty strings as Invalid.
    /// </summary>
    private static string get_type_string(System.Collections.IDictionary effect_data)
    {
        if (effect_data == null || !effect_data.Contains(KEY_TYPE))
        {
            return null;
        }

        return effect_data[KEY_TYPE] as string;
    }

    #endregion
}
