using System.Collections.Generic;

/// <summary>
/// A named A/B test variable. Every variable registers itself by name when it is constructed.
/// </summary>
public abstract class ABVariableBase
{
	private static Dictionary<string, ABVariableBase> s_variables = new Dictionary<string, ABVariableBase>();

	public string Name { get; private set; }

	/// <summary>
	/// The value the A/B service sent, as it arrived; null when the service sent none.
	/// </summary>
	public object DashboardValue { get; protected set; }

	public static IEnumerable<ABVariableBase> AllVariables
	{
		get { return s_variables.Values; }
	}

	protected ABVariableBase(string name)
	{
		Name = name;
		s_variables[name] = this;
	}

	public static ABVariableBase find(string name)
	{
		ABVariableBase variable = null;
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		s_variables.TryGetValue(name, out variable);
		return variable;
	}

	public abstract object get_value(ABTestManager.VariableValueType value_type);
	public abstract void set_dashboard_value(object raw_value);
	public abstract void set_override_value(object raw_value);
}
