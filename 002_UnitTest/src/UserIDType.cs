/// <summary>
/// Kinds of user id. Every caller reads the user GUID: GUID and Ranked are other names of it.
/// </summary>
public enum UserIDType
{
	UserGUID = 0,
	GUID = UserGUID,
	Ranked = UserGUID,
}
