using System;
using System.Collections.Generic;

/// <summary>
/// Touches of a frame, for listeners that only need to know that the player is active.
/// </summary>
public static class InputManager
{
	public static event Action<List<TouchResult>> OnTouchResultEvent;
}
