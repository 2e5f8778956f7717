/// <summary>
/// A/B variable holding one bool, converted from the raw JSON value.
/// </summary>
public class ABVariableBool : ABVariable<bool>
{
	public ABVariableBool(string name, bool default_value)
		: base(name, default_value)
	{
	}
}
