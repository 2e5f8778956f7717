/*
 * Turns one battle-log dictionary into the matching event object by looking up its "name" string
 * in a table of constructors. Every table entry shares one delegate signature, so constructors
 * that need no unit map, such as CardActionPlay's, simply ignore it. Names missing from the table
 * fall back to a plain BattleEventBase. Any exception thrown while constructing is swallowed, so
 * the caller sees null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class BattleEventFactory
{
    /// <summary>
    /// Common constructor shape; units maps unit IDs to units for the events that resolve
    /// performers or targets.
    /// </summary>
    private delegate BattleEventBase Factory(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict);

    private const string KEY_NAME = "name";

    /// <summary>
    /// Keys must match the name field exactly, including case; the first three entries reuse each
    /// class's NAME constant.
    /// </summary>
    private static readonly Dictionary<string, Factory> EVENT_TYPES = new Dictionary<string, Factory>
        {
            {
                BattleEventDamage.NAME, delegate(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
                {
                    return new BattleEventDamage(battle, units, event_dict);
                }
            },
            {
                BattleEventHeal.NAME, delegate(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
                {
                    return new BattleEventHeal(battle, units, event_dict);
                }
            },
            {
                BattleEventModifyProperty.NAME, delegate(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
                {
                    return new BattleEventModifyProperty(battle, units, event_dict);
                }
            },

            {
                "card_play", (battle, units, ev) => new CardActionPlay(battle, ev)
            },
            {
                "unitAttack", (battle, units, ev) => new UnitActionAttack(battle, units, ev)
            },
            {
                "unitBattlecry", (battle, units, ev) => new UnitActionBattlecry(battle, units, ev)
            },
            {
                "unitCriticalStrike", (battle, units, ev) => new UnitActionCriticalStrike(battle, units, ev)
            },
            {
                "unitDeathrattle", (battle, units, ev) => new UnitActionDeathrattle(battle, units, ev)
            },
            {
                "unitDeath", delegate(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
                {
                    return new UnitActionDie(battle, units, event_dict);
                }
            },
            {
                "unitEnraged", delegate(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
                {
                    return new UnitActionEnrage(battle, units, event_dict);
                }
            },
            {
                "unitFreeze", delegate(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
                {
                    return new UnitActionFreeze(battle, units, event_dict);
                }
            },
            {
                "unitMove", delegate(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
                {
                    return new UnitActionMove(battle, units, event_dict);
                }
            },
            {
                "unitSpawn", delegate(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
                {
                    return new UnitActionSpawn(battle, units, event_dict);
                }
            },
            {
                "unitTaunt", delegate(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
                {
                    return new UnitActionTaunt(battle, units, event_dict);
                }
            }
        };

    /// <summary>
    /// Returns null when the dictionary has no name entry, when that entry is not a string or is
    /// empty, or when construction throws. Otherwise it returns an event, which may still report
    /// IsValid false if its fields did not parse.
    /// </summary>
    public static BattleEventBase create(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
    {
        if (!event_dict.Contains(KEY_NAME))
        {
            return null;
        }

        var name = event_dict[KEY_NAME] as string;

        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        Factory factory = null;

        // An unknown name is not an error: the generic BattleEventBase still reads the ID, name,
        // parent ID and position.
        if (!EVENT_TYPES.TryGetValue(name, out factory))
        {
            factory = default_factory;
        }

        BattleEventBase result = null;

        // Exceptions from any constructor are caught here, so a malformed entry becomes a null
        // result instead of propagating.
        try
        {
            result = factory(battle, units, event_dict);
        }
        catch (Exception)
        {
        }

        return result;
    }

    /// <summary>
    /// Ignores units because BattleEventBase reads only the event dictionary.
    /// </summary>
    private static BattleEventBase default_factory(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
    {
        return new BattleEventBase(battle, event_dict);
    }
}
