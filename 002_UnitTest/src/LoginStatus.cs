/// <summary>
/// Steps of logging the player in and out (EnumCache.LOGIN_STATUS names each).
/// </summary>
public enum LoginStatus
{
	Uninitialized = 0,

	RenewingToken,
	RenewedToken,

	CreatingAccount,
	CreateAccountFailed,

	LoggingIn,
	LoggedIn,
	LoginFailed,

	InitializedData,
	InitializeDataFailed,

	LoggingOut,
	LoggedOut,
}
