/// <summary>
/// The state of the current touch or mouse press.
/// </summary>
public enum InputState
{
	None = 0,
	NewTouch,
	Hold,
	Drag,
	Release,
}
