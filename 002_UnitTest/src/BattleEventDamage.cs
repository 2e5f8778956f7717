/*
 * Describes one damage hit on a unit, built either from a battle-log dictionary or directly from a
 * target and an amount, and adds its damage into a DamageStats accumulator. The dictionary
 * constructor first relies on the targeted base class, then reads the type, the amount and the HP
 * values. It stores them only once every field has parsed, so a partial failure leaves DamageType
 * Invalid and IsValid false. IsSplash and IsSerial are derived from the damage type, and
 * calculate_damage_stats adds this hit before walking the sub-events through the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Running totals filled by calculate_damage_stats; each hit added there raises TotalDamage and
/// exactly one of TowerDamage or UnitDamage.
/// </summary>
public class DamageStats
{
    public DamageStats()
    {
    }

    public bool IsLethal { get; set; }
    public int TotalDamage { get; set; }
    public int TowerDamage { get; set; }
    public int UnitDamage { get; set; }
}

public class BattleEventDamage : BattleEventTargeted
{
    // Action.
    public const string NAME = "unitDamage";

    /// <summary>
    /// The amount of damage applied.
    /// </summary>
    private const string KEY_DAMAGE_AMOUNT = "damage_amount";

    private const string KEY_DAMAGE_METHOD = "damage_method";

    private const string KEY_HP_BEFORE = "hp_before";

    // Data.
    private const string KEY_HP_NEW = "hp_new";

    //By convention these are lowercase.
    private const string KEY_TYPE = "type";

    /// <summary>
    /// Maps the lowercase type strings of the log data to DamageType; when the type cannot be read
    /// through this table, the constructor returns with DamageType still Invalid.
    /// </summary>
    private static readonly Dictionary<string, DamageType> DAMAGE_TYPES = new Dictionary
        <string, DamageType>
    {
        {"basic", DamageType.Basic},
        {"confuse", DamageType.Confuse},
        {"counter", DamageType.Counter},
        {"splash", DamageType.Splash},
        {"splashDamage", DamageType.SplashDamage},
        {"serial", DamageType.Serial}
    };

    public BattleEventDamage(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict) : base(battle, units, event_dict)
    {
        DamageType = DamageType.Invalid;

        // base.IsValid here is BattleEventTargeted's check that a board position was read; without
        // one, nothing else is parsed.
        if (!base.IsValid)
        {
            return;
        }

        var data_dict = get_data_dictionary(event_dict);

        if (data_dict == null)
        {
            return;
        }

        var keys = new string[] { KEY_DAMAGE_AMOUNT, KEY_HP_BEFORE, KEY_HP_NEW };

        if (!DictHelper.contains_all_keys(data_dict, keys))
        {
            return;
        }

        //Damage type.
        var dam_type = DamageType.Invalid;

        if (!DictHelper.try_get_enum(data_dict, KEY_TYPE, DAMAGE_TYPES, out dam_type, false))
        {
            dam_type = DamageType.Invalid;
            return;
        }

        //Damage amount.
        var damage = 0;

        if (!DictHelper.try_get_int(data_dict, KEY_DAMAGE_AMOUNT, out damage, false))
        {
            return;
        }

        //Hp before.
        var hp_before = 0;

        if (!DictHelper.try_get_int(data_dict, KEY_HP_BEFORE, out hp_before, false))
        {
            return;
        }

        //Hp after.
        var hp_new = 0;

        if (!DictHelper.try_get_int(data_dict, KEY_HP_NEW, out hp_new, false))
        {
            return;
        }

        string damage_method = null;
        // Only the exact value "P" for damage_method marks the effect as probabilistic; a missing
        // or different value leaves it false, and this flag feeds IsProbabalistic.
        IsEffectProbabalistic = DictHelper.try_get_object(data_dict, KEY_DAMAGE_METHOD, out damage_method, false) && damage_method == "P";

        //Store info.
        DamageAmount = damage;
        // The values are assigned only here, after every read succeeded, so an early return leaves
        // DamageAmount, HPBefore and HPNew at 0.
        DamageType = dam_type;
        HPBefore = hp_before;
        HPNew = hp_new;

        // Calculate the damage intensity.
        if (battle == null ||
            battle.UnitManager == null ||
            Unit.Owner == null)
        {
            return;
        }

        // Intensity is scaled by the owning side's player type; when battle, its UnitManager or
        // Unit.Owner is null, it stays 0 and the event remains valid.
        var battle_player_type = Unit.Owner.BattlePlayerType;
        DamageIntensity = battle.get_damage_intensity(battle_player_type, damage);
    }

    /// <summary>
    /// Builds a damage event without log data by snapshotting the target's current HP; HPNew is
    /// clamped at 0, so a unit with 5 HP taking 8 damage gives HPBefore 5 and HPNew 0.
    /// </summary>
    public BattleEventDamage(UnitBase target, int damage_amount, DamageType damage_type = DamageType.Basic, BattleEventBase parent = null) : base(NAME, target, parent)
    {
        DamageType = damage_type;
        DamageAmount = damage_amount;
        HPBefore = target.CurrentHP;
        HPNew = Math.Max(0, HPBefore - damage_amount);
    }

    public int DamageAmount { get; private set; }

    public float DamageIntensity { get; private set; }

    public DamageType DamageType { get; private set; }
    public int HPBefore { get; private set; }
    public int HPNew { get; private set; }

    public override UnitAnimStateType AnimationType
    {
        get
        {
            // Damage that a unit deals to itself plays no flinch animation.
            if (Unit == PerformerUnit)
            {
                return UnitAnimStateType.Invalid;
            }
            else
            {
                return UnitAnimStateType.Flinch;
            }
        }
    }

    /// <summary>
    /// HPBefore is cast before dividing, so 6 HP out of a MaxHP of 8 gives 0.75 rather than the
    /// integer result 0.
    /// </summary>
    public float HpBeforePercentage { get { return (float)HPBefore / Unit.MaxHP; } }

    public bool IsCritical
    {
        get
        {
            // Critical status is taken from the nearest UnitActionAttack in the parent chain; with
            // no such ancestor it is false.
            var action = find_ancestor<UnitActionAttack>();
            return action != null &&
                   action.IsCritical;
        }
    }

    public override bool IsSerial { get { return DamageType == DamageType.Serial; } }
    /// <summary>
    /// SplashDamage also counts as splash, so such hits are chained after a triggered sibling by
    /// the base trigger_sub_events.
    /// </summary>
    public override bool IsSplash { get { return DamageType == DamageType.Splash || DamageType == DamageType.SplashDamage; } }

    public override bool IsValid { get { return base.IsValid && DamageType != DamageType.Invalid; } }

    protected override void calculate_damage_stats(DamageStats damage_stats, IDamageSource performer)
    {
        if (damage_stats == null)
        {
            return;
        }

        // The performer is compared by reference; hits from another performer are skipped together
        // with their sub-events, because the recursion below is never reached.
        if (performer != Performer)
        {
            return;
        }

        damage_stats.TotalDamage += DamageAmount;

        // For example, 3 damage to a tower adds 3 to both TotalDamage and TowerDamage; any other
        // unit type adds to UnitDamage instead.
        if (Unit.UnitType == UnitType.Tower)
        {
            damage_stats.TowerDamage += DamageAmount;
        }
        else
        {
            damage_stats.UnitDamage += DamageAmount;
        }

        base.calculate_damage_stats(damage_stats, performer);
    }
}
