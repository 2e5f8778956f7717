/*
 * Test double for the socket adapter: it never connects, always reports that it can emit, and
 * sends nothing. Its emit override skips the base bookkeeping and raises on_socket_emit_event, so
 * tests observe outgoing events there. socket_event injects incoming messages, and on_connect,
 * on_error and disconnect fire the base events.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class SocketIOAdapterFake : SocketIOAdapterBase
{
  public SocketIOAdapterFake()
  {
  }

  public Dictionary<string, SocketEventInfo> SentEvents { get { return m_sent_events; } }

  protected override bool CanEmit
  {
    get
    {
      return true;
    }
  }

  public override void connect(Dictionary<string, string> parameters)
  {
  }

  public override void disconnect()
  {
    on_socket_disconnect();
  }

  public void on_connect()
  {
    on_socket_connect();
  }

  public void on_error()
  {
    on_socket_error(SocketErrorType.Unknown);
  }

  public void socket_event(string event_name, IDictionary data)
  {
    on_socket_event(event_name, data);
  }
  public void socket_event(string event_name, string json)
  {
    // The JSON must parse to a Dictionary<string, object>; any other result type makes the cast
    // throw.
    on_socket_event(event_name, (Dictionary<string, object>)json.dictionary_from_json());
  }

  public static event Action<SocketEventInfo> on_socket_emit_event;

  protected override void emit(SocketEventInfo event_info)
  {
    if (on_socket_emit_event != null)
      on_socket_emit_event(event_info);
  }
}
