/// <summary>
/// Where the tutorial character stands.
/// </summary>
public enum TutorialCharacterPosition
{
	Bottom = 0,
	Right,
}
