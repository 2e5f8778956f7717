/*
 * Base for a socket client that sends named events with generated ids and routes incoming messages
 * to callbacks registered per message name. emit stamps each payload with an id, then sends it at
 * once when nothing is queued and CanEmit holds, or queues it otherwise. Sent events are kept by
 * id until an incoming message carries that id; that message records latency and drains the queue.
 * on_socket_event validates the request, error and data parts, then calls the message callback or
 * the error callback for that name. Subclasses supply connect, disconnect, CanEmit and the emit
 * override, and call the protected on_socket_* methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public abstract class SocketIOAdapterBase
{
  public const string KEY_DATA = "data";
  public const string KEY_ERROR = "err";
  public const string KEY_MESSAGE = "message";
  public const string KEY_NAME = "name";
  public const string KEY_REQUEST = "request";
  public const string KEY_TRIGGERED_BY = "triggered_by";
  public const string KEY_SOCKET_EVENT_ID = "socket_event_id";

  /// <summary>
  /// Request, player id and event id may be null when the incoming message lacks them.
  /// </summary>
  public delegate void MessageCallback(IDictionary data, IDictionary request, string triggered_player_id, string event_id);
  public delegate void ErrorCallback(string error_name, IDictionary request, string triggered_player_id, string event_id);

  public SocketIOAdapterBase()
  {
    EventQueue = new List<SocketEventInfo>(4);
    PingInfo = new PingInfo();
  }

  public List<SocketEventInfo> EventQueue { get; private set; }
  public PingInfo PingInfo { get; private set; }
  public double TimeLastEmit { get; protected set; } // Ping/latency is not truly accurate; this is for general purpose connection monitoring only
  public double TimeLastReceive { get; protected set; } // Same note as above for time
  public bool DebugDropEvents { get; private set; }

  protected Dictionary<string, MessageCallback> m_callbacks = new Dictionary<string, MessageCallback>();
  protected Dictionary<string, ErrorCallback> m_error_callbacks = new Dictionary<string, ErrorCallback>();

  /// <summary>
  /// Counts every event passed to emit, whether sent or queued, and supplies the numeric part of
  /// each event id.
  /// </summary>
  protected int m_num_queued_events;
  /// <summary>
  /// Counts events handed to emit(SocketEventInfo) and serves as the divisor of the latency
  /// average.
  /// </summary>
  protected int m_num_sent_events;
  /// <summary>
  /// Events that have been sent and not yet answered, keyed by event id.
  /// </summary>
  protected Dictionary<string, SocketEventInfo> m_sent_events = new Dictionary<string, SocketEventInfo>(4);
  protected string m_event_id_prefix = string.Empty;
  protected abstract bool CanEmit { get; }

  public abstract void connect(Dictionary<string, string> parameters);
  public abstract void disconnect();

  /// <summary>
  /// Removes the event from both the queue and the unanswered set, then sends queued events as far
  /// as CanEmit allows.
  /// </summary>
  public void cancel_event(string event_id)
  {
    EventQueue.RemoveAll(x => x.EventID == event_id);
    m_sent_events.Remove(event_id);
    emit_next_event();
  }

  /// <summary>
  /// Emits an event with no payload but its event id.
  /// </summary>
  public string emit(string message_name)
  {
    return emit(message_name, null);
  }

  public void cancel_queued_events()
  {
    EventQueue.Clear();
  }

  public string emit(string message_name, IDictionary data)
  {
    // Add the socket event id to the data
    string socket_event_id = string.Format("{0}_{1}", m_event_id_prefix, m_num_queued_events);
    // The id joins the prefix to the number of earlier emits, so prefix a with three earlier calls
    // gives a_3. A null payload becomes a new dictionary, while a passed-in dictionary is modified
    // in place to carry the id.
    if (data == null)
    {
      data = new Dictionary<string, object>(1);
    }
    data[KEY_SOCKET_EVENT_ID] = socket_event_id;

    SocketEventInfo event_info = new SocketEventInfo()
    {
      EventID = socket_event_id,
      EventName = message_name,
      Data = data
    };
    ++m_num_queued_events;

    // Sending directly only when the queue is empty keeps a new event from overtaking queued ones.
    if (EventQueue.Count == 0 && CanEmit)
    {
      emit(event_info);
      return socket_event_id;
    }

    // Queued events wait for emit_next_event, which runs when a tracked response arrives or an
    // event is cancelled.
    EventQueue.Add(event_info);

    if (on_socket_queue_event != null)
      on_socket_queue_event(event_info);

    return socket_event_id;
  }

  /// <summary>
  /// Callbacks for the same name are combined into one multicast delegate, so every registered
  /// callback runs, in registration order.
  /// </summary>
  public void register_callback(string message_name, MessageCallback callback, ErrorCallback error_callback = null)
  {
    if (string.IsNullOrEmpty(message_name))
      return;

    if (callback != null)
    {
      if (m_callbacks.ContainsKey(message_name))
        m_callbacks[message_name] += callback;
      else
        m_callbacks[message_name] = callback;
    }

    if (error_callback != null)
    {
      if (m_error_callbacks.ContainsKey(message_name))
        m_error_callbacks[message_name] += error_callback;
      else
        m_error_callbacks[message_name] = error_callback;
    }
  }

  public void unregister_all_callbacks()
  {
    m_callbacks.Clear();
    m_error_callbacks.Clear();
  }
  public void unregister_callback(string message_name, MessageCallback callback, ErrorCallback error_callback = null)
  {
    if (string.IsNullOrEmpty(message_name))
      return;

    // Removing the last delegate leaves null stored under the name; dispatch checks for null
    // before calling.
    if (callback != null && m_callbacks.ContainsKey(message_name) && m_callbacks[message_name] != null)
      m_callbacks[message_name] -= callback;

    if (error_callback != null && m_error_callbacks.ContainsKey(message_name) && m_error_callbacks[message_name] != null)
      m_error_callbacks[message_name] -= error_callback;
  }

  // INTERNAL
  public static event Action on_socket_connect_event;
  public static event Action on_socket_disconnect_event;
  public static event Action<SocketErrorType> on_socket_error_event;
  public static event Action<PingInfo> on_socket_ping_event;
  public static event Action<SocketEventInfo> on_socket_queue_event;

  // This is for debug purposes only. This way we can't accidentally have this drop events in production since we will only compile the debug code in.
  [Conditional("UNITY_EDITOR"), Conditional("DEBUG")]
  public void debug_drop_events(bool drop_events)
  {
    DebugDropEvents = drop_events;
  }

  /// <summary>
  /// Stamps the send time, increments the sent count and keeps the event by id until a response
  /// with that id arrives.
  /// </summary>
  protected virtual void emit(SocketEventInfo event_info)
  {
    event_info.TimeSent = Main.CurrentTime;
    TimeLastEmit = event_info.TimeSent;
    ++m_num_sent_events;
    m_sent_events[event_info.EventID] = event_info;
  }

  protected void emit_next_event()
  {
    // Sends as many queued events as CanEmit allows in one pass.
    while (EventQueue.Count > 0 && CanEmit)
    {
      SocketEventInfo event_info = EventQueue.pop();
      emit(event_info);
    }
  }

  protected void on_event_finished(SocketEventInfo event_info, bool timed_out)
  {
    // Only an event still tracked as sent triggers draining; unknown or already finished events
    // are ignored.
    if (event_info == null || !m_sent_events.Remove(event_info.EventID))
      return;
    emit_next_event();
  }

  protected void on_socket_connect()
  {
    TimeLastReceive = Main.CurrentTime;

    if (on_socket_connect_event != null)
      on_socket_connect_event();
  }

  protected void on_socket_disconnect()
  {
    // Unsent events are dropped on disconnect, while events already sent stay in m_sent_events.
    EventQueue.Clear();

    if (on_socket_disconnect_event != null)
      on_socket_disconnect_event();
  }

  protected void on_socket_error(SocketErrorType error_type)
  {
    if (on_socket_error_event != null)
      on_socket_error_event(error_type);
  }

  protected void on_socket_event(string message_name, IDictionary data)
  {
    // Dropping incoming events requires both the debug flag and a debug build.
    if (DebugDropEvents && UnityEngine.Debug.isDebugBuild)
      return;

    TimeLastReceive = Main.CurrentTime;

    // The matching sent event is finished here, before any validation, so even an error reply
    // completes it and records latency.
    string event_id = handle_response(data);

    string triggered_by = null;
    if (data != null && data.Contains(KEY_TRIGGERED_BY))
      triggered_by = data[KEY_TRIGGERED_BY] as string;

    // Handle request
    IDictionary request = null;
    // A request that is present but not a dictionary is treated as an error with no details.
    if (data != null && data.Contains(KEY_REQUEST) && data[KEY_REQUEST] != null)
    {
      request = data[KEY_REQUEST] as IDictionary;
      if (request == null)
      {
        handle_game_error(message_name, null, request, triggered_by, event_id);
        return;
      }
    }

    // Handle error
    object error = null;
    // A null err value counts as no error.
    if (data != null && DictHelper.try_get_object(data, KEY_ERROR, out error, false))
    {
      if (error != null)
      {
        handle_game_error(message_name, error, request, triggered_by, event_id);
        return;
      }
    }

    // Lastly, we process and pass the data to the callback
    IDictionary message_data = null;
    // Missing or null data reaches the callback as null, while non-dictionary data takes the error
    // path.
    if (data != null && data.Contains(KEY_DATA))
    {
      object message_data_obj = data[KEY_DATA];
      if (message_data_obj != null)
      {
        message_data = message_data_obj as IDictionary;
        if (message_data == null)
        {
          handle_game_error(message_name, null, request, triggered_by, event_id);
          return;
        }
      }
    }

    // On demand callback list
    try
    {
      // Exceptions thrown by callbacks are caught and discarded here, so they never propagate to
      // the caller of on_socket_event.
      MessageCallback callback = null;
      if (m_callbacks.TryGetValue(message_name, out callback) && callback != null)
      {
        callback(message_data, request, triggered_by, event_id);
      }
    }
    catch (Exception)
    {
    }
  }

  // INTERNAL

  private void update_latency(SocketEventInfo event_info)
  {
    PingInfo.LastEventID = event_info.EventID;

    // http://en.wikipedia.org/wiki/Moving_average
    PingInfo.Latency = Main.CurrentTime - event_info.TimeSent;
    // This keeps a running mean over m_num_sent_events. With an average of 0.2, four sent events
    // and a new latency of 0.6, the average becomes 0.2 + (0.6 - 0.2) / 4 = 0.3.
    PingInfo.LatencyAvg += (PingInfo.Latency - PingInfo.LatencyAvg) / m_num_sent_events;
    if (PingInfo.Latency > PingInfo.LatencyMax)
    {
      PingInfo.LatencyMax = PingInfo.Latency;
    }

    if (on_socket_ping_event != null)
      on_socket_ping_event(PingInfo);
  }

  private string handle_response(IDictionary data)
  {
    string event_id;
    // Returns null when the message has no usable id. It returns the id even for untracked events,
    // so callbacks still receive it.
    if (!DictHelper.try_get_object(data, KEY_SOCKET_EVENT_ID, out event_id, false))
      return null;

    if (string.IsNullOrEmpty(event_id))
      return null;

    SocketEventInfo event_info = null;
    if (!m_sent_events.TryGetValue(event_id, out event_info))
      return event_id;

    update_latency(event_info);
    on_event_finished(event_info, false);
    return event_id;
  }

  private void handle_game_error(string message_name, object error, IDictionary request, string triggered_player_id, string event_id)
  {
    string error_name = string.Empty;
    string error_message = string.Empty;

    // Parse the error to handle the different formats we get from the server
    // 1. A string containing the error message
    // 2. A dictionary containing the name and message
    if (error is string)
    {
      error_message = error as string;
    }
    else if (error is IDictionary)
    {
      IDictionary error_dict = error as IDictionary;
      if (error_dict.Contains(KEY_NAME))
        error_name = error_dict[KEY_NAME] as string;
      if (error_dict.Contains(KEY_MESSAGE))
        error_message = error_dict[KEY_MESSAGE] as string;
    }

    ErrorCallback error_callback;
    // The callback receives only the parsed name, so a string error or a null error arrives with
    // an empty name.
    if (m_error_callbacks.TryGetValue(message_name, out error_callback) && error_callback != null)
    {
      error_callback(error_name, request, triggered_player_id, event_id);
    }
  }
}
