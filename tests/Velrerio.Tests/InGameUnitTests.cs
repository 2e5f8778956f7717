using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Velrerio.Tests
{
	/// <summary>
	/// Runs the game's own unit tests through UnitTest.UnitTestManager, as Main.Start does in a
	/// debug build: inside the main scene, after its objects woke, before anything was set up.
	/// </summary>
	[Collection(COLLECTION)]
	public class InGameUnitTests
	{
		public const string COLLECTION = "InGame";

		/// <summary>
		/// The main scene's objects that the in-game cases reach (as placeholders of their prefabs).
		/// </summary>
		private static readonly string[] SCENE_OBJECTS = new string[] {
			"Main",
			"PlayerResourceManager",
			"ArenaManager",
			"CoroutineManager",
			"TutorialManager",
			"WorldObjectManager",
		};

		[Fact]
		public void all_in_game_unit_tests_pass()
		{
			Assert.True(UnityEngine.Debug.isDebugBuild, "Main.Start runs the in-game unit tests only in a debug build");

			string data_path = Path.Combine(Path.GetTempPath(), "Velrerio.Tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data_path);
			UnityEngine.Application.persistentDataPath = data_path;
			List<UnityEngine.GameObject> scene = new List<UnityEngine.GameObject>();
			foreach (string name in SCENE_OBJECTS)
			{
				scene.Add(UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<UnityEngine.GameObject>(name)));
			}

			List<string> failed = null;
			List<string> reports = new List<string>();
			UnityEngine.Application.LogCallback on_log = (condition, stack_trace, type) =>
			{
				if (condition.StartsWith("Unit test failed:"))
				{
					reports.Add(condition);
				}
			};
			UnityEngine.Application.logMessageReceived += on_log;
			// Main.Start sets Main.IsRunningUnitTests (a private setter) around the run and restores the
			// log level afterwards.
			System.Reflection.MethodInfo set_running = typeof(Main).GetProperty("IsRunningUnitTests").GetSetMethod(true);
			LogLevel previous_log_level = DebugManager.LogLevel;
			set_running.Invoke(null, new object[] { true });
			try
			{
				UnitTest.UnitTestManager.execute_unit_tests(result => failed = result);
			}
			finally
			{
				DebugManager.LogLevel = previous_log_level;
				set_running.Invoke(null, new object[] { false });
				UnityEngine.Application.logMessageReceived -= on_log;
				scene.ForEach(UnityEngine.Object.DestroyImmediate);
			}

			Assert.NotNull(failed);
			Assert.True(failed.Count == 0, "In-game unit tests failed: " + string.Join(", ", failed)
				+ Environment.NewLine + string.Join(Environment.NewLine, reports));
		}
	}
}
