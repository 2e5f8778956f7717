/// <summary>
/// A/B variable holding a string array, parsed from a JSON list.
/// </summary>
public class ABVariableArrayString : ABVariable<string[]>
{
	public ABVariableArrayString(string name, string[] default_value)
		: base(name, default_value)
	{
	}
}
