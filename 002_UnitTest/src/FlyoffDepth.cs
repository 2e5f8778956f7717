/// <summary>
/// Layers flyoffs are drawn in, lowest first.
/// </summary>
public enum FlyoffDepth
{
	World = 0,
	Screens,
	Popups,
}
