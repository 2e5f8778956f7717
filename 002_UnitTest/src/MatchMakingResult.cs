/// <summary>
/// How matchmaking ended. Cancel is Cancelled.
/// </summary>
public enum MatchMakingResult
{
	Success = 0,
	Cancelled,
	Error,
	NoOpponent,

	Cancel = Cancelled,
}
