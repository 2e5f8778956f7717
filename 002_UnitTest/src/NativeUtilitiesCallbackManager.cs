/*
 * Routes each permission answer to one of two events by the granted flag. Nothing is stored, so a
 * listener that subscribes after an answer never hears it.
 */
using System;

/// <summary>
/// Answers of the device's permission requests.
/// </summary>
public static class NativeUtilitiesCallbackManager
{
	public static event Action<AndroidDangerousPermissions> OnRequestPermissionsResultGranted;
	public static event Action<AndroidDangerousPermissions> OnRequestPermissionsResultDenied;

	public static void on_request_permissions_result(AndroidDangerousPermissions permission, bool granted)
	{
		Action<AndroidDangerousPermissions> handler = granted ? OnRequestPermissionsResultGranted : OnRequestPermissionsResultDenied;
		if (handler != null)
		{
			handler(permission);
		}
	}
}
