using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine;
using Xunit;

namespace Velrerio.Tests
{
	/// <summary>The start drives the engine's and the game's statics, so it runs alone.</summary>
	[CollectionDefinition(NAME, DisableParallelization = true)]
	public class StartCollection
	{
		public const string NAME = "Start";
	}

	/// <summary>
	/// The game as host/ starts it (GameFixture: same scenes and data files, server stand-in on a free loopback
	/// port; the job tests play it first), then quit and started again as its own process on the same data folder.
	/// </summary>
	[Collection(StartCollection.NAME)]
	public class StartTests
	{
		const string KEY_GC_ID = "AccountsManager::gc_id";
		const string KEY_SESSION_TOKEN = "AccountsManager::session_token";

		internal static int s_port;

		/// <summary>
		/// The game reads its data assets and its server setting once (ResourceRecords, Dispatch), and other tests of
		/// this assembly may run the game's code first, so both are set when the assembly loads, the server for a
		/// free loopback port that the start then uses.
		/// </summary>
		[ModuleInitializer]
		internal static void set_up_process()
		{
			Resources.DataRoot = VelrerioHost.Scenes.DataRoot;
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			s_port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Environment.SetEnvironmentVariable(VelrerioHost.Scenes.ENV_SERVER, "127.0.0.1:" + s_port);
		}

		[Fact]
		public void start_shows_home_and_a_second_start_logs_in()
		{
			string data = GameFixture.start();
			try
			{
				skip_tutorial();
				Assert.IsType<ScreenHome>(s_screen_after_skip ?? GameFixture.FirstScreen);
			}
			finally
			{
				Application.Quit();
				GameServer.GameServerHost.Stop();
			}
			Dictionary<string, string> first = player_prefs(data);
			Assert.False(string.IsNullOrEmpty(first[KEY_GC_ID]), "no account created");

			// A fresh process, as a second launch of the game would be: it shows home, then quits.
			List<string> output;
			using (HostProcess host = new HostProcess(data))
			{
				host.show_until(x => x.Contains("> screen: ScreenHome"), "home");
				host.quit();
				output = host.Output;
			}
			Dictionary<string, string> second = player_prefs(data);
			Assert.Contains(output, x => x.StartsWith("--- Server Data Loading ---"));
			Assert.Equal(first[KEY_GC_ID], second[KEY_GC_ID]);
			Assert.NotEqual(first[KEY_SESSION_TOKEN], second[KEY_SESSION_TOKEN]);
		}

		/// <summary>The screen the skip of the tutorial battle landed on (null while not skipped here).</summary>
		internal static ScreenBase s_screen_after_skip;

		/// <summary>
		/// A new account's start ends in the tutorial battle; the player skips it (offered when the A/B variable
		/// Tutorials.SkipButtons.Game1Active is on, set here as ab_variable_overrides.json would) and lands on home.
		/// </summary>
		internal static void skip_tutorial()
		{
			if (!(Main.BattleManager.Battle is BattleTutorial))
			{
				return;
			}
			float time = Time.time;
			ABVariables.TUTORIAL_SKIP_BUTTONS[0].set_override_value(true);
			GameFixture.click(() => MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>().on_skip_click());
			GameFixture.click(() => MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSkipTutorial>().on_confirm_click());
			// Screens the job tests opened meanwhile may lie over the battle, and so over home.
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			GameFixture.run_until(() => UIBase.get_time_show<ScreenHome>() >= time);
			s_screen_after_skip = UIBase.get_time_show<ScreenHome>() >= time ? screens.get<ScreenHome>() : screens.debug_get_top_screen();
		}

		static Dictionary<string, string> player_prefs(string data)
		{
			return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
		}
	}
}
