/// <summary>
/// Navigation buttons a tutorial highlights.
/// </summary>
public enum TutorialNavigationType
{
	None = 0,
	Home,
	Cards,
	Shop,
	Achievements,
	Leaderboards,
}
