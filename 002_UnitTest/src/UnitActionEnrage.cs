using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Unit event when a unit is has been enraged, will tell unit how much to buff their attack by
/// </summary>
public class UnitActionEnrage : UnitActionBase
{
    public const string NAME = "unitEnraged";
    private const string KEY_ATTACK_DAMAGE = "attack_damage";
    private const string KEY_BONUS = "bonus";
    private const string KEY_UNIT_ID = "unit_id";

    /// <summary>
    /// Stays 0 if the event data is incomplete.
    /// </summary>
    public int BonusDamage { get; private set; }

    public UnitActionEnrage(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
        : base(battle, units, event_dict)
    {
        BonusDamage = 0;

        IDictionary data = get_data_dictionary(event_dict);
        if (data == null)
        {
            return;
        }

        // Both keys must be present; otherwise the unit resolved by the base constructor is kept
        // and the bonus stays 0.
        if (!DictHelper.contains_all_keys(data, KEY_UNIT_ID, KEY_ATTACK_DAMAGE))
        {
            return;
        }

        //get the ID and find the corresponding unit

        int unit_id = -1;
        if (!DictHelper.try_get_int(data, KEY_UNIT_ID, out unit_id))
        {
            return;
        }

        //get our bonus damage

        IDictionary attack_data = data[KEY_ATTACK_DAMAGE] as IDictionary;
        if (attack_data == null)
        {
            return;
        }

        int val = 0;
        if (DictHelper.try_get_int(attack_data, KEY_BONUS, out val))
        {
            BonusDamage = val;
        }

        // The unit is looked up again through the battle's unit manager, which replaces the unit
        // the base constructor found.
        Unit = battle.UnitManager.get_unit(unit_id);
    }
}
