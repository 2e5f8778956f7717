using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands metrics events to the metrics adapters (Leanplum) and keeps the data added to every event.
/// </summary>
public class Metrics : Singleton<Metrics>
{
	private const string PREFS_KEY_RANDOM_SAMPLING_THRESHOLD = "Metrics::RandomSamplingThreshold";

	private List<MetricsAdapterBase> m_adapters = new List<MetricsAdapterBase>();

	/// <summary>
	/// Sent with every event; a key here replaces the same key of the event's own data.
	/// </summary>
	public Dictionary<string, string> GlobalEventData { get; private set; }

	/// <summary>
	/// This player's sampling value, 1 to 100, drawn once and kept in PlayerPrefs; an adapter sends
	/// events only while it is at or below the adapter's threshold.
	/// </summary>
	public int RandomSamplingThreshold { get; private set; }

	public Metrics()
	{
		GlobalEventData = new Dictionary<string, string>();

		int threshold;
		if (!int.TryParse(PlayerPrefs.GetString(PREFS_KEY_RANDOM_SAMPLING_THRESHOLD, string.Empty), out threshold))
		{
			threshold = Random.Range(1, 101);
			PlayerPrefs.SetString(PREFS_KEY_RANDOM_SAMPLING_THRESHOLD, threshold.ToString());
		}
		RandomSamplingThreshold = threshold;
	}

	public static void initialize(string advertising_id, bool new_player, bool test_mode)
	{
		LeanplumMetricsAdapter leanplum = new LeanplumMetricsAdapter();
		leanplum.set_random_sampling_threshold(ABVariables.RANDOM_SAMPLING_THRESHOLD_LEANPLUM.Value);
		leanplum.init(advertising_id, new_player, test_mode);

		Instance.m_adapters.Clear();
		Instance.m_adapters.Add(leanplum);
	}

	public static void add_global_event_data(string key, string value)
	{
		Instance.GlobalEventData[key] = value;
	}

	/// <summary>
	/// Every adapter gets the event and decides itself whether to send it.
	/// </summary>
	public static void track_event(MetricEventData event_data, MetricsLevel level)
	{
		List<MetricsAdapterBase> adapters = Instance.m_adapters;
		for (int i = 0; i < adapters.Count; ++i)
		{
			adapters[i].track_event(event_data);
		}
	}

	public static void track_event_normal(MetricEventData event_data)
	{
		track_event(event_data, default(MetricsLevel));
	}
}
