/*
 * Parses a unit card's stats from a loosely typed dictionary into per-level integer arrays, a
 * deploy location, a resource name and a list of abilities. apply_data first defers to the base
 * class and a required-key check. It then converts the fields inside a try block, so any
 * conversion exception becomes a false result. Last, it builds the abilities through
 * CardAbilityBase.create. has_ability reads the list that apply_data fills, so it needs a
 * successful apply_data call first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Matched by name against the deploy_location string in apply_data. None is the first member, so
/// it is the value before any parsing.
/// </summary>
public enum DeployLocation
{
    None,
    FrontField,
    Tower
}

public class CardDefinitionUnit : CardDefinitionExteneralBase
{
    public const string KEY_ABILITIES = "abilities";
    public const string KEY_ALL = "all";
    public const string KEY_ATTACK_DAMAGE = "attack_damage";
    public const string KEY_ATTACK_RANGE = "attack_range";
    public const string KEY_DEPLOY_LOCATION = "deploy_location";
    public const string KEY_DEPLOY_RANGE = "deploy_range";
    public const string KEY_HP = "hp_base";
    public const string KEY_MOVE_RANGE = "move_range";
    public const string KEY_TOWER = "tower";
    public const string KEY_TROOP = "troop";
    public const string KEY_TYPE = "type";
    public const string KEY_UNIT_RESOURCE_NAME = "unit_resource_name";
    /// <summary>
    /// Used only when data has no unit_resource_name key. A key that is present but holds a
    /// non-string value gives null through the as-cast instead.
    /// </summary>
    public const string FALLBACK_UNIT_RESOURCE_NAME = "UnitBeastDireWolf00";

    /// <summary>
    /// Only these four keys are checked up front. attack_damage and abilities are read without this
    /// check, so the code further down deals with them.
    /// </summary>
    private static readonly string[] REQUIRED_KEYS = new string[] {
        KEY_HP,
        KEY_MOVE_RANGE,
        KEY_DEPLOY_LOCATION,
        KEY_DEPLOY_RANGE
    };

    //--------------------------------------------------------------------------------

    public int[] AttackDamageAll { get; private set; }
    public int[] AttackDamageTroop { get; private set; }
    public int[] AttackDamageTower { get; private set; }
    public List<CardAbilityBase> Abilities { get; private set; }
    public int[] AttackRange { get; private set; }
    public int[] HP { get; private set; }
    public int[] MoveRange { get; private set; }
    public DeployLocation DeployLocation { get; private set; }
    public int[] DeployRange { get; private set; }
    public string UnitResourceName { get; private set; }
    public override CardType CardType { get { return CardType.Unit; } }

    //--------------------------------------------------------------------------------

    public override bool apply_data(string id, IDictionary data, bool skip_resource_ids)
    {
        // Returns false before setting any property when the base rejects the data or a required
        // key is missing.
        if (!base.apply_data(id, data, skip_resource_ids) || !DictHelper.contains_all_keys(data, REQUIRED_KEYS))
        {
            return false;
        }

        // Any exception thrown while converting ends the method with false, for example a deploy
        // location name not in the enum. Properties assigned before the throw keep their new
        // values.
        try
        {
            // A card without attack_range gets a one-entry array holding 1.
            AttackRange = data.Contains(KEY_ATTACK_RANGE)
                ? ListHelper.to_array_int(data[KEY_ATTACK_RANGE] as IList)
                : new int[1] { 1 };

            HP = ListHelper.to_array_int(data[KEY_HP] as IList);
            MoveRange = ListHelper.to_array_int(data[KEY_MOVE_RANGE] as IList);
            // ignoreCase is true, so "tower" and "Tower" both give DeployLocation.Tower. A name
            // that is not in the enum throws, and the catch below handles it.
            DeployLocation = (DeployLocation)Enum.Parse(typeof(DeployLocation), data[KEY_DEPLOY_LOCATION] as string, true);
            DeployRange = ListHelper.to_array_int(data[KEY_DEPLOY_RANGE] as IList);

            // If attack_damage is not a map, the as-cast gives null and the next line throws into
            // the catch.
            IDictionary attack_damage = data[KEY_ATTACK_DAMAGE] as IDictionary;
            AttackDamageAll = ListHelper.to_array_int(attack_damage[KEY_ALL] as IList);
            AttackDamageTower = ListHelper.to_array_int(attack_damage[KEY_TOWER] as IList);
            AttackDamageTroop = ListHelper.to_array_int(attack_damage[KEY_TROOP] as IList);

            if (data.Contains(KEY_UNIT_RESOURCE_NAME))
            {
                UnitResourceName = data[KEY_UNIT_RESOURCE_NAME] as string;
            }
            else
            {
                UnitResourceName = FALLBACK_UNIT_RESOURCE_NAME;
            }
        }
        catch (Exception)
        {
            return false;
        }

        // This is read outside the try block. A null or non-list abilities value leaves an empty
        // list instead of failing the card.
        IList abilities_raw = data[KEY_ABILITIES] as IList;
        Abilities = new List<CardAbilityBase>();

        if (abilities_raw != null)
        {
            for (int i = 0; i < abilities_raw.Count; i++)
            {
                // Entries that create returns null for are dropped, so Abilities can be shorter
                // than the raw list.
                var ability = CardAbilityBase.create(abilities_raw[i] as IDictionary);
                if (ability != null) Abilities.Add(ability);
            }
        }

        return true;
    }

    /// <summary>
    /// Searches Abilities in order and returns true once any ability of the given type is found.
    /// Abilities is assigned only when apply_data gets past the try block.
    /// </summary>
    public bool has_ability(CardAbilityType ability_type)
    {
        return Abilities.FirstOrDefault(x => x.AbilityType == ability_type) != null;
    }
}
