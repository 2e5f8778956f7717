using System.Collections.Generic;

/// <summary>
/// Spawns the visuals of a played card on its target tiles.
/// </summary>
public interface ICardVisualManager
{
	void spawn_visuals(CardActionPlay play_action, List<IntVector2> targets);
}
