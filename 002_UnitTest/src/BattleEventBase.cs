using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node in the battle event tree. Children wait in PendingEvents and are triggered and removed by
/// their parent, while Dependencies holds parents that must start before a child can trigger.
/// </summary>
public class BattleEventBase
{
    //The entire event.
    private const string KEY_DATA = "data";

    //// Action attributes.
    private const string KEY_EVENT_ID = "event_id"; //Num.
    private const string KEY_NAME = "name"; //String.
    public const string KEY_PARENT_ID = "parent_id";

    // Sub event.
    private const string KEY_POSITION = "position";

    private bool m_has_triggered_flyoffs = false;

    //The constructors.
    public BattleEventBase(string name)
    {
        this.Name = name;
        this.ID = -1;
        this.ParentID = -1;
        this.PendingEvents = new List<BattleEventBase>();
        this.Dependencies = new List<BattleEventBase>(4);
    }
    /// <summary>
    /// Builds from a server record. On any missing or unreadable required field it returns early
    /// with ID left at -1, so IsValid is false and the lists stay null.
    /// </summary>
    public BattleEventBase(Battle battle, IDictionary event_dict)
    {
        this.ID = -1;
        this.ParentID = -1;

        var keys = new string[] { KEY_DATA, KEY_EVENT_ID, KEY_NAME };

        // Ensure we have all of the data fields we need.
        if (!DictHelper.contains_all_keys(event_dict, keys))
        {
            return;
        }

        var ID = 0;

        // Set the ID of the action.
        if (!DictHelper.try_get_int(event_dict, KEY_EVENT_ID, out ID, true))
        {
            return;
        }

        this.ID = ID;

        var name = (string)null;

        // Name is optional here, so an unreadable name leaves it null and ToString prints an empty
        // name.
        if (DictHelper.try_get_object(event_dict, KEY_NAME, out name, true))
        {
            this.Name = name;
        }

        // Treat the parent action ID well, if its not there, default to -1.
        if (DictHelper.try_get_int(event_dict, KEY_PARENT_ID, out ID, false))
        {
            this.ParentID = ID;
        }

        var data_obj = get_data_dictionary(event_dict);

        if (data_obj != null &&
            data_obj.Contains(KEY_POSITION))
        {
            this.Position = IntVector2.create(data_obj[KEY_POSITION]);
        }

        // The lists are only created after every early return, so callers must check IsValid
        // before touching PendingEvents or Dependencies.
        this.PendingEvents = new List<BattleEventBase>();
        this.Dependencies = new List<BattleEventBase>(4);
    }

    public static event System.Action<BattleEventBase> on_battle_event_cancel_event;

    public static event System.Action<BattleEventBase> on_battle_event_complete_event;

    // Fly offs.
    public static System.Action<BattleEventBase> on_battle_event_flyoff_trigger_event = null;

    public static event System.Action<BattleEventBase> on_battle_event_preview_event;

    public List<BattleEventBase> Dependencies { get; private set; }
    public int ID { get; private set; }

    public string Name { get; private set; }

    public BattleEventBase Parent { get; protected set; }
    public int ParentID { get; protected set; }

    public List<BattleEventBase> PendingEvents { get; private set; }
    public IntVector2 Position { get; protected set; }

    public int SequenceID { get; private set; }
    public BattleActionState State { get; private set; }

    /// <summary>
    /// Whether this event is a probalistic one.
    /// </summary>
    public virtual bool IsProbabalistic { get { return false; } }

    /// <summary>
    /// Is this action part of a series of damages to a unit?
    /// </summary>
    public virtual bool IsSerial { get { return false; } }

    /// <summary>
    /// Whether this event is a splash damage effect.
    /// </summary>
    public virtual bool IsSplash { get { return false; } }

    public virtual bool IsValid { get { return ID >= 0; } }
    public bool IsActive { get { return State == BattleActionState.Active; } }

    /// <summary>
    /// Get the abstract representation of this object as a string.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}({1})", Name, ID);
    }

    /// <summary>
    /// Add the given sub event to the action at the appropriate level.
    /// </summary>
    /// <remarks>
    /// This method doesn't handle intra-battle events like end-turn.
    /// Override and do so if you want.
    /// </remarks>
    /// <param name="sub_event"></param>
    /// <returns>true if the sub-event was placed into this anywhere in this action.</returns>
    public virtual bool apply_sub_event(BattleEventBase sub_event)
    {
        // Refusing self-insertion keeps an event from becoming its own child and recursing
        // forever.
        if (sub_event == this)
        {
            return false;
        }

        if (PendingEvents.Contains(sub_event))
        {
            return true; //We've already been queued but more events are being queued off this.
        }

        // A direct child is placed here. Otherwise the search goes depth first through the pending
        // children, and the first match wins.
        if (sub_event.ParentID == ID)
        {
            PendingEvents.Add(sub_event);
            sub_event.Parent = this;

            //This action is already queued, which means we need to manage its dependencies directly.
            if (State == BattleActionState.Queued)
            {
                sub_event.Dependencies.add_unique(this, false);
            }

            return true;
        }

        // Events already triggered have been removed from PendingEvents, so a sub event whose
        // parent has already run is never placed and false is returned.
        for (var i = 0; i < PendingEvents.Count; ++i)
        {
            if (PendingEvents[i].apply_sub_event(sub_event))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Return a list of all tiles affected by this action.
    /// </summary>
    public virtual IEnumerable<IntVector2> get_effected_tiles()
    {
        yield break;
    }

    /// <summary>
    /// Return a list of all targets (units or towers) that this action targets.
    /// </summary>
    /// <remarks>
    /// This is supposed to be consecutive and non-splash data, however, 
    /// don't count on it. 
    ///
    /// This isn't recursive.
    /// </remarks>
    public virtual void get_target_tiles(ref List<IntVector2> targets)
    {
        if (targets == null)
        {
            targets = new List<IntVector2>();
        }
        else
        {
            targets.Clear();
        }

        //Walk over each pending event. Targeted events may be splash, but we don't count those.
        for (var i = 0; i < PendingEvents.Count; ++i)
        {
            var targeted_event = PendingEvents[i] as BattleEventTargeted;

            if (targeted_event == null ||
                targeted_event.IsSplash)
            {
                continue;
            }

            targets.Add(targeted_event.Position);
        }
    }

    public virtual void trigger()
    {
        //Don't trigger this twice. Don't trigger dependents that aren't ready within.
        if (IsActive ||
            Dependencies.Count != 0)
        {
            return;
        }

        begin();
    }

    /// <summary>
    /// Triggers the child at board_position. If none matches and splash is allowed, or the position
    /// is this event's own, it falls back to the first pending child. A null position triggers
    /// nothing.
    /// </summary>
    public virtual void trigger_sub_events(IntVector2 board_position, bool trigger_splash)
    {
        var sub_event_index = PendingEvents.FindIndex(x => (x.Position == board_position));

        if (!PendingEvents.is_index_valid(sub_event_index))
        {
            //Given null as a position, nothing is triggered.
            if (board_position == null)
            {
                return;
            }

            if (!trigger_splash &&
                board_position != Position)
            {
                return;
            }

            //Nothing pending to trigger.
            if (PendingEvents.Count == 0)
            {
                return;
            }

            sub_event_index = 0;
        }

        trigger_sub_events(sub_event_index, trigger_splash);
    }

    /// <summary>
    /// Triggers the child at board_position with the splash events that follow it, as a hit does.
    /// </summary>
    public void trigger_sub_events(IntVector2 board_position)
    {
        trigger_sub_events(board_position, true);
    }

    /// <summary>
    /// Preview the next event. Override this method to add other functionality.
    /// </summary>
    public virtual void preview()
    {
        if (on_battle_event_preview_event != null)
        {
            on_battle_event_preview_event(this);
        }

        // Outcomes of probabilistic events are not known in advance, so their subtree is not
        // previewed.
        if (IsProbabalistic)
        {
            return;
        }

        for (var i = 0; i < PendingEvents.Count; ++i)
        {
            PendingEvents[i].preview();
        }
    }

    /// <summary>
    /// Cancel marks the event Complete without calling on_complete or firing the complete event, so
    /// complete listeners never see it.
    /// </summary>
    public virtual void cancel()
    {
        State = BattleActionState.Complete;

        if (on_battle_event_cancel_event != null)
        {
            on_battle_event_cancel_event(this);
        }
    }

    public virtual void on_queued(int sequence_id)
    {
        // Only a Ready event is queued, so queuing twice does not overwrite SequenceID.
        if (State != BattleActionState.Ready)
        {
            return;
        }

        State = BattleActionState.Queued;
        SequenceID = sequence_id;

        //Until started, we bind our dependents with ourself.
        for (var i = 0; i < PendingEvents.Count; ++i)
        {
            PendingEvents[i].Dependencies.add_unique(this, false);
        }
    }

    /// <summary>
    /// State must be Active before on_begin, because the default on_begin completes at once and
    /// trigger rejects Active events.
    /// </summary>
    public void begin()
    {
        State = BattleActionState.Active;
        on_begin();

        // Null matches no child position and then returns early, so begin itself triggers no
        // children. Subclasses trigger them in on_begin.
        trigger_sub_events(null, false);
    }

    public void complete()
    {
        State = BattleActionState.Complete;
        on_complete();

        if (on_battle_event_complete_event != null)
        {
            on_battle_event_complete_event(this);
        }
    }

    /// <summary>
    /// Find the first ancestor of the given class type.
    /// </summary>
    public T find_ancestor<T>() where T : BattleEventBase
    {
        var parent = Parent;

        while (parent != null)
        {
            if (parent is T)
            {
                break;
            }

            parent = parent.Parent;
        }

        return parent as T;
    }

    /// <summary>
    /// The guard flag keeps this once per event even when both a parent recursion and the event's
    /// own on_begin reach it.
    /// </summary>
    public void trigger_flyoffs()
    {
        if (m_has_triggered_flyoffs)
        {
            return;
        }

        m_has_triggered_flyoffs = true;

        for (var i = 0; i < PendingEvents.Count; ++i)
        {
            var sub_event = PendingEvents[i];

            if (sub_event is BattleEventTargeted)
            {
                sub_event.trigger_flyoffs();
            }
        }

        // Trigger after sub so full tree is triggered before we apply modify property
        if (on_battle_event_flyoff_trigger_event != null)
        {
            on_battle_event_flyoff_trigger_event(this);
        }
    }

    /// <summary>
    /// Sums over the whole pending subtree, so children already triggered and removed are no longer
    /// counted.
    /// </summary>
    protected virtual void calculate_damage_stats(DamageStats damage_stats, IDamageSource performer)
    {
        if (damage_stats == null)
        {
            return;
        }

        for (var i = 0; i < PendingEvents.Count; ++i)
        {
            var sub_event = PendingEvents[i];
            sub_event.calculate_damage_stats(damage_stats, performer);
        }
    }

    /// <summary>
    /// Called from begin().
    /// </summary>
    protected virtual void on_begin()
    {
        complete();
    }

    /// <summary>
    /// Called from complete().
    /// </summary>
    protected virtual void on_complete()
    {
    }

    protected IDictionary get_data_dictionary(IDictionary event_dict)
    {
        var data_dict = event_dict[KEY_DATA] as IDictionary;

        return data_dict;
    }

    /// <summary>
    /// Execute the given sub-event and remove it.
    /// Triggers splash events immediately, subsequently, afterwards.
    /// </summary>
    protected void trigger_sub_events(int sub_event_index, bool trigger_splash)
    {
        if (!PendingEvents.is_index_valid(sub_event_index))
        {
            return;
        }

        do
        {
            var sub_event = PendingEvents[sub_event_index];
            sub_event.Dependencies.Remove(this);
            sub_event.trigger();
            PendingEvents.RemoveAt(sub_event_index);
        }
        //Keep going while the following events are splash events.
        while (trigger_splash &&
               sub_event_index < PendingEvents.Count &&
               PendingEvents[sub_event_index].IsSplash);
    }
}
