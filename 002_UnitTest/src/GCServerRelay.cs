using System;
using System.Collections.Generic;

/// <summary>
/// One call to a studio server: sends its data through Dispatch to Url and finishes with the
/// answer's data or an error code. Answers are {"success": true, "data": {...}} or
/// {"errorstr": "...", "code": n}.
/// </summary>
public class GCServerRelay
{
	public enum ErrorCode : int
	{
		NoError		= 0,
		ServerError	= 1,

		UnknownError = 9999,
	}

	protected const string KEY_SUCCESS	= "success";
	protected const string KEY_DATA		= "data";
	protected const string KEY_CODE		= "code";
	protected const string KEY_ERROR	= "errorstr";

	public event Action<GCServerRelay> on_call_finished_event = null;

	public Dictionary<string, object> Data { get; protected set; }
	public Dictionary<string, object> ResponseData { get; protected set; }
	public ErrorCode ResponseErrorCode { get; protected set; }

	/// <summary>
	/// Server URL of this relay's calls (gcs:// form).
	/// </summary>
	protected virtual string RelayUrl { get { return null; } }

	public GCServerRelay()
	{
	}

	public GCServerRelay(Dictionary<string, object> data)
	{
		Data = data;
	}

	public virtual void send()
	{
		ResponseData = null;
		ResponseErrorCode = ErrorCode.NoError;
		Dispatch.connect(RelayUrl, string.Empty).send(Data, process_server_response);
	}

	protected virtual void process_server_response(Dictionary<string, object> server_response)
	{
		int code = (int)ErrorCode.NoError;
		if (server_response.ContainsKey(KEY_ERROR))
		{
			code = server_response.ContainsKey(KEY_CODE) ? Convert.ToInt32(server_response[KEY_CODE]) : (int)ErrorCode.UnknownError;
		}
		else if (server_response.ContainsKey(KEY_SUCCESS) && server_response[KEY_SUCCESS] is bool && (bool)server_response[KEY_SUCCESS])
		{
			ResponseData = server_response.ContainsKey(KEY_DATA) ? server_response[KEY_DATA] as Dictionary<string, object> : null;
			ResponseData = ResponseData ?? new Dictionary<string, object>();
		}
		else
		{
			code = (int)ErrorCode.UnknownError;
		}
		set_response_error_code(code);
		invoke_on_call_finished_event();
	}

	/// <summary>
	/// Codes this relay does not know become UnknownError.
	/// </summary>
	protected virtual void set_response_error_code(int code)
	{
		ResponseErrorCode = Enum.IsDefined(typeof(ErrorCode), code) ? (ErrorCode)code : ErrorCode.UnknownError;
	}

	protected void invoke_on_call_finished_event()
	{
		if (on_call_finished_event != null)
		{
			on_call_finished_event(this);
		}
	}
}
