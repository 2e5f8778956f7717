/*
 * Connects to the battle server over Socket.IO through BestHTTP, on top of SocketIOAdapterBase,
 * which holds the event queue and send and receive times. connect builds the socket with the
 * player and client query parameters and opens it, and the Connect event starts a per-frame
 * heartbeat coroutine. That loop sends queued events at most once per EMIT_COOLDOWN and sends a
 * heartbeat after HEARTBEAT_DELAY without an emit. It disconnects when a sent event gets no reply
 * within TIMEOUT_DELAY. Incoming events go first to the static listeners and then to the base
 * class as a dictionary. disconnect closes the socket, ends the loop and unsubscribes from the
 * session events.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using BestHTTP;
using BestHTTP.SocketIO;
using BestHTTP.SocketIO.Transports;

using PlatformSupport.Collections.ObjectModel;



public class SocketIOAdapter : SocketIOAdapterBase {
    private const string CLIENT_TYPE = "unity";
    private const float EMIT_COOLDOWN = 0.1f;
    private const string EVENT_HEARTBEAT = "heartbeat";
    /// <summary>
    /// Seconds without an emit before a heartbeat is sent.
    /// </summary>
    private const float HEARTBEAT_DELAY = 40.0f;
    private const string KEY_CLIENT_TYPE = "client_type";
    private const string KEY_PLAYER_ID = "player_id";
    /// <summary>
    /// Seconds to wait for any reply after the last emit before giving up.
    /// </summary>
    private const float TIMEOUT_DELAY = 8.0f;

    private SocketManager m_socket_manager;
    /// <summary>
    /// Stays at Double.MaxValue after connect, so no heartbeat is sent until the first emit sets a
    /// real deadline.
    /// </summary>
    private double m_time_next_heartbeat;



    public static event Action<string, string> on_socket_io_receive_event;
    public static event Action<SocketEventInfo> on_socket_io_send_event;



    /// <summary>
    /// For example, after an emit at 10.0, the next one can go at 10.1 or later.
    /// </summary>
    protected override bool CanEmit {
        get { return m_socket_manager != null && Main.CurrentTime >= TimeLastEmit + EMIT_COOLDOWN; }
    }


    /// <summary>
    /// The player id from parameters is stored in m_event_id_prefix. All parameters are added to
    /// the query next to client_type. Automatic connection and reconnection are off, and handlers
    /// are registered before Open is called explicitly.
    /// </summary>
    public override void connect(Dictionary<string, string> parameters) {
        parameters.TryGetValue(SocketIOAdapter.KEY_PLAYER_ID, out m_event_id_prefix);

        SocketOptions socket_options = new SocketOptions {
            AutoConnect = false,
            ConnectWith = TransportTypes.WebSocket,
            Reconnection = false,
            AdditionalQueryParams = new ObservableDictionary<string, string>() {
                { KEY_CLIENT_TYPE, CLIENT_TYPE },
            },
        };
        socket_options.AdditionalQueryParams.AddRange(parameters);

        var battle_url = EnvironmentManager.BattleURL;
        HTTPManager.UseAlternateSSLDefaultValue = false;
        m_socket_manager = new SocketManager(new Uri(battle_url), socket_options);
        m_socket_manager.Socket.On(SocketIOEventTypes.Connect, on_socket_connect);
        m_socket_manager.Socket.On(SocketIOEventTypes.Disconnect, on_socket_disconnect);
        m_socket_manager.Socket.On(SocketIOEventTypes.Error, on_socket_error);
        m_socket_manager.Socket.On(SocketIOEventTypes.Event, on_socket_event);
        m_socket_manager.Socket.On("unauthorized", on_socket_unauthorized);
        m_socket_manager.Open();
        m_time_next_heartbeat = Double.MaxValue;

        SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
        SessionManager.OnApplicationQuitEvent += on_application_quit_listener;
    }

    /// <summary>
    /// Does nothing when not connected. Clearing m_socket_manager also ends heartbeat_coroutine at
    /// its next loop check.
    /// </summary>
    public override void disconnect() {
        if (m_socket_manager == null) {
            return;
        }

        m_socket_manager.Close();
        m_socket_manager = null;

        SessionManager.OnApplicationResumeEvent -= on_application_resume_listener;
        SessionManager.OnApplicationQuitEvent -= on_application_quit_listener;
    }

    /// <summary>
    /// An event without Data is sent with only its name. Every emit, heartbeats included, moves the
    /// next heartbeat to HEARTBEAT_DELAY seconds later.
    /// </summary>
    protected override void emit(SocketEventInfo event_info) {
        if (m_socket_manager == null) {
            return;
        }

        base.emit(event_info);

        if (event_info.Data == null) {
            m_socket_manager.Socket.Emit(event_info.EventName);
        } else {
            m_socket_manager.Socket.Emit(event_info.EventName, event_info.Data);
        }

        m_time_next_heartbeat = Main.CurrentTime + HEARTBEAT_DELAY;
        if (on_socket_io_send_event != null) {
            on_socket_io_send_event(event_info);
        }
    }



    /// <summary>
    /// The timeout needs at least one sent event and no reply since the last emit. With an emit at
    /// 100 and nothing received, the loop disconnects on the first frame after 108. A heartbeat is
    /// sent only while no queued event can go, either because the queue is empty or because of the
    /// cooldown.
    /// </summary>
    private IEnumerator heartbeat_coroutine() {
        while (m_socket_manager != null) {
            yield return null;

            if (m_num_sent_events > 0 && TimeLastReceive < TimeLastEmit && TimeLastEmit + TIMEOUT_DELAY < Main.CurrentTime) {
                disconnect();
                yield break;
            }

            // Send events queued up.
            if (EventQueue.Count > 0 && CanEmit) {
                emit_next_event();
            }
            // Send heartbeat message.
            else if (m_time_next_heartbeat <= Main.CurrentTime) {
                emit(SocketIOAdapter.EVENT_HEARTBEAT, null);
            }
        }
    }

    /// <summary>
    /// Exceptions thrown by receive listeners are swallowed so that base dispatch still runs. A
    /// first argument that is not a dictionary drops the event, while no arguments pass null on.
    /// </summary>
    private void on_socket_event(Socket socket, Packet packet, params object[] args) {
        try {
            if (on_socket_io_receive_event != null) {
                on_socket_io_receive_event(packet.EventName, packet.Payload);
            }
        } catch (Exception) {
        }

        Dictionary<string, object> dictionary = null;
        if (args != null && args.Length > 0) {
            dictionary = args[0] as Dictionary<string, object>;
            if (dictionary == null) {
                return;
            }
        }

        base.on_socket_event(packet.EventName, dictionary);
    }

    private void on_socket_connect(Socket socket, Packet packet, params object[] args) {
        on_socket_connect();

        // Start heartbeat.
        CoroutineManager.Instance.start_coroutine(this, EVENT_HEARTBEAT, heartbeat_coroutine());
    }

    private void on_socket_disconnect(Socket socket, Packet packet, params object[] args) {
        on_socket_disconnect();

        // Stop heartbeat.
        CoroutineManager.Instance.stop_coroutine(this, EVENT_HEARTBEAT);
    }

    /// <summary>
    /// Only an Internal error whose message contains the 503 text becomes ServiceUnavailable;
    /// anything else is reported as Unknown.
    /// </summary>
    private void on_socket_error(Socket socket, Packet packet, params object[] args) {
        var socket_error = SocketErrorType.Unknown;
        var socket_error_info = args[0] as Error;
        if (socket_error_info.Code == SocketIOErrors.Internal &&
            socket_error_info.Message.Contains("503-Service Unavailable")) {
            socket_error = SocketErrorType.ServiceUnavailable;
        }

        on_socket_error(socket_error);

        if (args == null || args.Length == 0) {
            return;
        }
    }

    private void on_socket_unauthorized(Socket socket, Packet packet, params object[] args) {
        disconnect();
    }

    /// <summary>
    /// Keeps the heartbeat deadline at least EMIT_COOLDOWN ahead. For example, a deadline of 50 on
    /// a return at time 120 becomes 120.1, and Double.MaxValue stays as it is.
    /// </summary>
    private void on_application_resume_listener(bool is_new_session_on_return) {
        m_time_next_heartbeat = Math.Max(m_time_next_heartbeat, Main.CurrentTime + EMIT_COOLDOWN);
    }

    private void on_application_quit_listener() {
        disconnect();
    }
}
