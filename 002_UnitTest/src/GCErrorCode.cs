/// <summary>
/// Error codes of the studio's server calls, as RESTfulServerCallBase reports them.
/// </summary>
public static class GCErrorCode
{
	public const RESTfulServerCallBase.ErrorCode NO_ERROR = RESTfulServerCallBase.ErrorCode.None;
}
