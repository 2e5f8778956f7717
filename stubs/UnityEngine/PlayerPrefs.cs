// Stands in for the Unity engine: PlayerPrefs, kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_values;
		static string s_loaded_from;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		/// <summary>The values of the current persistentDataPath, read from its file on first use.</summary>
		static Dictionary<string, string> values
		{
			get
			{
				string path = FilePath;
				// Unity keeps prefs in a platform store; here they come from a JSON file under
				// persistentDataPath, reread when that path changes, which drops unsaved values.
				if (s_values == null || s_loaded_from != path)
				{
					s_values = File.Exists(path)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
						: new Dictionary<string, string>();
					s_loaded_from = path;
				}
				return s_values;
			}
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (typeof(PlayerPrefs)) { return values.TryGetValue(key, out string v) ? v : defaultValue; }
		}

		public static string GetString(string key) { return GetString(key, ""); }

		public static void SetString(string key, string value)
		{
			lock (typeof(PlayerPrefs)) { values[key] = value; }
		}

		public static void DeleteAll()
		{
			lock (typeof(PlayerPrefs))
			{
				values.Clear();
				Save();
			}
		}

		public static void Save()
		{
			lock (typeof(PlayerPrefs))
			{
				Dictionary<string, string> v = values;
				Directory.CreateDirectory(Application.persistentDataPath);
				File.WriteAllText(FilePath, JsonSerializer.Serialize(v));
			}
		}
	}
}
