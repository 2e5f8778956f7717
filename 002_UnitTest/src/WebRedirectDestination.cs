/// <summary>
/// Web pages the game sends the player to.
/// </summary>
public enum WebRedirectDestination
{
	Invalid = -1,
	OfferWall = 0,
	VideoProvider,
}
