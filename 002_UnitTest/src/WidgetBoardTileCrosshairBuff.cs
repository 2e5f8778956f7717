/// <summary>
/// Crosshair shown on a board tile that a friendly effect targets.
/// </summary>
public class WidgetBoardTileCrosshairBuff : ResourceBase
{
}
