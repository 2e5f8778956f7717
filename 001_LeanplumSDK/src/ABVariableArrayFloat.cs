/// <summary>
/// A/B variable holding a float array, parsed from a JSON list.
/// </summary>
public class ABVariableArrayFloat : ABVariable<float[]>
{
	public ABVariableArrayFloat(string name, float[] default_value)
		: base(name, default_value)
	{
	}
}
