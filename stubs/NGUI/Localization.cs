// Stands in for NGUI (the interface kit): Localization, the texts of the known languages by key. As NGUI does, it
// loads its data asset "Localization" (a CSV whose header row "KEY,<language>,..." names the languages) on first
// use: Localization.txt in the engine stand-in's data folder. No texts are written: Get gives the key. Written from the callers.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Localization
{
	static readonly Dictionary<string, Dictionary<string, string>> s_languages = new Dictionary<string, Dictionary<string, string>>();
	static string s_language;
	static bool s_is_loaded;

	/// <summary>The languages that the data asset names, and any whose texts were set.</summary>
	public static string[] knownLanguages
	{
		get
		{
			load();
			return new List<string>(s_languages.Keys).ToArray();
		}
	}

	/// <summary>Selecting a language tells every interface root's objects through OnLocalize.</summary>
	public static string language
	{
		get { return s_language; }
		set
		{
			load();
			if (s_language == value)
			{
				return;
			}
			s_language = value;
			for (int i = 0; i < UIRoot.list.Count; i++)
			{
				UIRoot.list[i].BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>True when the selected language has a text for the key.</summary>
	public static bool Exists(string key)
	{
		string text;
		return try_get(key, out text);
	}

	/// <summary>The text for the key in the selected language, or the key where none is loaded.</summary>
	public static string Get(string key)
	{
		string text;
		return try_get(key, out text) ? text : key;
	}

	static bool try_get(string key, out string text)
	{
		Dictionary<string, string> texts;
		text = null;
		load();
		return s_language != null && s_languages.TryGetValue(s_language, out texts) && texts.TryGetValue(key, out text);
	}

	/// <summary>The text for the key with its {0}, {1}... replaced by the parameters.</summary>
	public static string Format(string key, params object[] parameters)
	{
		return string.Format(Get(key), parameters);
	}

	/// <summary>Reads the data asset once: its header row names the languages (no texts are written, so each starts empty).</summary>
	static void load()
	{
		if (s_is_loaded || Resources.DataRoot == null)
		{
			return;
		}
		s_is_loaded = true;
		string file = Path.Combine(Resources.DataRoot, "Localization.txt");
		if (!File.Exists(file))
		{
			return;
		}
		string[] header = File.ReadAllLines(file)[0].Split(',');
		for (int i = 1; i < header.Length; i++)
		{
			s_languages[header[i].Trim()] = new Dictionary<string, string>();
		}
	}
}
