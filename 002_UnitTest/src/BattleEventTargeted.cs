using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An event aimed at one unit, with an optional card or unit performer.
/// </summary>
public abstract class BattleEventTargeted : UnitActionBase
{
    /// <summary>
    /// This performer (card) causing the event (damage, buff, debuff). Spells only.
    /// </summary>
    private const string KEY_PERFORMER_UNIT_ID = "performer_unit_id"; //NUM

    // Same convention as battle data.
    private const string KEY_PREFORMER_BASE_ID = "performer_base_id"; //String.
    private const string KEY_PERFORMER_LEVEL = "performer_level"; //Number.

    // Result.
    private const string KEY_TARGET_ID = "target_unit_id";

    //Used for previews.
    private const string KEY_TARGET_METHOD = "target_method";
    private const string KEY_TARGET_POSITION = "target_position";

    /// <summary>
    /// For local events the performer comes from the parent. A card play supplies the card and a
    /// unit action supplies the unit.
    /// </summary>
    public BattleEventTargeted(string name, UnitBase target_unit, BattleEventBase parent = null) : base(name, target_unit)
    {
        Parent = parent;
        ParentID = parent != null ? parent.ID : -1;
        // target_unit must not be null.
        Position = target_unit.BoardPosition;

        if (parent is CardActionPlay)
        {
            PerformerCard = (parent as CardActionPlay).CardReference;
        }
        else if (parent is UnitActionBase)
        {
            PerformerUnit = (parent as UnitActionBase).Unit;
        }
    }
    public BattleEventTargeted(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict) : base(battle, units, event_dict)
    {
        var data_dict = get_data_dictionary(event_dict);

        if (data_dict == null)
        {
            return;
        }

        //Get the performer.
        if (!set_performer(units, data_dict, battle.CardManager))
        {
            return;
        }

        //Get whether the target is probabalistic.
        var target_method = (string)null;
        IsTargetProbabalistic = DictHelper.try_get_object(data_dict, KEY_TARGET_METHOD, out target_method, false) &&
                                target_method == "P";
    }

    /// <summary>
    /// Whether applying the effect is probablistic.
    /// </summary>
    public bool IsEffectProbabalistic { get; protected set; }

    /// <summary>
    /// Whether finding a target is probablistic.
    /// </summary>
    public bool IsTargetProbabalistic { get; protected set; }

    /// <summary>
    /// The card that is performing this action (if a spell).
    /// </summary>
    public CardReferenceBase PerformerCard { get; protected set; }

    /// <summary>
    /// The unit performing this action (if not a spell).
    /// </summary>
    public UnitBase PerformerUnit { get; protected set; }

    public override bool IsProbabalistic { get { return IsEffectProbabalistic || IsTargetProbabalistic; } }

    /// <summary>
    /// Replaces the ID check, so a record with a position but no event ID still counts as valid.
    /// </summary>
    public override bool IsValid { get { return Position != null; } }

    protected override string KeyPosition { get { return KEY_TARGET_POSITION; } }
    protected override string KeyUnitID { get { return KEY_TARGET_ID; } }

    /// <summary>
    /// The card or unit performing this action.
    /// </summary>
    public IDamageSource Performer
    {
        get
        {
            // The unit takes precedence over the card when both are set.
            IDamageSource damage_source = PerformerUnit;

            if (damage_source == null)
            {
                damage_source = PerformerCard;
            }

            return damage_source;
        }
    }

    /// <summary>
    /// Since this is an event closely corresponding to a unit, it is a specific target.
    /// </summary>
    public override void get_target_tiles(ref List<IntVector2> targets)
    {
        if (targets == null)
        {
            targets = new List<IntVector2>();
        }
        else
        {
            targets.Clear();
        }
    }

    /// <summary>
    /// Find the UnitAction that the caused this event. Determined by the performing unit.
    /// </summary>
    public UnitActionBase find_source_unit_action()
    {
        var current_event = Parent;

        while (current_event != null)
        {
            var unit_action = current_event as UnitActionBase;

            if (unit_action == null)
            {
                // A card play stands in for its tower ability action when walking up the tree.
                var card_action = current_event as CardActionPlay;

                if (card_action != null)
                {
                    unit_action = card_action.TowerAbilityAction;
                }
            }

            if (unit_action != null &&
                unit_action.Unit == PerformerUnit)
            {
                return unit_action;
            }

            current_event = current_event.Parent;
        }

        return null;
    }

    /// <summary>
    /// Apply the damage.
    /// </summary>
    protected override void on_begin()
    {
        // The base call completes the event first, and the fly offs and splash children run
        // afterwards.
        base.on_begin();

        trigger_flyoffs();

        //Splash choice is made immediately.
        if (PendingEvents.Count > 0 &&
            PendingEvents[0].IsSplash)
        {
            trigger_sub_events(0, true);
        }
    }

    /// <summary>
    /// Store the performer of this action.
    /// </summary>
    private bool set_performer(IDictionary<int, UnitBase> units, IDictionary data, CardManager card_manager)
    {
        if (card_manager == null)
        {
            return false;
        }

        var performer_base_id = (string)null;

        //Is this a spell.
        if (DictHelper.try_get_object(data, KEY_PREFORMER_BASE_ID, out performer_base_id, false) &&
            !string.IsNullOrEmpty(performer_base_id))
        {
            var performer_level = -1;

            if (!DictHelper.try_get_int(data, KEY_PERFORMER_LEVEL, out performer_level, true))
            {
                return false;
            }

            PerformerCard = card_manager.get_card_reference(performer_base_id, performer_level);

            if (PerformerCard == null)
            {
                return false;
            }

            //Done! We got the card.
            if (PerformerCard.CardType == CardType.Spell)
            {
                return true;
            }
        }

        //Determine if it's happening to a unit.
        var performer_unit_id = -1;

        if (DictHelper.try_get_int(data, KEY_PERFORMER_UNIT_ID, out performer_unit_id, false) &&
             performer_unit_id > 0)
        {
            var unit = (UnitBase)null;

            if (units.TryGetValue(performer_unit_id, out unit))
            {
                PerformerUnit = unit;
            }
        }

        return true;
    }
}
