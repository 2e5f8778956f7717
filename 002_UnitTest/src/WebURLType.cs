/// <summary>
/// Web redirect destinations under their older name.
/// </summary>
public static class WebURLType
{
	public const WebRedirectDestination Invalid = WebRedirectDestination.Invalid;
}
