/// <summary>
/// Response codes of the REST API, the numbers of RESTfulServerCallBase.ErrorCode.
/// </summary>
public enum RESTfulResponseCode
{
	OK = 0,
	ServerError = 1,
}
