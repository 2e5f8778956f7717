/// <summary>
/// Kinds of saved key.
/// </summary>
public enum SaveKeyType
{
	Other = 0,
}
