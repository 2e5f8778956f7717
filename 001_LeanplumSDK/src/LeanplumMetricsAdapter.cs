using System.Collections.Generic;
using System.Text;
using LeanplumSDK;

/// <summary>
/// Forwards metric events to Leanplum, skipping them in the editor, before A/B setup and when
/// sampling excludes them.
/// </summary>
public class LeanplumMetricsAdapter : MetricsAdapterBase
{
	#region constants

	public const string ADAPTER_NAME = "LeanplumMetricsAdapter";

	#endregion


	#region member variables

	/// <summary>
	/// Reused for every event to avoid allocations; Leanplum.Track receives this same instance, so
	/// it is refilled on the next event.
	/// </summary>
	Dictionary<string, object> m_optional_metric_parameter_buffer = new Dictionary<string, object> ();
	StringBuilder m_full_event_name_builder = new StringBuilder ();
	/// <summary>
	/// Default of 100 sends every event whose player sampling value is 100 or less.
	/// </summary>
	int m_random_sampling_threshold = 100;

	#endregion


	#region constructor

	public LeanplumMetricsAdapter()
	{
	}

	#endregion


	#region MetricsAdapterBase

	// AdapterName ///////////////////////////////////////////////////
	public override string AdapterName
	{
		get { return ADAPTER_NAME; }
	}

	// init //////////////////////////////////////////////////////////
	public override void init (string advertising_id, bool new_player, bool test_mode)
	{
		// In the editor before A/B setup it returns early; otherwise it does nothing either, so
		// the adapter keeps no init state.
		if (UnityEngine.Application.isEditor && !Singleton<ABTestManager>.Instance.Initialized)
		{
			// return early and don't init the adapter
			return;
		}
	}

	// set_random_sampling_threshold /////////////////////////////////
	public override void set_random_sampling_threshold (int threshold)
	{
		m_random_sampling_threshold = threshold;
	}

	// track_event ///////////////////////////////////////////////////
	public override void track_event (MetricEventData event_data)
	{
		// Editor events are never sent, whatever the A/B state.
		if (UnityEngine.Application.isEditor)
			return;

		if (!Singleton<ABTestManager>.Instance.Initialized)
			return;

		if (!can_send_event ())
			return;

		// build the final event name
		string event_name = build_full_event_name (event_data);

		// build any optional action metric parameters
		// if none are provided build_optional_metric_parameters will return null which is ok as that is optional
		Dictionary<string, object> optional_metric_parameters = build_optional_metric_parameters (event_data);

		Leanplum.Track (event_name, get_numeric_event_value (event_data), optional_metric_parameters);
	}

	// can_send_event ////////////////////////////////////////////////
	public override bool can_send_event ()
	{
		// Sent only when the Leanplum flag is on and the player's sampling value is at or below
		// this adapter's threshold, e.g. 40 <= 100 sends and 120 > 100 drops.
		return ABVariables.LEANPLUM_METRICS_ENABLED.Value && Singleton<Metrics>.Instance.RandomSamplingThreshold <= m_random_sampling_threshold;
	}

	#endregion


	#region private methods

	// build_full_event_name /////////////////////////////////////////
	string build_full_event_name (MetricEventData event_data)
	{
		// clear this builder from any previous data
		m_full_event_name_builder.Length = 0;

		// the PrimaryType is the root of the event type
		if (!string.IsNullOrEmpty (event_data.PrimaryType))
		{
			// now create the root and
			m_full_event_name_builder.Append (event_data.PrimaryType + ":");

			// add second if its provided
			if (!string.IsNullOrEmpty (event_data.SecondaryType))
			{
				// A secondary type is used only under a primary type, and a tertiary only under a
				// secondary, so a gap drops every later level.
				m_full_event_name_builder.Append (event_data.SecondaryType + ":");

				// add third if its provided
				if (!string.IsNullOrEmpty (event_data.TertiaryType))
				{
					m_full_event_name_builder.Append (event_data.TertiaryType + ":");
				}
			}
		}

		// add the event name at the end
		m_full_event_name_builder.Append (event_data.EventName);

		// Example: "Create", "CoreTech", "AccountsManager" with name "X" gives
		// "Create:CoreTech:AccountsManager:X"; with no primary it is just "X".
		return m_full_event_name_builder.ToString ();
	}

	// build_optional_metric_parameters //////////////////////////////
	Dictionary<string, object> build_optional_metric_parameters (MetricEventData event_data)
	{
		// clear out the buffer to be safe
		m_optional_metric_parameter_buffer.Clear ();

		// now process any global and additional data and add it to the dictionary
		process_global_and_additional_data (event_data);

		// if there is nothing in the dictionary then return null
		return m_optional_metric_parameter_buffer.Count > 0 ? m_optional_metric_parameter_buffer : null;
	}

	// process_global_and_additional_data ////////////////////////////
	void process_global_and_additional_data (MetricEventData event_data)
	{
		// first look through the event data and add anything found there to the buffer
		if (event_data.AdditionalData != null)
		{
			// for each additional pair we will just override an existing one in the buffer if its already there
			foreach (KeyValuePair<string, string> additional_data in event_data.AdditionalData)
			{
				// Duplicate keys within the event keep the last value.
				m_optional_metric_parameter_buffer[additional_data.Key] = additional_data.Value;
			}
		}

		// now do the same for the global event data, any value found here will override the already there values
		foreach (KeyValuePair<string, string> global_data in Singleton<Metrics>.Instance.GlobalEventData)
		{
			// Global data is written last, so a global key replaces an event key of the same name.
			m_optional_metric_parameter_buffer[global_data.Key] = global_data.Value;
		}
	}

	// get_numeric_event_value ///////////////////////////////////////
	double get_numeric_event_value (MetricEventData event_data)
	{
		// Events with neither an int nor a double value are sent as 0.
		double value = 0;

		if (event_data.IsValueInt)
		{
			value = event_data.ValueInt.Value;
		}
		else if (event_data.IsValueDouble)
		{
			value = event_data.ValueDouble.Value;
		}

		return value;
	}
	#endregion
}
