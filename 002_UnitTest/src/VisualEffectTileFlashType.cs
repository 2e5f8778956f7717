/// <summary>
/// Tile flashes a card's visuals play on the board; Invalid plays none.
/// </summary>
public enum VisualEffectTileFlashType
{
	Invalid = -1,
}
