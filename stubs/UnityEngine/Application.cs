// Stands in for the Unity engine: Application, Debug, Screen, SystemInfo, Handheld and their enums.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		Android = 11,
		LinuxPlayer = 13,
	}

	public enum SystemLanguage
	{
		Dutch = 6,
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Norwegian = 25,
		Portuguese = 28,
		Russian = 30,
		Spanish = 34,
	}

	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2,
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		static string s_persistent_data_path = Path.Combine(Path.GetTempPath(), "Velrerio");

		/// <summary>Folder for the game's saved files; the start sets it.</summary>
		public static string persistentDataPath
		{
			get { return s_persistent_data_path; }
			set { s_persistent_data_path = value; }
		}

		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>The game is built for Android (UNITY_ANDROID): the start plays the device.</summary>
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		/// <summary>The last URL the game asked to open.</summary>
		internal static string s_opened_url;

		/// <summary>Hands the URL on as the device would to its browser or mail app: one line on the console.</summary>
		public static void OpenURL(string url)
		{
			s_opened_url = url;
			Console.WriteLine("[Application.OpenURL] " + url);
		}

		public static void CaptureScreenshot(string filename, int superSize) { }

		public static void Quit()
		{
			if (EngineLoop.QuitRequested) return;
			EngineLoop.broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
			EngineLoop.QuitRequested = true;
		}

		internal static void raise_log(string condition, string stack_trace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler == null) return;
			if (EngineLoop.on_main_thread) handler(condition, stack_trace, type);
			else EngineLoop.post(() => handler(condition, stack_trace, type));
		}
	}

	public static class Debug
	{
#if DEBUG
		public static bool isDebugBuild { get { return true; } }
#else
		public static bool isDebugBuild { get { return false; } }
#endif

		[ThreadStatic] static bool t_in_handler;

		public static void Log(object message) { write(message, LogType.Log, null); }
		public static void Log(object message, Object context) { write(message, LogType.Log, null); }
		public static void LogWarning(object message) { write(message, LogType.Warning, null); }
		public static void LogWarning(object message, Object context) { write(message, LogType.Warning, null); }
		public static void LogError(object message) { write(message, LogType.Error, null); }
		public static void LogError(object message, Object context) { write(message, LogType.Error, null); }
		public static void LogException(Exception exception) { write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace); }
		public static void Break() { }

		static void write(object message, LogType type, string stack_trace)
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? "" : type + ": ";
			Console.WriteLine(prefix + text);
			if (stack_trace != null) Console.WriteLine(stack_trace);
			if (t_in_handler) return;
			t_in_handler = true;
			try
			{
				Application.raise_log(text, stack_trace ?? (type == LogType.Log || type == LogType.Warning ? "" : Environment.StackTrace), type);
			}
			finally
			{
				t_in_handler = false;
			}
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Handheld
	{
		public static void Vibrate() { }
	}

	public static class SystemInfo
	{
		/// <summary>A stable id of this machine and user; settable so that a start can play as another device.</summary>
		public static string deviceUniqueIdentifier { get; set; } = make_device_id();
		public static string deviceModel { get { return "Stand-in"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
		public static string graphicsDeviceVendor { get { return ""; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static bool graphicsMultiThreaded { get { return false; } }
		public static int graphicsShaderLevel { get { return 0; } }
		public static int maxTextureSize { get { return 4096; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int processorFrequency { get { return 0; } }
		public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static bool supportsAccelerometer { get { return false; } }
		static string make_device_id()
		{
			byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
			return Convert.ToHexString(hash).ToLowerInvariant();
		}

		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType
	{
		Null = 4,
	}
}
