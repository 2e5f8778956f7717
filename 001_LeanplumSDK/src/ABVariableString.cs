/// <summary>
/// A/B variable holding one string, converted from the raw JSON value.
/// </summary>
public class ABVariableString : ABVariable<string>
{
	public ABVariableString(string name, string default_value)
		: base(name, default_value)
	{
	}
}
