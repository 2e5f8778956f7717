/// <summary>
/// Where the tutorial character's text sits; OK is the confirm layout.
/// </summary>
public enum TutorialCharacterTextPosition
{
	Left = 0,
	Top,
	OK,
}
