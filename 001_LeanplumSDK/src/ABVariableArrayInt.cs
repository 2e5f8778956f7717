/// <summary>
/// A/B variable holding an int array, parsed from a JSON list.
/// </summary>
public class ABVariableArrayInt : ABVariable<int[]>
{
	public ABVariableArrayInt(string name, int[] default_value)
		: base(name, default_value)
	{
	}
}
