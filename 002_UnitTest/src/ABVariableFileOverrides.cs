using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Debug overrides of A/B variables read from a JSON file (name to value) in the persistent data
/// folder, and exports of the variables' state to such files.
/// </summary>
public class ABVariableFileOverrides : Singleton<ABVariableFileOverrides>
{
	private const string OVERRIDES_FILE_NAME = "ab_variable_overrides.json";
	private const string EXPORT_FILE_NAME = "ab_variables_{0}.json";

	public void load_overrides()
	{
		string path = Path.Combine(Application.persistentDataPath, OVERRIDES_FILE_NAME);
		if (!File.Exists(path))
		{
			return;
		}

		Dictionary<string, object> overrides = File.ReadAllText(path).dictionary_from_json();
		if (overrides == null)
		{
			Debug.LogWarning("ABVariableFileOverrides: " + path + " is not a JSON object");
			return;
		}
		foreach (KeyValuePair<string, object> pair in overrides)
		{
			ABVariableBase variable = ABVariableBase.find(pair.Key);
			if (variable == null)
			{
				Debug.LogWarning("ABVariableFileOverrides: unknown variable " + pair.Key);
				continue;
			}
			try
			{
				variable.set_override_value(pair.Value);
			}
			catch (Exception e)
			{
				Debug.LogWarning("ABVariableFileOverrides: bad value for " + pair.Key + ": " + e.Message);
			}
		}
	}

	/// <summary>
	/// An empty file name writes ab_variables_[type].json in the persistent data folder.
	/// </summary>
	public void export_variable_state(string file_name, ABTestManager.VariableValueType value_type)
	{
		if (string.IsNullOrEmpty(file_name))
		{
			file_name = string.Format(EXPORT_FILE_NAME, value_type);
		}
		string path = Path.Combine(Application.persistentDataPath, file_name);
		List<string> jsons = ABTestManager.get_all_variables_as_json(int.MaxValue, value_type);
		File.WriteAllText(path, jsons.Count > 0 ? jsons[0] : "{}");
		Debug.Log("ABVariableFileOverrides: exported " + path);
	}
}
