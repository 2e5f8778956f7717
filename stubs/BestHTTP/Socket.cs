// Stand-in for Best HTTP's BestHTTP.SocketIO.Socket: the default namespace socket of a
// SocketManager, which keeps the event callbacks and sends emits through the manager.
using System.Collections.Generic;

namespace BestHTTP.SocketIO
{
	public sealed class Socket
	{
		private readonly Dictionary<string, List<SocketIOCallback>> m_callbacks = new Dictionary<string, List<SocketIOCallback>>();

		public SocketManager Manager { get; private set; }
		public bool IsOpen { get; internal set; }

		internal Socket(SocketManager manager)
		{
			Manager = manager;
		}

		public void On(string eventName, SocketIOCallback callback)
		{
			List<SocketIOCallback> callbacks;
			if (!m_callbacks.TryGetValue(eventName, out callbacks))
			{
				callbacks = new List<SocketIOCallback>();
				m_callbacks[eventName] = callbacks;
			}
			callbacks.Add(callback);
		}

		public void On(SocketIOEventTypes type, SocketIOCallback callback)
		{
			On(name_for(type), callback);
		}

		public Socket Emit(string eventName, params object[] args)
		{
			Manager.emit(eventName, args);
			return this;
		}

		/// <summary>
		/// Calls the callbacks of the event's own name, then those of its packet type (as Best HTTP
		/// does, so an Event callback sees every event).
		/// </summary>
		internal void dispatch(Packet packet, object[] args)
		{
			string type_name = name_for(packet.SocketIOEvent);
			call(packet.EventName ?? type_name, packet, args);
			if (packet.EventName != null && packet.EventName != type_name)
			{
				call(type_name, packet, args);
			}
		}

		private void call(string name, Packet packet, object[] args)
		{
			List<SocketIOCallback> callbacks;
			if (!m_callbacks.TryGetValue(name, out callbacks))
			{
				return;
			}
			foreach (SocketIOCallback callback in callbacks.ToArray())
			{
				callback(this, packet, args);
			}
		}

		private static string name_for(SocketIOEventTypes type)
		{
			switch (type)
			{
				case SocketIOEventTypes.Connect: return "connect";
				case SocketIOEventTypes.Disconnect: return "disconnect";
				case SocketIOEventTypes.Event: return "event";
				case SocketIOEventTypes.Ack: return "ack";
				case SocketIOEventTypes.Error: return "error";
				case SocketIOEventTypes.BinaryEvent: return "binaryevent";
				case SocketIOEventTypes.BinaryAck: return "binaryack";
				default: return "unknown";
			}
		}
	}
}
