// Stand-in for Best HTTP's BestHTTP.SocketIO.SocketManager (socket.io client): it hands the
// connection on to the NuGet package SocketIOClient (Engine.IO 4) and delivers connect, disconnect,
// error and event callbacks on the thread whose SynchronizationContext was current at Open, as Best
// HTTP delivers them on Unity's main thread. Event arguments are decoded from JSON into
// Dictionary<string, object>, List<object>, string, long, double, bool and null. The VELRERIO_SERVER
// setting points the connection at a local server, as it does for Dispatch.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.SocketIO.Transports;
using SocketIOClient;
using SocketIOClient.Common;

namespace BestHTTP.SocketIO
{
	public sealed class SocketManager
	{
		private const string ENV_SERVER = "VELRERIO_SERVER";
		private static readonly object[] NO_ARGS = new object[0];
		private static readonly List<SocketManager> s_managers = new List<SocketManager>();

		private SocketIOClient.SocketIO m_client;
		private SynchronizationContext m_context;
		private Task m_send_chain = Task.CompletedTask;

		public Uri Uri { get; private set; }
		public SocketOptions Options { get; private set; }
		public Socket Socket { get; private set; }

		public SocketManager(Uri uri, SocketOptions options)
		{
			Uri = uri;
			Options = options ?? new SocketOptions();
			Socket = new Socket(this);
			if (Options.AutoConnect)
			{
				Open();
			}
		}

		public void Open()
		{
			if (m_client != null)
			{
				return;
			}
			m_context = SynchronizationContext.Current;
			lock (s_managers)
			{
				s_managers.Add(this);
			}

			// Best HTTP takes the full endpoint (e.g. wss://host/socket.io/); SocketIOClient takes the
			// server and the path apart.
			SocketIOOptions io_options = new SocketIOOptions
			{
				EIO = EngineIO.V4,
				Reconnection = Options.Reconnection,
				Transport = Options.ConnectWith == TransportTypes.WebSocket ? TransportProtocol.WebSocket : TransportProtocol.Polling,
				Query = new NameValueCollection(),
			};
			if (Uri.AbsolutePath.Length > 1)
			{
				io_options.Path = Uri.AbsolutePath.TrimEnd('/');
			}
			if (Options.AdditionalQueryParams != null)
			{
				foreach (KeyValuePair<string, string> param in Options.AdditionalQueryParams)
				{
					io_options.Query.Add(param.Key, param.Value);
				}
			}
			// As Dispatch does for gcs:// URLs, the VELRERIO_SERVER setting (host:port) replaces the
			// host, reached without TLS.
			string server_override = Environment.GetEnvironmentVariable(ENV_SERVER);
			string scheme = Uri.Scheme == "wss" || Uri.Scheme == "https" ? "https" : "http";
			Uri server = string.IsNullOrEmpty(server_override) ? new Uri(scheme + "://" + Uri.Authority) : new Uri("http://" + server_override);

			SocketIOClient.SocketIO client = new SocketIOClient.SocketIO(server, io_options);
			// The client library may raise the server's first events before OnConnected; the namespace is
			// connected once any event arrives, so Connect is dispatched first, as BestHTTP reads packets in order.
			Action open = () =>
			{
				if (Socket.IsOpen) return;
				Socket.IsOpen = true;
				Socket.dispatch(new Packet(SocketIOEventTypes.Connect, null, null), NO_ARGS);
			};
			client.OnConnected += (sender, e) => post(client, open);
			client.OnDisconnected += (sender, reason) => post(client, () => on_closed(client, true));
			client.OnError += (sender, message) => post(client, () => on_error(message));
			client.OnAny((name, context) =>
			{
				string payload = context.RawText;
				object[] args = decode_args(payload);
				post(client, () =>
				{
					open();
					Socket.dispatch(new Packet(SocketIOEventTypes.Event, name, payload), args);
				});
				return Task.CompletedTask;
			});
			m_client = client;
			m_send_chain = connect(client);
		}

		public void Close()
		{
			if (m_client != null)
			{
				on_closed(m_client, Socket.IsOpen);
			}
		}

		/// <summary>
		/// Stand-in API: the device lost its network; every open connection drops and reports its disconnect.
		/// </summary>
		public static void DropAll()
		{
			SocketManager[] managers;
			lock (s_managers)
			{
				managers = s_managers.ToArray();
				s_managers.Clear();
			}
			foreach (SocketManager manager in managers)
			{
				manager.Close();
			}
		}

		internal void emit(string event_name, object[] args)
		{
			SocketIOClient.SocketIO client = m_client;
			if (client == null)
			{
				return;
			}
			// Emits go out one after another, after the connection is made.
			m_send_chain = m_send_chain.ContinueWith(_ => args == null || args.Length == 0
				? client.EmitAsync(event_name)
				: client.EmitAsync(event_name, args)).Unwrap();
		}

		private async Task connect(SocketIOClient.SocketIO client)
		{
			try
			{
				await client.ConnectAsync();
			}
			catch (Exception e)
			{
				post(client, () =>
				{
					on_error(e.Message);
					on_closed(client, false);
				});
			}
		}

		/// <summary>
		/// Drops the client; a socket that was open reports its disconnect.
		/// </summary>
		private void on_closed(SocketIOClient.SocketIO client, bool report_disconnect)
		{
			if (m_client != client)
			{
				return;
			}
			m_client = null;
			Socket.IsOpen = false;
			m_send_chain.ContinueWith(async _ =>
			{
				try
				{
					await client.DisconnectAsync();
				}
				catch (Exception)
				{
				}
				client.Dispose();
			});
			if (report_disconnect)
			{
				Socket.dispatch(new Packet(SocketIOEventTypes.Disconnect, null, null), NO_ARGS);
			}
		}

		/// <summary>
		/// Errors come as Internal, named with Best HTTP's "status code-reason" text where the server
		/// refused the connection with 503.
		/// </summary>
		private void on_error(string message)
		{
			if (message != null && message.Contains("503"))
			{
				message = "Status Code: 503-Service Unavailable " + message;
			}
			Socket.dispatch(new Packet(SocketIOEventTypes.Error, null, null), new object[] { new Error(SocketIOErrors.Internal, message) });
		}

		/// <summary>
		/// Runs the callback on the captured context, unless the manager has let go of that client.
		/// </summary>
		private void post(SocketIOClient.SocketIO client, Action action)
		{
			Action guarded = () =>
			{
				if (m_client == client)
				{
					action();
				}
			};
			if (m_context != null)
			{
				m_context.Post(_ => guarded(), null);
			}
			else
			{
				guarded();
			}
		}

		private static object[] decode_args(string payload)
		{
			if (string.IsNullOrEmpty(payload))
			{
				return NO_ARGS;
			}
			using (JsonDocument document = JsonDocument.Parse(payload))
			{
				JsonElement root = document.RootElement;
				if (root.ValueKind != JsonValueKind.Array || root.GetArrayLength() < 2)
				{
					return NO_ARGS;
				}
				object[] args = new object[root.GetArrayLength() - 1];
				for (int i = 0; i < args.Length; ++i)
				{
					args[i] = to_value(root[i + 1]);
				}
				return args;
			}
		}

		private static object to_value(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						dictionary[property.Name] = to_value(property.Value);
					}
					return dictionary;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(to_value(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long integer;
					return element.TryGetInt64(out integer) ? (object)integer : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
