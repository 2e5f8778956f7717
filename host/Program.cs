// The start: does what Unity does for the game (loads its scenes, drives its frames) and takes typed input
// on stdin: wait SECONDS | click Class.method | show | quit. Without input it runs until quit or end of input.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace VelrerioHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Scenes.start(Environment.GetEnvironmentVariable(Scenes.ENV_DATA));
			BlockingCollection<string> input = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					input.Add(line);
				}
				input.CompleteAdding();
			}) { IsBackground = true }.Start();

			while (!EngineLoop.QuitRequested && !input.IsCompleted)
			{
				string line;
				if (input.TryTake(out line, TimeSpan.FromSeconds(EngineLoop.FrameDelta)))
				{
					run(line.Trim());
				}
				else
				{
					EngineLoop.RunFrame();
				}
			}
			Application.Quit();
			GameServer.GameServerHost.Stop();
			return 0;
		}

		static void run(string line)
		{
			string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			try
			{
				switch (words.Length == 0 ? "" : words[0])
				{
					case "": break;
					case "wait": EngineLoop.RunFor(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
					case "click": click(words[1]); break;
					case "show": show(); break;
					case "quit": Application.Quit(); break;
					default: Console.WriteLine("> unknown command: " + line); break;
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("> bad command: " + line);
			}
		}

		/// <summary>Calls the public handler on the active object of the class, as a prefab's button would.</summary>
		static void click(string target)
		{
			int dot = target.LastIndexOf('.');
			Type type = typeof(Main).Assembly.GetType(target.Substring(0, Math.Max(dot, 0)));
			UnityEngine.Object receiver = type == null ? null : UnityEngine.Object.FindObjectOfType(type);
			MethodInfo method = type?.GetMethod(target.Substring(dot + 1), BindingFlags.Instance | BindingFlags.Public, Type.EmptyTypes);
			if (receiver == null || method == null)
			{
				Console.WriteLine("> click: no active " + target);
				return;
			}
			Console.WriteLine("> click " + target);
			method.Invoke(receiver, null);
			EngineLoop.RunFrame();
		}

		/// <summary>Prints the open screen and popups with the texts of their labels.</summary>
		static void show()
		{
			ScreenBase screen = MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen();
			Console.WriteLine("> screen: " + (screen == null ? "none" : screen.GetType().Name));
			print_labels(screen);
			foreach (PopupBase popup in UnityEngine.Object.FindObjectsOfType<PopupBase>())
			{
				Console.WriteLine("> popup: " + popup.GetType().Name);
				print_labels(popup);
			}
		}

		static void print_labels(Component ui)
		{
			if (ui == null)
			{
				return;
			}
			foreach (UILabel label in ui.GetComponentsInChildren<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)))
			{
				Console.WriteLine(">   " + label.name + ": " + label.text.Replace("\n", "\\n"));
			}
		}
	}
}
