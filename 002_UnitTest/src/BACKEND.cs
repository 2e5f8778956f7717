/// <summary>
/// Server action ids by backend area, numbered as RESTfulActionType.
/// </summary>
public static class BACKEND
{
	public enum ARENA
	{
		GET_DATA = (int)RESTfulActionType.ArenasGetArenasInfo,
	}
}
