/// <summary>
/// Crosshair shown on a board tile that an attack targets.
/// </summary>
public class WidgetBoardTileCrosshairEnemy : ResourceBase
{
}
