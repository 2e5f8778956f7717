/// <summary>
/// A/B variable holding one float, converted from the raw JSON value.
/// </summary>
public class ABVariableFloat : ABVariable<float>
{
	public ABVariableFloat(string name, float default_value)
		: base(name, default_value)
	{
	}
}
