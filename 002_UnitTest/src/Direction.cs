/// <summary>
/// Board directions.
/// </summary>
public enum Direction
{
	North = 0,
	East,
	South,
	West,
}
