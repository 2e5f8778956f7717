/// <summary>
/// Where an interstitial ad may show; every value is a placement (AdManager walks them all).
/// </summary>
public enum InterstitialPlacement
{
	Debug = 0,
	GameStart,
	GameQuit,
	Idle,
}
