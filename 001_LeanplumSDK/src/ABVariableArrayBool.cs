/// <summary>
/// A/B variable holding a bool array, parsed from a JSON list.
/// </summary>
public class ABVariableArrayBool : ABVariable<bool[]>
{
	public ABVariableArrayBool(string name, bool[] default_value)
		: base(name, default_value)
	{
	}
}
