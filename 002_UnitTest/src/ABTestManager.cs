using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

/// <summary>
/// Front of the A/B test service: starts it, reports when its variable downloads finish and lists
/// the variables. Variables keep their defaults unless the service gives them values.
/// </summary>
public class ABTestManager : Singleton<ABTestManager>
{
	public enum VariableValueType
	{
		Current,
		Dashboard,
		CACHED_OR_DEFAULT,
	}

	/// <summary>
	/// One variable as ABVariables declares it (LocalName) and as the service names it.
	/// </summary>
	public class ABVariableData
	{
		public string LocalName { get; private set; }
		public string LeanplumName { get; private set; }
		public object RawValue { get; private set; }

		public ABVariableData(string local_name, string leanplum_name, object raw_value)
		{
			LocalName = local_name;
			LeanplumName = leanplum_name;
			RawValue = raw_value;
		}
	}

	public static event Action OnDownloadsFinished = null;

	public bool Initialized { get; private set; }
	public string user_id { get; set; }
	public string CurrentState { get; private set; }

	private string m_device_id;
	private int m_start_timeout;
	private int m_download_timeout;

	public static List<ABVariableData> all_ab_variable_data
	{
		get
		{
			ABVariables.initialize();
			List<ABVariableData> list = new List<ABVariableData>();
			foreach (FieldInfo field_info in typeof(ABVariables).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				object value = field_info.GetValue(null);
				if (value is ABVariableBase)
				{
					ABVariableBase variable = (ABVariableBase)value;
					list.Add(new ABVariableData(field_info.Name, variable.Name, variable.get_value(VariableValueType.Current)));
				}
				else if (value is ABVariableBase[])
				{
					ABVariableBase[] variables = (ABVariableBase[])value;
					for (int i = 0; i < variables.Length; ++i)
					{
						list.Add(new ABVariableData(field_info.Name + "[" + i + "]", variables[i].Name, variables[i].get_value(VariableValueType.Current)));
					}
				}
			}
			return list;
		}
	}

	public void set_network_timeout(int start_timeout, int download_timeout)
	{
		m_start_timeout = start_timeout;
		m_download_timeout = download_timeout;
	}

	/// <summary>
	/// Starts the service for this device. No service answers on this platform, so the downloads
	/// finish at once with no values and the event is raised on the next frame.
	/// </summary>
	public void initialize(string device_id)
	{
		if (Initialized)
		{
			return;
		}
		Initialized = true;
		m_device_id = device_id;
		ABVariables.initialize();
		Singleton<ABVariableFileOverrides>.Instance.load_overrides();

		SynchronizationContext context = SynchronizationContext.Current;
		if (context != null)
		{
			context.Post(delegate { invoke_downloads_finished(); }, null);
		}
		else
		{
			invoke_downloads_finished();
		}
	}

	public void advance_to_state(string state)
	{
		CurrentState = state;
	}

	/// <summary>
	/// Variables as JSON objects of name to value, split so no object is longer than max_length
	/// (an object always holds at least one variable).
	/// </summary>
	public static List<string> get_all_variables_as_json(int max_length, VariableValueType value_type)
	{
		ABVariables.initialize();
		List<string> jsons = new List<string>();
		Dictionary<string, object> chunk = new Dictionary<string, object>();
		string chunk_json = null;
		List<ABVariableBase> variables = new List<ABVariableBase>(ABVariableBase.AllVariables);
		variables.Sort((x, y) => string.CompareOrdinal(x.Name, y.Name));
		foreach (ABVariableBase variable in variables)
		{
			chunk[variable.Name] = variable.get_value(value_type);
			string json = ((IDictionary)chunk).to_json();
			if (json.Length > max_length && chunk.Count > 1)
			{
				jsons.Add(chunk_json);
				chunk = new Dictionary<string, object>();
				chunk[variable.Name] = variable.get_value(value_type);
				json = ((IDictionary)chunk).to_json();
			}
			chunk_json = json;
		}
		if (chunk.Count > 0)
		{
			jsons.Add(chunk_json);
		}
		return jsons;
	}

	private void invoke_downloads_finished()
	{
		if (OnDownloadsFinished != null)
		{
			OnDownloadsFinished();
		}
	}
}
