/*
 * Sends real server calls. Each request is filled with device and account identifiers, static send
 * and receive events are raised around the exchange, and responses go up to the base class before
 * the server time is applied. All instances share one Dispatch connection kept in static fields.
 * update_url replaces that connection only when the configured RESTful URL changes, and both the
 * constructor and a version override refresh it. start_session builds a separate session-start
 * request that does not go through this class.
 */
using System;
using System.Collections.Generic;

public class RESTfulServerCall : RESTfulServerCallBase
{
	private const string KEY_ADVERTISER_ID = "advertiser_id";
	private const string KEY_GC_ID = "gc_id";
	private const string KEY_SESSION_TOKEN = "session_token";
	private const string KEY_VENDOR_ID = "vendor_id";

	/// <summary>
	/// The URL the shared connection was opened for; update_url compares against it to skip
	/// reconnecting when nothing changed.
	/// </summary>
	private static string s_full_url = null;
	private static Dispatch s_dispatch = null;

	public static event Action<RESTfulActionType, Dictionary<string,object>> on_restful_server_call_receive_event = null;
	public static event Action<RESTfulActionType, Dictionary<string,object>> on_restful_server_call_send_event = null;


	#region Creation

	public RESTfulServerCall(RESTfulActionType action, Dictionary<string,object> additional_data = null)
		: base(action, additional_data)
	{
		update_url();
	}

	/// <summary>
	/// Posts straight through AccountsApiRelay, so it bypasses RESTfulServerCallManager's queue.
	/// gc_id and session_token are added only when non-empty, and the callback wrapper ignores the
	/// finished relay.
	/// </summary>
	public static void start_session(Action callback = null)
	{
		Dictionary<string,object> data = new Dictionary<string, object>() {
				{ KEY_ACTION, "session/start" },
				{ KEY_ADVERTISER_ID, DeviceUtilities.AdvertiserID },
				{ KEY_VENDOR_ID, DeviceUtilities.vendor_id },
		};
		if( !string.IsNullOrEmpty(AccountsManager.Instance.GCID) )
		{
			data[KEY_GC_ID] = AccountsManager.Instance.GCID;
		}
		if( !string.IsNullOrEmpty(AccountsManager.Instance.SessionToken) )
		{
			data[KEY_SESSION_TOKEN] = AccountsManager.Instance.SessionToken;
		}
		AccountsApiRelay dispatch = new AccountsApiRelay(data);
		if( callback != null )
		{
			dispatch.on_call_finished_event += delegate(GCServerRelay obj)
			{ 
				callback();
			};
		}
		dispatch.send();
	}

	#endregion


	#region RESTfulServerCallBase

	public override void send()
	{
		// With no connection the call finishes at once without sending. base.send is not run, so
		// SendAttempts and the response fields keep their previous values.
		if( s_dispatch != null )
		{
			// base.send runs first because it creates Data when null and writes the action route;
			// the identity fields below are then added to that dictionary.
			base.send();

			Data[KEY_ADVERTISER_ID] = DeviceUtilities.AdvertiserID;
			Data[KEY_VENDOR_ID] = DeviceUtilities.vendor_id;
			if( !string.IsNullOrEmpty(AccountsManager.Instance.GCID) )
			{
				Data[KEY_GC_ID] = AccountsManager.Instance.GCID;
			}
			if( !string.IsNullOrEmpty(AccountsManager.Instance.SessionToken) )
			{
				Data[KEY_SESSION_TOKEN] = AccountsManager.Instance.SessionToken;
			}

			if( on_restful_server_call_send_event != null )
			{
				on_restful_server_call_send_event(ActionType, Data);
			}

			set_dispatch_controls(s_dispatch);
			s_dispatch.send(Data, process_server_response);
		}
		else
		{
			invoke_on_call_finished_event();
		}
	}
	
	/// <summary>
	/// Receive listeners get the raw response before the base class sets the error fields. The
	/// clock is set last, after the base call returns, which may already have raised the finished
	/// event.
	/// </summary>
	protected override void process_server_response(Dictionary<string,object> server_response)
	{
		if( on_restful_server_call_receive_event != null )
		{
			on_restful_server_call_receive_event(ActionType, server_response);
		}
		base.process_server_response(server_response);
		if( ServerTime.HasValue )
		{
			Main.set_time(ServerTime.Value);
		}
	}

	/// <summary>
	/// Called by the base class when response data carries an override value, just before it
	/// resends, so the resend reads the refreshed URL.
	/// </summary>
	protected override void on_version_override(int version_override)
	{
		EnvironmentManager.VersionOverride = version_override.ToString();
		update_url();
	}
	#endregion


	#region Utilities
	private void set_dispatch_controls(Dispatch dispatch)
	{
		dispatch.set_control("GCServerCallSystemVersion", 2);
	}

	private void update_url()
	{
		string url = EnvironmentManager.RESTfulURL;
		if( s_full_url != url )
		{
			s_dispatch = Dispatch.connect(url, string.Empty);
			s_full_url = url;
		}
	}
	#endregion
}
