/// <summary>
/// A/B variable holding one int, converted from the raw JSON value.
/// </summary>
public class ABVariableInt : ABVariable<int>
{
	public ABVariableInt(string name, int default_value)
		: base(name, default_value)
	{
	}
}
