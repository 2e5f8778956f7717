/// <summary>
/// Expressions of the tutorial character.
/// </summary>
public enum TutorialCharacterVariant
{
	None = 0,
	Normal,
	Crazed,
	AweInspired,
}
