/*
 * Holds a typed A/B variable's default, service and override values and chooses which one callers
 * see. The set_ methods turn raw JSON values into T through parse and raise the flags that Value
 * and get_value read. An override wins over a service value, and a service value wins over the
 * default.
 */
using System;
using System.Collections;
using System.Globalization;

/// <summary>
/// A typed A/B variable: an override wins, then the service's value, then the default.
/// </summary>
public abstract class ABVariable<T> : ABVariableBase
{
	private T m_default_value;
	private T m_dashboard_value;
	private T m_override_value;
	private bool m_has_dashboard_value;

	public bool OverrideEnabled { get; private set; }

	public T Value
	{
		get
		{
			if (OverrideEnabled)
			{
				return m_override_value;
			}
			return m_has_dashboard_value ? m_dashboard_value : m_default_value;
		}
	}

	protected ABVariable(string name, T default_value)
		: base(name)
	{
		m_default_value = default_value;
	}

	public override object get_value(ABTestManager.VariableValueType value_type)
	{
		switch (value_type)
		{
			case ABTestManager.VariableValueType.Dashboard:
				// Gives null rather than the default when the service has sent nothing.
				return m_has_dashboard_value ? (object)m_dashboard_value : null;
			case ABTestManager.VariableValueType.CACHED_OR_DEFAULT:
				// Ignores any override.
				return m_has_dashboard_value ? m_dashboard_value : m_default_value;
			default:
				return Value;
		}
	}

	public override void set_dashboard_value(object raw_value)
	{
		// Parsing runs before the flag is set, so a value that fails to convert throws and leaves
		// the earlier value in place.
		m_dashboard_value = parse(raw_value);
		m_has_dashboard_value = true;
		DashboardValue = raw_value;
	}

	public override void set_override_value(object raw_value)
	{
		m_override_value = parse(raw_value);
		OverrideEnabled = true;
	}

	/// <summary>
	/// Converts a JSON value (long, double, bool, string or list) to T.
	/// </summary>
	private static T parse(object raw_value)
	{
		if (raw_value is T)
		{
			return (T)raw_value;
		}
		if (typeof(T).IsArray)
		{
			Type element_type = typeof(T).GetElementType();
			IList list = (IList)raw_value;
			Array array = Array.CreateInstance(element_type, list.Count);
			for (int i = 0; i < list.Count; ++i)
			{
				// Each element is converted on its own; a JSON long 3 in a list becomes int 3 for
				// an int array.
				array.SetValue(Convert.ChangeType(list[i], element_type, CultureInfo.InvariantCulture), i);
			}
			return (T)(object)array;
		}
		return (T)Convert.ChangeType(raw_value, typeof(T), CultureInfo.InvariantCulture);
	}
}
