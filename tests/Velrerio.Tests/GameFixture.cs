using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Velrerio.Tests.StartLastOrderer", "Velrerio.Tests")]

namespace Velrerio.Tests
{
	/// <summary>The job tests share the one game a test process can start.</summary>
	[CollectionDefinition(NAME)]
	public class GameCollection : ICollectionFixture<GameFixture>
	{
		public const string NAME = "Game";
	}

	/// <summary>
	/// The engine stand-in and the game keep their state in statics, so a process starts the game once: the job
	/// tests play it first, then StartTests checks the start and quits it.
	/// </summary>
	public sealed class StartLastOrderer : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
		{
			// The in-game unit tests run before the game starts, as Main.Start runs them; the new account's battles first.
			string[] order = { InGameUnitTests.COLLECTION, "Battle", ToastTests.COLLECTION, GameCollection.NAME, ArenaTests.COLLECTION, StartCollection.NAME };
			return collections.OrderBy(x => Array.IndexOf(order, x.DisplayName));
		}
	}

	/// <summary>
	/// The game as the host starts it (host's scenes, server stand-in on loopback), run until Main's server data
	/// is loaded and home shows; and the server stand-in's saved state of the player.
	/// </summary>
	public sealed class GameFixture
	{
		static string s_data;

		public GameFixture()
		{
			start();
		}

		/// <summary>Starts the game on the first call; returns its data folder.</summary>
		public static string start()
		{
			if (s_data == null)
			{
				s_data = Path.Combine(Path.GetTempPath(), "Velrerio.Tests", "start-" + Guid.NewGuid().ToString("N"));
				VelrerioHost.Scenes.start(s_data, StartTests.s_port);
				// A new account's start ends in the tutorial battle, which the player skips.
				EngineLoop.RunUntil(() => Main.IsServerDataLoaded && top_screen() is ScreenBattle, 60f);
				StartTests.skip_tutorial();
				FirstScreen = top_screen();
				Assert.True(Main.IsServerDataLoaded, "server data not loaded");
			}
			return s_data;
		}

		/// <summary>The screen the start ended on (home, or where it stopped within the time).</summary>
		public static ScreenBase FirstScreen { get; private set; }

		static ScreenBase top_screen()
		{
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			return screens == null ? null : screens.debug_get_top_screen();
		}

		/// <summary>
		/// Calls a button handler as a press does: on the engine's thread (xunit runs each test under its own
		/// SynchronizationContext, which the game's awaits would resume on).
		/// </summary>
		public static void click(Action handler)
		{
			EngineLoop.RunFrame();
			handler();
		}

		/// <summary>What is open, for a failed check's message.</summary>
		public static string open_ui()
		{
			return string.Join(",", UnityEngine.Object.FindObjectsOfType<UIBase>().Select(x => x.GetType().Name));
		}

		/// <summary>Runs frames until the condition holds (false after the time).</summary>
		public static bool run_until(Func<bool> condition, float seconds = 10f)
		{
			return EngineLoop.RunUntil(condition, seconds);
		}

		/// <summary>Runs frames until the server has answered a failed call of the action.</summary>
		public static bool run_until_failed(RESTfulActionType action)
		{
			return run_until(() => RESTfulServerCallManager.FailedCallList.Any(x => x.ActionType == action));
		}

		/// <summary>The signed-in account as the server stand-in saved it (after every call).</summary>
		public static JsonNode server_account()
		{
			JsonNode state = JsonNode.Parse(File.ReadAllText(Path.Combine(s_data, "GameServer", "gameserver-state.json")));
			string gc_id = Singleton<AccountsManager>.Instance.GCID;
			return state["Accounts"].AsArray().First(x => (string)x["GcId"] == gc_id);
		}

		public static JsonNode server_player()
		{
			return server_account()["Player"];
		}

		public static int soft()
		{
			return MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencySoft);
		}

		public static int gems()
		{
			return MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencyPremium);
		}

		/// <summary>Whether the top bar's widget of the resource shows the player's amount (once its count has run).</summary>
		public static bool top_bar_shows(PlayerResourceType type)
		{
			string amount = StringDefinitions.double_to_string(MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(type), 0, true);
			WidgetPlayerResource widget = UIManager.HUDTop.get_widget(type);
			return widget != null && widget.GetComponentsInChildren<UILabel>().Any(x => x.text == amount);
		}

		/// <summary>The resource added or taken as the debug menu does it (server and client).</summary>
		public static void award(PlayerResourceType type, int delta)
		{
			PlayerResourceManager resources = MonoBehaviourSingleton<PlayerResourceManager>.Instance;
			int amount = resources.get_amount(type) + delta;
			click(() =>
			{
				if (delta > 0)
				{
					resources.add_amount(type, delta, PlayerResourceSource.DebugMenu);
				}
				else
				{
					resources.remove_amount(type, -delta, PlayerResourceSource.DebugMenu);
				}
			});
			Assert.True(run_until(() => resources.get_amount(type) == amount), type + " not awarded");
		}
	}
}
