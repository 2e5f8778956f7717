using UnityEngine;

/// <summary>
/// Class handles a single preview of a world arena.
/// </summary>
public class WidgetArenaPreview : ResourceBase
{
}
