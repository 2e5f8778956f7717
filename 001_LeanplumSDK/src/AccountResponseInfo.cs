/// <summary>
/// Result of a create, login or similar call; ErrorCode 0 means success and the other fields
/// default to empty strings.
/// </summary>
public class AccountResponseInfo
{
	public AccountResponseInfo (int error_code = 0, string suggested_username = "", string user_id = "",
								string username = "",
								string session_token = "", string display_name = "")
	{
		ErrorCode = error_code;
		SuggestedUsername = suggested_username;
		UserID = user_id;
		Username = username;
		SessionToken = session_token;
		DisplayName = display_name;
	}

	// the error code
	public int ErrorCode { get; set; }

	// the suggested username
	public string SuggestedUsername { get; set; }

	// the userId for the account
	public string UserID { get; set; }

	// the username for the account
	public string Username { get; set; }

	// the token associated with the session
	public string SessionToken { get; set; }

	public string DisplayName { get; set; }

	public override string ToString ()
	{
		// The output includes the session token, so it should not reach shared logs.
		return string.Format ("AccountResponseInfo: \n\tErrorCode: {0}\n\tSuggestedUsername: {1}\n\tUserID: {2}\n\tUsername: {3}\n\tSessionToken: {4}\n\tDisplayName: {5}",
			ErrorCode, SuggestedUsername, UserID, Username, SessionToken, DisplayName);
	}
}
