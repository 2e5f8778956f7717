using System;
using System.Collections;
using System.Collections.Generic;

//a Battle UnitAction is an event associated with a unit
public abstract class UnitActionBase : BattleEventBase
{
    private const string KEY_POSITION = "position";
    private const string KEY_UNIT_ID = "unit_id";

    //BEGIN ACTION EVENT
    //called when an action has been initiated and the battle is good to go
    //THIS IS NOT ALWAYS SENT
    public static Action<UnitActionBase> on_unit_action_begin_event = null;

    //COMPLETE ACTION EVENT
    //called when an action has ended 
    //THIS IS NOT ALWAYS SENT
    public static Action<UnitActionBase> on_unit_action_complete_event = null;

    //QUEUE ACTION EVENT
    //called when an action has been queued but hasn't started yet
    public static Action<UnitActionBase> on_unit_action_queue_event = null;

    //TRIGGER ACTION EVENT
    //called when an action has been called but hasn't started and won't start for some time
    public static Action<UnitActionBase> on_unit_action_trigger_event = null;

    //all units deal with an action that is unit based. 
    //the base action contains the unit, the unit activation group that it belongs to and any subactions associated with a given play
    public UnitBase Unit { get; protected set; }

    public UnitActionBase(string name) : base(name) { }

    public UnitActionBase(string name, UnitBase unit)
        : base(name)
    {
        Unit = unit;
        Position = unit.BoardPosition;
    }

    /// <summary>
    /// If the unit id is missing or unknown, Unit stays null and IsValid is false; subclasses check
    /// Unit before reading further.
    /// </summary>
    public UnitActionBase(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict) 
        : base(battle, event_dict)
    {
        IDictionary data = get_data_dictionary(event_dict);
        if (data == null)
        {
            return;
        }
        int id = -1;
        if (!DictHelper.try_get_int(data, KeyUnitID, out id))
        {
            return;
        }

        UnitBase unit = null;
        if (!units.TryGetValue(id, out unit))
        {
            return;
        }

        Unit = unit;

        // Subclasses return null from KeyPosition to skip reading a position, which makes the
        // action fall back to the unit's current tile.
        if (!string.IsNullOrEmpty(KeyPosition))
        {
            Position = IntVector2.create(data[KeyPosition]);
        }

        if (Position == null)
        {
            Position = Unit.BoardPosition;
        }
    }

    //start of an animation
    public override void trigger()
    {
        // Guards against triggering twice while the action is already running.
        if (IsActive)
        {
            return;
        }

        if (on_unit_action_trigger_event != null)
        {
            on_unit_action_trigger_event(this);
        }

        base.trigger();
    }

    /// <summary>
    /// Unit is not checked here, so this must not be called on an action where IsValid is false.
    /// </summary>
    public override void cancel()
    {
        Unit.cancel_action(this);

        base.cancel();
    }

    public virtual UnitAnimStateType AnimationType { get { return UnitAnimStateType.Invalid; } }

    public override bool IsValid { get { return Unit != null; } }
    protected virtual string KeyPosition { get { return KEY_POSITION; } }
    protected virtual string KeyUnitID { get { return KEY_UNIT_ID; } }

    public override IEnumerable<IntVector2> get_effected_tiles()
    {
        yield return Position;
    }

    public override void on_queued(int sequence_id)
    {
        base.on_queued(sequence_id);

        // The unit is told about the action before the queue listeners run, so listeners see the
        // unit's updated queue.
        Unit.enqueue_action(this);

        if (on_unit_action_queue_event != null)
        {
            on_unit_action_queue_event(this);
        }
    }

    protected override void on_begin()
    {
        //tell our unit that we're starting off our action
        Unit.begin_action(this);

        if (on_unit_action_begin_event != null)
        {
            on_unit_action_begin_event(this);
        }
    }

    protected override void on_complete()
    {
        Unit.complete_action(this);

        if (on_unit_action_complete_event != null)
        {
            on_unit_action_complete_event(this);
        }
    }
}
