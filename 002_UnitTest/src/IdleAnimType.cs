/// <summary>
/// Idle animation variants of a unit.
/// </summary>
public enum IdleAnimType
{
	Normal = 0,
}
