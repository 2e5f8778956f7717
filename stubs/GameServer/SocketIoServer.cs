// Stand-in for the game's battle server transport: a socket.io server (Engine.IO v4, WebSocket
// transport only) with the part of the protocol the client uses: open, namespace connect, events
// without acks, ping/pong and close.
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace GameServer
{
	/// <summary>One client connection: its query values and an outgoing queue of packets.</summary>
	internal sealed class SocketIoConnection
	{
		private readonly Channel<string> m_outgoing = Channel.CreateUnbounded<string>();

		public string Sid { get; private set; }
		public Dictionary<string, string> Query { get; private set; }
		/// <summary>What the handler keeps for this connection.</summary>
		public object Tag { get; set; }

		public SocketIoConnection(string sid, Dictionary<string, string> query)
		{
			Sid = sid;
			Query = query;
		}

		public string query(string key)
		{
			string value;
			return Query.TryGetValue(key, out value) ? value : null;
		}

		/// <summary>Queues the event packet 42["name",payload].</summary>
		public void emit(string name, JsonNode payload)
		{
			send("42" + J.text(new JsonArray(JsonValue.Create(name), payload)));
		}

		/// <summary>Sends the namespace disconnect, then closes the socket.</summary>
		public void close()
		{
			send("41");
			m_outgoing.Writer.TryComplete();
		}

		internal void send(string packet)
		{
			m_outgoing.Writer.TryWrite(packet);
		}

		internal ChannelReader<string> Outgoing { get { return m_outgoing.Reader; } }
		internal void end() { m_outgoing.Writer.TryComplete(); }
	}

	internal static class SocketIoServer
	{
		private const int PING_INTERVAL_MS = 25000;
		private const int PING_TIMEOUT_MS = 20000;

		/// <summary>
		/// Serves path over WebSocket. on_open runs after the client's namespace connect, on_event for
		/// each event (name and first argument), on_close once the socket is gone.
		/// </summary>
		public static void map(WebApplication app, string path, Action<SocketIoConnection> on_open, Action<SocketIoConnection, string, JsonNode> on_event, Action<SocketIoConnection> on_close)
		{
			app.UseWebSockets();
			CancellationToken stopping = app.Lifetime.ApplicationStopping;
			RequestDelegate handler = context => serve(context, stopping, on_open, on_event, on_close);
			// The route matches with or without the trailing slash.
			app.Map(path, handler);
		}

		private static async Task serve(HttpContext context, CancellationToken stopping, Action<SocketIoConnection> on_open, Action<SocketIoConnection, string, JsonNode> on_event, Action<SocketIoConnection> on_close)
		{
			if (!context.WebSockets.IsWebSocketRequest || context.Request.Query["EIO"] != "4")
			{
				context.Response.StatusCode = StatusCodes.Status400BadRequest;
				return;
			}
			Dictionary<string, string> query = new Dictionary<string, string>();
			foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in context.Request.Query)
			{
				query[pair.Key] = pair.Value.ToString();
			}
			SocketIoConnection connection = new SocketIoConnection(Guid.NewGuid().ToString("N"), query);
			using (WebSocket socket = await context.WebSockets.AcceptWebSocketAsync())
			using (CancellationTokenSource cancel = CancellationTokenSource.CreateLinkedTokenSource(stopping, context.RequestAborted))
			{
				// maxPayload is announced but receive accepts messages of any size, unlike a
				// socket.io server, which closes a connection that sends more than its limit.
				JsonObject open = new JsonObject() { ["sid"] = connection.Sid, ["upgrades"] = new JsonArray(), ["pingInterval"] = PING_INTERVAL_MS, ["pingTimeout"] = PING_TIMEOUT_MS, ["maxPayload"] = 1000000 };
				connection.send("0" + J.text(open));
				Task writer = write_loop(socket, connection, cancel.Token);
				Task pinger = ping_loop(connection, cancel.Token);
				bool opened = false;
				try
				{
					string packet;
					while ((packet = await receive(socket, cancel.Token)) != null)
					{
						// Only the client's pings are answered here, and the pongs "3" that answer
						// the server's pings fall through unread, so a client that stops
						// responding is never dropped after pingTimeout, unlike a socket.io
						// server, which closes such a connection.
						if (packet == "2")
						{
							connection.send("3");
						}
						else if (packet.StartsWith("40") && !opened)
						{
							opened = true;
							connection.send("40" + J.text(new JsonObject() { ["sid"] = connection.Sid }));
							on_open(connection);
						}
						else if (packet.StartsWith("42") && opened)
						{
							JsonArray args = parse_event(packet);
							if (args != null && args.Count > 0)
							{
								// The ack id is ignored and only the first argument reaches
								// on_event, so an event that asks for an acknowledgement never
								// gets one, unlike socket.io, which passes every argument and an
								// ack callback.
								on_event(connection, (string)args[0], args.Count > 1 ? args[1] : null);
							}
						}
						else if (packet == "41" || packet == "1")
						{
							break;
						}
					}
				}
				catch (Exception e) when (e is OperationCanceledException || e is WebSocketException)
				{
				}
				catch (Exception e)
				{
					GameServerHost.write_log("socket.io connection failed: " + e);
				}
				finally
				{
					if (opened)
					{
						on_close(connection);
					}
					connection.end();
					cancel.Cancel();
				}
				try
				{
					await writer;
					await pinger;
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>42["name",arg...], optionally with a namespace ("/ns,") and an ack id before the array.</summary>
		private static JsonArray parse_event(string packet)
		{
			int start = packet.IndexOf('[');
			if (start < 0)
			{
				return null;
			}
			try
			{
				return JsonNode.Parse(packet.Substring(start)) as JsonArray;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static async Task<string> receive(WebSocket socket, CancellationToken cancel)
		{
			byte[] buffer = new byte[8192];
			StringBuilder text = new StringBuilder();
			while (true)
			{
				WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel);
				if (result.MessageType == WebSocketMessageType.Close)
				{
					return null;
				}
				text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
				if (result.EndOfMessage)
				{
					return text.ToString();
				}
			}
		}

		private static async Task write_loop(WebSocket socket, SocketIoConnection connection, CancellationToken cancel)
		{
			try
			{
				await foreach (string packet in connection.Outgoing.ReadAllAsync(cancel))
				{
					await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(packet)), WebSocketMessageType.Text, true, cancel);
				}
				if (socket.State == WebSocketState.Open)
				{
					await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, cancel);
				}
			}
			catch (Exception)
			{
			}
		}

		private static async Task ping_loop(SocketIoConnection connection, CancellationToken cancel)
		{
			try
			{
				while (!cancel.IsCancellationRequested)
				{
					await Task.Delay(PING_INTERVAL_MS, cancel);
					connection.send("2");
				}
			}
			catch (OperationCanceledException)
			{
			}
		}
	}
}
