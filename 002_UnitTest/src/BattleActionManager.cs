/*
 * Orders battle events so that each one starts only after the events it depends on have left the
 * queue. enqueue_event gives an event a new sequence ID and makes it depend on the last queued
 * action of its unit. It also makes it depend on the last still-queued event that touched any of
 * the same board tiles, then either triggers it at once or parks it for begin_events. The manager
 * learns of finished or cancelled events through static events wired in setup, and dequeue_event
 * then drops the event from waiting events' dependencies and starts those left with none. When the
 * queue drains in the outermost dequeue, the static queue-empty event fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class BattleActionManager
{
	/// <summary>
	/// Static, so it is shared by every manager instance and raised by whichever one empties its
	/// queue.
	/// </summary>
	public static Action on_battle_action_manager_queue_empty_event = null;
	/// <summary>
	/// Nesting depth of dequeue_event, which re-enters when a triggered event completes during
	/// begin_events; only the outermost call may report an empty queue.
	/// </summary>
	private int m_dequeue_count = 0;
	/// <summary>
	/// Queued and running events keyed by the sequence ID handed out in enqueue_event.
	/// </summary>
	private Dictionary<int, BattleEventBase> m_event_queue = new Dictionary<int, BattleEventBase>();
	private int m_last_sequence_id = 0;

	/// <summary>
	/// Last event enqueued on each board tile, indexed [column, row]; entries are not cleared on
	/// dequeue, so enqueue_event checks the queue before using one as a dependency.
	/// </summary>
	private BattleEventBase[,] m_effected_tiles = new BattleEventBase[7, 5];
	private List<BattleEventBase> m_unblocked_events = new List<BattleEventBase>(4);


	//! The amount of actions that are still waiting for dependencies or are being executed.
	public int NumActionsRemaining
	{
		get
		{
			return this.m_event_queue.Count;
		}
	}

	public void setup()
	{
		// The events are static, so shutdown must remove these handlers or the manager stays
		// subscribed and referenced after it is discarded.
		BattleEventBase.on_battle_event_cancel_event += this.on_battle_event_cancel_listener;
		BattleEventBase.on_battle_event_complete_event += this.on_battle_event_complete_listener;
	}

	public void shutdown()
	{
		BattleEventBase.on_battle_event_cancel_event -= this.on_battle_event_cancel_listener;
		BattleEventBase.on_battle_event_complete_event -= this.on_battle_event_complete_listener;
	}

	//! Returns if the action is still in the queue.
	public bool is_queued( BattleEventBase action )
	{
		return action != null && this.m_event_queue.ContainsKey( action.SequenceID );
	}

	//! Starts all of the actions that are appropriate to start events.
	public void begin_events()
	{
		while ( this.m_unblocked_events.Count > 0 )
		{
			BattleEventBase battle_event = this.m_unblocked_events.pop();

			// A listed event may have moved on since it was listed, so only those still Queued are
			// triggered.
			if ( battle_event.State == BattleActionState.Queued )
			{
				battle_event.trigger();
			}
		}
	}

	//! Adds the specified action to the queue. Actions are started immediately if they have no dependencies.
	public void enqueue_event( BattleEventBase battle_event, bool auto_begin = true )
	{
		if ( battle_event == null )
			return;

		if ( this.m_event_queue.ContainsKey( battle_event.SequenceID ) )
		{
			return;
		}

		int sequence_id = ++m_last_sequence_id;
		// Dependencies that already left the queue will never be dequeued again, so keeping them
		// would block this event for good.
		battle_event.Dependencies.RemoveAll( ( BattleEventBase x ) =>
			{
				return !this.m_event_queue.ContainsKey( x.SequenceID );
			} );

		if(battle_event is UnitActionBase)
        {
			UnitActionBase ua = battle_event as UnitActionBase;

			if(ua.Unit.ActionQueue.Count > 0)
            {
				// A unit's actions run in order: the new action waits on the last entry in its
				// unit's action queue.
				battle_event.Dependencies.add_unique(ua.Unit.ActionQueue.last(), false);
            }
        }

		foreach ( IntVector2 tile in battle_event.get_effected_tiles() )
		{
            if(!m_effected_tiles.is_index_valid_multi_dimensional(new[] { tile.Col, tile.Row }))
            {
                continue;
            }

			BattleEventBase previous_event = this.m_effected_tiles[tile.Col, tile.Row];

			//If there's a previous event on the tile, add it as a dependency if it's still in the queue.
			if ( previous_event != null && this.m_event_queue.ContainsKey( previous_event.SequenceID ) )
			{
				battle_event.Dependencies.add_unique( previous_event, false );
			}

			// The new event becomes the tile's latest, so the next event touching this tile waits
			// on it, chaining events per tile.
			this.m_effected_tiles[tile.Col, tile.Row] = battle_event;
		}

		this.m_event_queue[ sequence_id ] = battle_event;
		battle_event.on_queued( sequence_id );

		// With auto_begin false, an unblocked event is only listed, and the caller starts it later
		// through begin_events.
		if ( battle_event.Dependencies.Count == 0 )
			if ( auto_begin )
			{
				battle_event.trigger();
			}
			else
			{
				this.m_unblocked_events.add_unique( battle_event, false );
			}
	}

	public List<BattleEventBase> debug_get_events()
	{
		if ( !UnityEngine.Debug.isDebugBuild )
		{
			return null;
		}

		return this.m_event_queue.Values.OrderBy( ( BattleEventBase x ) =>
			   {
				   return x.SequenceID;
			   } ).ToList();
	}

	private void dequeue_event( BattleEventBase battle_event )
	{
		// An event that is not queued is ignored, so a second completion or cancel notice for it
		// does nothing.
		if ( !this.m_event_queue.Remove( battle_event.SequenceID ) )
		{
			return;
		}

		this.m_dequeue_count++;

		foreach ( KeyValuePair<int, BattleEventBase> kvp in this.m_event_queue )
		{
			// Events reporting IsActive keep their dependency lists untouched.
			if ( kvp.Value.IsActive )
			{
				continue;
			}

			kvp.Value.Dependencies.Remove( battle_event );

			if ( kvp.Value.Dependencies.Count == 0 )
			{
				this.m_unblocked_events.add_unique( kvp.Value, false );
			}
		}

		this.begin_events();
		this.m_dequeue_count--;

		// Example: A completes and the outer call raises the count to 1; begin_events triggers B,
		// which completes and re-enters at 2, and the inner call ends at 1, so only the outer call
		// fires the event.
		if ( this.m_dequeue_count == 0 && m_event_queue.Count == 0 )
		{
			if ( on_battle_action_manager_queue_empty_event != null )
			{
				on_battle_action_manager_queue_empty_event();
			}
		}
	}

	private void on_battle_event_cancel_listener( BattleEventBase battle_event )
	{
		this.dequeue_event( battle_event );
	}

	private void on_battle_event_complete_listener( BattleEventBase battle_event )
	{
		// Completions are passed on only for non-negative sequence IDs, while cancellations are
		// always passed on.
		if ( battle_event.SequenceID >= 0 )
		{
			this.dequeue_event( battle_event );
		}
	}
}
