// Wire protocol: a gcs://host/path URL is sent to http://$VELRERIO_SERVER/path when that environment
// variable is set (read once, e.g. "127.0.0.1:5080"), otherwise to https://host/path.
// Each call is an HTTP POST of the JSON object {"key": <connect key>, "controls": {<set_control values>},
// "data": {<the call's data, with "action" naming the call>}}; the answer must be a JSON object.
// A failed connection or a non-JSON answer calls back with {"success": false, "code": 1, "errorstr": <reason>}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

/// <summary>
/// Sends call data as JSON to the server a gcs:// URL names and hands the JSON answer back to the
/// caller on the thread that sent it.
/// </summary>
public class Dispatch
{
	private const string SCHEME_GCS = "gcs://";
	private const string ENV_SERVER = "VELRERIO_SERVER";
	private const int ERROR_CODE_CONNECTION = 1;

	private static readonly string s_server_override = Environment.GetEnvironmentVariable(ENV_SERVER);
	private static readonly HttpClient s_http_client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

	private string m_url;
	private string m_key;
	private Dictionary<string, object> m_controls = new Dictionary<string, object>();

	public static Dispatch connect(string url, string key)
	{
		Dispatch dispatch = new Dispatch();
		dispatch.m_url = to_http_url(url);
		dispatch.m_key = key ?? string.Empty;
		return dispatch;
	}

	public void set_control(string name, object value)
	{
		m_controls[name] = value;
	}

	/// <summary>
	/// The callback always runs exactly once; a failure arrives as an error answer, never as an
	/// exception.
	/// </summary>
	public async void send(Dictionary<string, object> data, Action<Dictionary<string, object>> callback)
	{
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["key"] = m_key;
		body["controls"] = new Dictionary<string, object>(m_controls);
		body["data"] = data ?? new Dictionary<string, object>();

		Dictionary<string, object> response = null;
		string error = null;
		try
		{
			// With the device's network off nothing leaves it.
			if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable)
			{
				throw new HttpRequestException("the device has no network");
			}
			StringContent content = new StringContent(((IDictionary)body).to_json(), Encoding.UTF8, "application/json");
			HttpResponseMessage http_response = await s_http_client.PostAsync(m_url, content);
			string text = await http_response.Content.ReadAsStringAsync();
			response = text.dictionary_from_json();
			if (response == null)
			{
				error = string.Format("Invalid answer from {0} (HTTP {1})", m_url, (int)http_response.StatusCode);
			}
		}
		catch (Exception e)
		{
			response = null;
			error = string.Format("Connection to {0} failed: {1}", m_url, e.Message);
		}

		if (response == null)
		{
			response = new Dictionary<string, object>();
			response["success"] = false;
			response["code"] = (long)ERROR_CODE_CONNECTION;
			response["errorstr"] = error;
		}

		if (callback != null)
		{
			callback(response);
		}
	}

	private static string to_http_url(string url)
	{
		if (string.IsNullOrEmpty(url) || !url.StartsWith(SCHEME_GCS, StringComparison.OrdinalIgnoreCase))
		{
			return url;
		}
		string rest = url.Substring(SCHEME_GCS.Length);
		int slash = rest.IndexOf('/');
		string host = slash < 0 ? rest : rest.Substring(0, slash);
		string path = slash < 0 ? "/" : rest.Substring(slash);
		if (!string.IsNullOrEmpty(s_server_override))
		{
			host = s_server_override;
			return "http://" + host + path;
		}
		return "https://" + host + path;
	}
}
