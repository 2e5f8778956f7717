/// <summary>
/// Values of AccountResponseInfo.ErrorCode; a taken user GUID comes back as an unavailable name
/// with a suggested one.
/// </summary>
public static class AccountErrorCode
{
	public const int NONE = (int)AccountsApiRelay.ErrorCode.None;
	public const int USER_GUID_IN_USE = (int)AccountsApiRelay.ErrorCode.UsernameUnavailable;
}
