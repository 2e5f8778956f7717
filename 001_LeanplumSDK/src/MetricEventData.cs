/*
 * Carries one metrics event: its name, up to three type levels, string data and an optional
 * number. The shorter constructors chain to the five-argument one and pass null for whatever they
 * leave out. Only the last constructor adds a value, and it does so as an int.
 */
using System.Collections.Generic;

/// <summary>
/// One metrics event: its name, up to three type levels, string data and an optional value.
/// </summary>
[System.Serializable]
public class MetricEventData
{
	public string EventName { get; private set; }
	public string PrimaryType { get; private set; }
	public string SecondaryType { get; private set; }
	public string TertiaryType { get; private set; }

	/// <summary>
	/// Never null: senders add their summary keys to it.
	/// </summary>
	public Dictionary<string, string> AdditionalData { get; private set; }

	public int? ValueInt { get; private set; }
	public double? ValueDouble { get; private set; }

	public bool IsValueInt { get { return ValueInt.HasValue; } }
	public bool IsValueDouble { get { return ValueDouble.HasValue; } }
	public bool HasEventValue { get { return IsValueInt || IsValueDouble; } }

	/// <summary>
	/// Prefers the int value and returns an empty string when neither value is set; ValueInt 5
	/// gives "5". A double is formatted with the current culture.
	/// </summary>
	public string ValueToString
	{
		get
		{
			if (IsValueInt)
			{
				return ValueInt.Value.ToString();
			}
			return IsValueDouble ? ValueDouble.Value.ToString() : string.Empty;
		}
	}

	/// <summary>
	/// Secondary and tertiary types stay null.
	/// </summary>
	public MetricEventData(string event_name, string primary_type)
		: this(event_name, primary_type, null, null, null)
	{
	}

	public MetricEventData(string event_name, string primary_type, Dictionary<string, string> additional_data)
		: this(event_name, primary_type, null, null, additional_data)
	{
	}

	public MetricEventData(string event_name, string primary_type, string secondary_type)
		: this(event_name, primary_type, secondary_type, null, null)
	{
	}

	public MetricEventData(string event_name, string primary_type, string secondary_type, Dictionary<string, string> additional_data)
		: this(event_name, primary_type, secondary_type, null, additional_data)
	{
	}

	public MetricEventData(string event_name, string primary_type, string secondary_type, string tertiary_type)
		: this(event_name, primary_type, secondary_type, tertiary_type, null)
	{
	}

	public MetricEventData(string event_name, string primary_type, string secondary_type, string tertiary_type, Dictionary<string, string> additional_data)
	{
		EventName = event_name;
		PrimaryType = primary_type;
		SecondaryType = secondary_type;
		TertiaryType = tertiary_type;
		// A null dictionary becomes a new empty one, so AdditionalData is never null. A passed
		// dictionary is stored by reference, so later changes made through either reference show
		// up in both.
		AdditionalData = additional_data ?? new Dictionary<string, string>();
	}

	/// <summary>
	/// Chains first, so every field is set before the int value is added.
	/// </summary>
	public MetricEventData(string event_name, string primary_type, string secondary_type, string tertiary_type, Dictionary<string, string> additional_data, int value)
		: this(event_name, primary_type, secondary_type, tertiary_type, additional_data)
	{
		ValueInt = value;
	}
}
