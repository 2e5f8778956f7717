/*
 * Creates server calls and controls the order in which they are sent. A call whose action modifies
 * data becomes the single blocking action. While it is in flight, every later call waits in
 * s_queue, read-only or not. The listener attached to each created call records failures, clears
 * the block and sends queued calls. setup must run first; before that, sends return null or do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class RESTfulServerCallManager
{
	public static List<RESTfulServerCallBase> FailedCallList { get; private set; }
	public static List<RESTfulServerCallFake> FakeCallList { get; private set; }
	public static bool IsSetup { get; private set; }
	public static bool UseFakeCalls { get; private set; }
	/// <summary>
	/// Error codes treated as expected outcomes. The finished listener never records them as
	/// failures, and validate_response accepts them only when no keys are required.
	/// </summary>
	private static List<RESTfulServerCallBase.ErrorCode> ERROR_WHITELIST = new List<RESTfulServerCallBase.ErrorCode>() { RESTfulServerCallBase.ErrorCode.USER_CANCELED_MATCH, RESTfulServerCallBase.ErrorCode.USER_DATA_EXISTS };
	private static RESTfulServerCallBase s_blocking_action = null;
	private static List<RESTfulServerCallBase> s_queue = new List<RESTfulServerCallBase>(10);

	public static void setup(bool use_fake_calls=false)
	{
		// A second setup is ignored even with a different use_fake_calls value; shutdown must run
		// before switching.
		if( IsSetup )
		{
			return;
		}

		FailedCallList = new List<RESTfulServerCallBase>(10);
		UseFakeCalls = use_fake_calls;
		if( use_fake_calls )
		{
			FakeCallList = new List<RESTfulServerCallFake>();
		}
		IsSetup = true;
	}

	public static void shutdown()
	{
		IsSetup = false;
		UseFakeCalls = false;
		FailedCallList = null;
		FakeCallList = null;
		s_blocking_action = null;
		s_queue.Clear();
	}

	/// <summary>
	/// Detaching the listener means the blocking call's eventual reply neither releases the queue
	/// nor records a failure.
	/// </summary>
	public static void cancel_queued_calls()
	{
		s_queue.Clear();
		if( s_blocking_action != null )
		{
			s_blocking_action.on_call_finished_event -= on_call_finished_listener;
			s_blocking_action = null;
		}
	}

	public static void flush_failed_calls()
	{
		FailedCallList.Clear();
	}

	/// <summary>
	/// Goes through the same queue logic but adds no subscriptions; the call keeps the handlers it
	/// already has.
	/// </summary>
	public static void resend(RESTfulServerCallBase server_call)
	{
		send(server_call);
	}

	public static RESTfulServerCallBase send(RESTfulActionType action, Dictionary<string,object> additional_data = null)
	{
		return send(action, additional_data, null);
	}

	public static RESTfulServerCallBase send(RESTfulActionType action, Action<GCServerRelay> callback)
	{
		return send(action, null, callback);
	}

	public static RESTfulServerCallBase send(RESTfulActionType action, Dictionary<string,object> additional_data, Action<GCServerRelay> callback)
	{
		if( ! IsSetup )
		{
			return null;
		}
		
		RESTfulServerCallBase server_call = create_server_call(action, additional_data);
		if( callback != null )
		{
			// The caller's callback is subscribed before the manager's listener, so it runs before
			// the block is released and queued calls go out.
			server_call.on_call_finished_event += callback;
		}
		server_call.on_call_finished_event += on_call_finished_listener;
		send(server_call);
		return server_call;
	}

	/// <summary>
	/// A whitelisted code passes only when no keys are required, so USER_CANCELED_MATCH with a
	/// required key fails. Otherwise the code must be None and ResponseData must hold every key.
	/// Failures are passed to FailedCallList.add_unique.
	/// </summary>
	public static bool validate_response(this RESTfulServerCallBase server_call, params string[] required_keys)
	{
		if( server_call == null )
		{
			return false;
		}

		bool is_success = false;
		if( ERROR_WHITELIST.Contains(server_call.ResponseErrorCode) )
		{
			is_success = required_keys == null || required_keys.Length == 0;
		}
		else if( server_call.ResponseErrorCode != RESTfulServerCallBase.ErrorCode.None )
		{
			is_success = false;
		}
		else
		{
			is_success = DictHelper.contains_all_keys(server_call.ResponseData, required_keys);
		}

		if ( ! is_success )
		{
			FailedCallList.add_unique(server_call);
		}
		return is_success;
	}

	private static RESTfulServerCallBase create_server_call(RESTfulActionType action, Dictionary<string,object> additional_data)
	{
		return UseFakeCalls ? new RESTfulServerCallFake(action, additional_data)
							: new RESTfulServerCall(action, additional_data);
	}

	private static void send(RESTfulServerCallBase server_call)
	{
		if( ! IsSetup )
		{
			return;
		}

		if( s_blocking_action != null )
		{
			s_queue.Add(server_call);
		}
		else
		{
			if( server_call.ModifiesData )
			{
				s_blocking_action = server_call;
			}
			server_call.send();
		}
	}

	private static void send_next_calls()
	{
		RESTfulServerCallBase next = null;
		// Read-only calls are sent one after another. The first data-modifying call taken becomes
		// the new block and stops the loop, leaving the rest queued.
		while( s_blocking_action == null && s_queue.Count > 0 )
		{
			next = s_queue.pop();
			send(next);
		}
	}

	private static void on_call_finished_listener(GCServerRelay relay)
	{
		RESTfulServerCallBase server_call = relay as RESTfulServerCallBase;
		if( server_call == null ) return;

		if( server_call.ResponseErrorCode != RESTfulServerCallBase.ErrorCode.None
		   && ! ERROR_WHITELIST.Contains(server_call.ResponseErrorCode) )
		{
			FailedCallList.add_unique(server_call);
		}

		if( s_blocking_action == server_call )
		{
			s_blocking_action = null;
			send_next_calls();
		}
	}
}
