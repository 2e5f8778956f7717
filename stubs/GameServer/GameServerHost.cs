// Stand-in for the game's servers (REST API pvp.php, accounts and receipts core.php, achievements
// relay): a small ASP.NET Core program on 127.0.0.1 that answers the calls the client's Dispatch and
// relays send, from state the calls build. Wire protocol: see 002_UnitTest/src/Dispatch.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GameServer
{
	/// <summary>
	/// Starts and stops the server in-process. One POST endpoint takes every path; data.action
	/// ("area/name") picks the handler.
	/// </summary>
	public static class GameServerHost
	{
		/// <summary>Generic server error code of the client (GCServerRelay.ErrorCode.ServerError).</summary>
		public const int CODE_SERVER_ERROR = 1;
		public const int CODE_INVALID_JSON = 5;
		public const int CODE_MISSING_DATA = 11;
		public const int CODE_INVALID_DATA = 12;
		public const int CODE_NOT_ALLOWED = 13;
		public const int CODE_USER_EXISTS = 14;
		public const int CODE_USER_NOT_EXISTS = 15;
		public const int CODE_TOKEN_INVALID = 17;

		private static readonly object s_lock = new object();
		private static WebApplication s_app;

		public static int Port { get; private set; }
		/// <summary>"127.0.0.1:port", the form the client's VELRERIO_SERVER setting takes.</summary>
		public static string Address { get { return "127.0.0.1:" + Port; } }
		/// <summary>Held while calls and battle events touch the state.</summary>
		internal static object Lock { get { return s_lock; } }

		/// <summary>
		/// Listens on 127.0.0.1:port (0 picks a free port) and returns the bound port. With a data
		/// folder, accounts and players are loaded from it and saved to it after every call.
		/// </summary>
		public static int Start(int port = 0, string data_folder = null)
		{
			lock (s_lock)
			{
				if (s_app != null)
				{
					throw new InvalidOperationException("GameServer is already running on port " + Port);
				}
				GameData.load_definitions(data_path("definitions.json"));
				GameData.load_state(data_folder);

				WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions() { Args = new string[0], ContentRootPath = AppContext.BaseDirectory });
				builder.Logging.ClearProviders();
				builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
				WebApplication app = builder.Build();
				BattleServer.map(app);
				app.MapPost("/{**path}", (Func<HttpContext, Task>)handle_http);
				// Started from the thread pool, so a caller's frame-pumped SynchronizationContext cannot block it.
				Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();

				string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
				Port = new Uri(address).Port;
				s_app = app;
				write_log(string.Format("listening on {0} (data folder: {1})", Address, data_folder ?? "none"));
				return Port;
			}
		}

		public static void Stop()
		{
			WebApplication app;
			lock (s_lock)
			{
				app = s_app;
				s_app = null;
			}
			if (app == null)
			{
				return;
			}
			Task.Run(async () =>
			{
				await app.StopAsync();
				await app.DisposeAsync();
			}).GetAwaiter().GetResult();
			write_log("stopped");
		}

		/// <summary>Answers one request body (the JSON Dispatch posts); the HTTP endpoint calls this.</summary>
		public static string Handle(string path, string body)
		{
			JsonObject answer;
			lock (s_lock)
			{
				answer = handle_locked(path, body);
			}
			return J.text(answer);
		}

		internal static void write_log(string line)
		{
			Console.WriteLine("[GameServer] " + line);
		}

		private static async Task handle_http(HttpContext context)
		{
			string body;
			using (StreamReader reader = new StreamReader(context.Request.Body))
			{
				body = await reader.ReadToEndAsync();
			}
			string answer = Handle(context.Request.Path.Value, body);
			context.Response.ContentType = "application/json";
			await context.Response.WriteAsync(answer);
		}

		private static JsonObject handle_locked(string path, string body)
		{
			string action = null;
			try
			{
				JsonObject request = null;
				try
				{
					request = JsonNode.Parse(body) as JsonObject;
				}
				catch (Exception)
				{
				}
				JsonObject data = request == null ? null : request["data"] as JsonObject;
				if (data == null)
				{
					throw new CallError(CODE_INVALID_JSON, "request is not a JSON object with a data object");
				}
				action = J.str(data, "action");
				if (string.IsNullOrEmpty(action))
				{
					throw new CallError(CODE_MISSING_DATA, "missing action");
				}
				Route route;
				if (!Routes.TryGetValue(action, out route))
				{
					throw new CallError(CODE_SERVER_ERROR, "unknown action " + action);
				}
				Call call = new Call(data);
				if (route.NeedsSession)
				{
					call.require_session();
				}
				JsonObject result = route.Handler(call) ?? new JsonObject();
				GameData.save_state();
				return new JsonObject() { ["success"] = true, ["data"] = result, ["server_time"] = J.server_time() };
			}
			catch (CallError e)
			{
				write_log(string.Format("{0} {1}: error {2}: {3}", path, action ?? "(none)", e.Code, e.Message));
				return error(e.Code, e.Message, e.ErrorData);
			}
			catch (Exception e)
			{
				write_log(string.Format("{0} {1}: failed: {2}", path, action ?? "(none)", e));
				return error(CODE_SERVER_ERROR, "server error: " + e.Message, null);
			}
		}

		private static JsonObject error(int code, string message, JsonObject data)
		{
			JsonObject answer = new JsonObject() { ["errorstr"] = message, ["code"] = code, ["server_time"] = J.server_time() };
			if (data != null)
			{
				answer["data"] = data;
			}
			return answer;
		}

		/// <summary>A data file of the server stand-in (GameServer/Data beside the running program, else beside this assembly).</summary>
		internal static string data_path(string file)
		{
			string relative = Path.Combine("GameServer", "Data", file);
			string path = Path.Combine(AppContext.BaseDirectory, relative);
			if (!File.Exists(path))
			{
				path = Path.Combine(Path.GetDirectoryName(typeof(GameServerHost).Assembly.Location), relative);
			}
			return path;
		}

		private sealed class Route
		{
			public bool NeedsSession;
			public Func<Call, JsonObject> Handler;
		}

		private static readonly Dictionary<string, Route> Routes = build_routes();

		private static Dictionary<string, Route> build_routes()
		{
			Dictionary<string, Route> routes = new Dictionary<string, Route>(StringComparer.OrdinalIgnoreCase);
			Action<string, bool, Func<Call, JsonObject>> add = (action, needs_session, handler) => routes[action] = new Route() { NeedsSession = needs_session, Handler = handler };
			AccountCalls.register(add);
			PlayerCalls.register(add);
			ClanCalls.register(add);
			CardCalls.register(add);
			ChestShopCalls.register(add);
			AchievementArenaCalls.register(add);
			BattleCalls.register(add);
			return routes;
		}
	}

	/// <summary>A call's failure: answered as {"errorstr", "code"}.</summary>
	internal sealed class CallError : Exception
	{
		public int Code { get; private set; }
		public JsonObject ErrorData { get; private set; }

		public CallError(int code, string message, JsonObject data = null)
			: base(message)
		{
			Code = code;
			ErrorData = data;
		}
	}

	/// <summary>One request's data, with the account its session names.</summary>
	internal sealed class Call
	{
		public JsonObject Data { get; private set; }
		public Account Account { get; private set; }
		public PlayerState Player { get { return Account.Player; } }
		public long Now { get; private set; }

		public Call(JsonObject data)
		{
			Data = data;
			Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			Account = GameData.find_by_token(J.str(data, "session_token"));
		}

		public void require_session()
		{
			if (Account == null)
			{
				throw new CallError(GameServerHost.CODE_TOKEN_INVALID, "invalid session token");
			}
		}

		public string str(string key, bool required = true)
		{
			string value = J.str(Data, key);
			if (required && string.IsNullOrEmpty(value))
			{
				throw new CallError(GameServerHost.CODE_MISSING_DATA, "missing " + key);
			}
			return value;
		}

		public long num(string key)
		{
			long? value = J.num(Data, key);
			if (!value.HasValue)
			{
				throw new CallError(GameServerHost.CODE_MISSING_DATA, "missing or bad " + key);
			}
			return value.Value;
		}
	}
}
