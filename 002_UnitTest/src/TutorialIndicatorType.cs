/// <summary>
/// Indicators pointing at a tutorial's forced move.
/// </summary>
public enum TutorialIndicatorType
{
	None = 0,
	Arrow,
	ArrowWithTrail,
}
