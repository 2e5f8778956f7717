/// <summary>
/// Errors of the battle socket; None is no error.
/// </summary>
public enum SocketErrorType
{
	None = 0,
	Unknown,
	ServiceUnavailable,
}
