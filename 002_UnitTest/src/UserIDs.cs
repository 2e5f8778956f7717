using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The user GUID of this install (every UserIDType names it), kept in PlayerPrefs; a new GUID until
/// the account flow sets one.
/// </summary>
public static class UserIDs
{
	private const string PREFS_KEY_USER_GUID = "UserIDs::UserGUID";
	private const string KEY_USER_GUID = "user_guid";

	/// <summary>
	/// Every id under its server key.
	/// </summary>
	public static Dictionary<string, string> get_all_available_ids()
	{
		return new Dictionary<string, string> { { KEY_USER_GUID, get_user_id(UserIDType.UserGUID) } };
	}

	public static string get_user_id(UserIDType type)
	{
		string user_guid = PlayerPrefs.GetString(PREFS_KEY_USER_GUID, string.Empty);
		if (string.IsNullOrEmpty(user_guid))
		{
			user_guid = Guid.NewGuid().ToString();
			PlayerPrefs.SetString(PREFS_KEY_USER_GUID, user_guid);
		}
		return user_guid;
	}

	public static void reset_user_guid(string user_guid)
	{
		PlayerPrefs.SetString(PREFS_KEY_USER_GUID, user_guid);
	}
}
