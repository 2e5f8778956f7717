using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The game state: typed values under string keys, written with SaveStateExporter to
/// save_file_name.sav in the save folder and read back by load_game_state. Bools and enums are kept
/// as ints, dates as round-trip strings. The state file is loaded on first use.
/// </summary>
public static class SaveSystem
{
	private const string SAVE_FILE_NAME = "VelrerioSave";

	private static Dictionary<string, int> s_ints = new Dictionary<string, int>();
	private static Dictionary<string, float> s_floats = new Dictionary<string, float>();
	private static Dictionary<string, double> s_doubles = new Dictionary<string, double>();
	private static Dictionary<string, string> s_strings = new Dictionary<string, string>();

	public static event Action on_load_game_state_started_event;
	public static event Action<bool> on_load_game_state_finished_event;
	public static event Action<bool> on_save_game_state_event;

	/// <summary>
	/// True once a save file has been read.
	/// </summary>
	public static bool IsDataLoaded { get; private set; }

	/// <summary>
	/// True when a value changed since the state was last loaded or saved to the state file.
	/// </summary>
	public static bool IsDataModified { get; private set; }

	static SaveSystem()
	{
		load_game_state();
	}

	#region Save, Load

	/// <summary>
	/// Writes every key to save_file_name.sav.
	/// </summary>
	public static void save_game_state(string save_file_name)
	{
		bool success = SaveStateExporter.save_game_state_to_file(save_file_name, s_ints, s_floats, s_doubles, s_strings) != null;
		if (success && save_file_name == SAVE_FILE_NAME)
		{
			IsDataModified = false;
		}

		if (on_save_game_state_event != null)
		{
			on_save_game_state_event(success);
		}
	}

	/// <summary>
	/// Replaces the keys with those of the state file. A missing file keeps the keys and still counts
	/// as success; a file that cannot be read keeps them and reports failure.
	/// </summary>
	public static void load_game_state()
	{
		if (on_load_game_state_started_event != null)
		{
			on_load_game_state_started_event();
		}

		SaveStateExporter.clear_errors();

		Dictionary<string, int> ints = new Dictionary<string, int>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, double> doubles = new Dictionary<string, double>();
		Dictionary<string, string> strings = new Dictionary<string, string>();

		bool loaded = SaveStateExporter.load_game_state_from_file(SAVE_FILE_NAME, ref ints, ref floats, ref doubles, ref strings);
		if (loaded)
		{
			s_ints = ints;
			s_floats = floats;
			s_doubles = doubles;
			s_strings = strings;
			IsDataLoaded = true;
			IsDataModified = false;
		}

		if (on_load_game_state_finished_event != null)
		{
			on_load_game_state_finished_event(loaded || SaveStateExporter.Errors.Count == 0);
		}
	}

	/// <summary>
	/// Clears every key and deletes the save file.
	/// </summary>
	public static void delete_all(string save_file_name)
	{
		s_ints.Clear();
		s_floats.Clear();
		s_doubles.Clear();
		s_strings.Clear();
		SaveStateExporter.delete_save_files(save_file_name);
		IsDataModified = false;
	}

	#endregion

	#region Keys

	/// <summary>
	/// SaveKeyType.Other looks in every type of value.
	/// </summary>
	public static bool has_key(string key, SaveKeyType key_type = SaveKeyType.Other)
	{
		return s_ints.ContainsKey(key) || s_floats.ContainsKey(key) || s_doubles.ContainsKey(key) || s_strings.ContainsKey(key);
	}

	public static void delete_key(string key, SaveKeyType key_type = SaveKeyType.Other)
	{
		bool removed = s_ints.Remove(key) | s_floats.Remove(key) | s_doubles.Remove(key) | s_strings.Remove(key);
		IsDataModified |= removed;
	}

	/// <summary>
	/// Deletes every key that contains the text, e.g. "Social::".
	/// </summary>
	public static void delete_matching_keys(string text)
	{
		delete_matching_keys(s_ints, text);
		delete_matching_keys(s_floats, text);
		delete_matching_keys(s_doubles, text);
		delete_matching_keys(s_strings, text);
	}

	private static void delete_matching_keys<T>(Dictionary<string, T> values, string text)
	{
		List<string> keys = new List<string>(values.Keys).FindAll(x => x.Contains(text));
		for (int i = 0; i < keys.Count; ++i)
		{
			values.Remove(keys[i]);
			IsDataModified = true;
		}
	}

	private static T get_value<T>(Dictionary<string, T> values, string key, T default_value)
	{
		T value;
		return values.TryGetValue(key, out value) ? value : default_value;
	}

	private static void set_value<T>(Dictionary<string, T> values, string key, T value)
	{
		values[key] = value;
		IsDataModified = true;
	}

	#endregion

	#region Typed values

	public static int get_int(string key, int default_value = 0)
	{
		return get_value(s_ints, key, default_value);
	}

	public static void set_int(string key, int value)
	{
		set_value(s_ints, key, value);
	}

	public static float get_float(string key, float default_value = 0f)
	{
		return get_value(s_floats, key, default_value);
	}

	public static void set_float(string key, float value)
	{
		set_value(s_floats, key, value);
	}

	public static double get_double(string key, double default_value = 0.0)
	{
		return get_value(s_doubles, key, default_value);
	}

	public static void set_double(string key, double value)
	{
		set_value(s_doubles, key, value);
	}

	public static string get_string(string key, string default_value = "")
	{
		return get_value(s_strings, key, default_value);
	}

	public static void set_string(string key, string value)
	{
		set_value(s_strings, key, value ?? string.Empty);
	}

	public static bool get_bool(string key, bool default_value = false)
	{
		return get_value(s_ints, key, default_value ? 1 : 0) != 0;
	}

	public static void set_bool(string key, bool value)
	{
		set_value(s_ints, key, value ? 1 : 0);
	}

	public static T get_enum<T>(string key, T default_value) where T : struct, Enum
	{
		int value;
		return s_ints.TryGetValue(key, out value) ? (T)Enum.ToObject(typeof(T), value) : default_value;
	}

	public static void set_enum<T>(string key, T value) where T : struct, Enum
	{
		set_value(s_ints, key, Convert.ToInt32(value));
	}

	/// <summary>
	/// default(DateTime) when the key is not set.
	/// </summary>
	public static DateTime get_date(string key)
	{
		string value;
		return s_strings.TryGetValue(key, out value) ? DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : default(DateTime);
	}

	public static void set_date(string key, DateTime value)
	{
		set_value(s_strings, key, value.ToString("o", CultureInfo.InvariantCulture));
	}

	#endregion
}
