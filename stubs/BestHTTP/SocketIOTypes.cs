// Stand-in for Best HTTP's socket.io value types: BestHTTP.SocketIO.SocketOptions, Packet, Error,
// SocketIOEventTypes, SocketIOErrors, SocketIOCallback and BestHTTP.SocketIO.Transports.TransportTypes.
using PlatformSupport.Collections.ObjectModel;

namespace BestHTTP.SocketIO.Transports
{
	public enum TransportTypes
	{
		Polling,
		WebSocket,
	}
}

namespace BestHTTP.SocketIO
{
	using BestHTTP.SocketIO.Transports;

	public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);

	public enum SocketIOEventTypes
	{
		Unknown = -1,
		Connect = 0,
		Disconnect = 1,
		Event = 2,
		Ack = 3,
		Error = 4,
		BinaryEvent = 5,
		BinaryAck = 6,
	}

	public enum SocketIOErrors
	{
		UnknownTransport = 0,
		UnknownSid,
		BadHandshakeMethod,
		BadRequest,
		Internal,
		User,
		Custom,
	}

	/// <summary>
	/// This stub keeps only four settings, while Best HTTP's SocketOptions also carries
	/// reconnection attempts, reconnection delays and a connect timeout.
	/// </summary>
	public sealed class SocketOptions
	{
		public TransportTypes ConnectWith { get; set; }
		public bool Reconnection { get; set; } = true;
		public bool AutoConnect { get; set; } = true;
		public ObservableDictionary<string, string> AdditionalQueryParams { get; set; }
	}

	/// <summary>
	/// A received packet; Payload is its JSON array text: the event name, then the arguments.
	/// </summary>
	public sealed class Packet
	{
		public SocketIOEventTypes SocketIOEvent { get; private set; }
		public string EventName { get; private set; }
		public string Payload { get; private set; }

		internal Packet(SocketIOEventTypes type, string event_name, string payload)
		{
			SocketIOEvent = type;
			EventName = event_name;
			Payload = payload;
		}
	}

	public sealed class Error
	{
		public SocketIOErrors Code { get; private set; }
		public string Message { get; private set; }

		public Error(SocketIOErrors code, string msg)
		{
			Code = code;
			Message = msg;
		}

		public override string ToString()
		{
			return string.Format("Code: {0} Message: \"{1}\"", Code, Message);
		}
	}
}
