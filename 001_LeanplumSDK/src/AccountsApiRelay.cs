using System;
using System.Collections.Generic;

/// <summary>
/// Account calls (create, login, logout, token renew, name change, session start) to the core
/// server.
/// </summary>
public class AccountsApiRelay : GCServerRelay
{
	/// <summary>
	/// MissingData to UserExists mirror the server's numeric codes; the others belong to the
	/// client.
	/// </summary>
	public new enum ErrorCode : int
	{
		None				= 0,

		MissingData			= 11,
		InvalidData			= 12,
		NotAllowed			= 13,
		UserExists			= 14,

		InvalidUsername		= 101,
		MissingUsername		= 102,
		UsernameUnavailable	= 103,

		UnknownError		= 9999,
	}

	public static string Url { get; set; }

	public new ErrorCode ResponseErrorCode { get; private set; }

	protected override string RelayUrl { get { return Url; } }

	public AccountsApiRelay(Dictionary<string, object> data)
		: base(data)
	{
	}

	public override void send()
	{
		ResponseErrorCode = ErrorCode.None;
		base.send();
	}

	protected override void set_response_error_code(int code)
	{
		base.set_response_error_code(code);
		ResponseErrorCode = Enum.IsDefined(typeof(ErrorCode), code) ? (ErrorCode)code : ErrorCode.UnknownError;
	}
}
