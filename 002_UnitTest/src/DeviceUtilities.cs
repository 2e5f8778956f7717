using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the game asks of the device. There is no phone under this build, so the answers are plain:
/// the device id is the engine's SystemInfo.deviceUniqueIdentifier, the advertiser id a random id
/// drawn once and kept in PlayerPrefs (delivered a frame after it is asked for, as the native call
/// answers), every runtime permission is granted, storage is Application.persistentDataPath, and a
/// native dialog is logged and answered with its positive button.
/// </summary>
public static class DeviceUtilities
{
	public enum NetworkType
	{
		Invalid,
		Mobile,
		WiFi
	}

	private const string PREFS_KEY_ADVERTISER_ID = "DeviceUtilities::AdvertiserID";

	private static List<Action<string>> s_advertiser_id_requests = new List<Action<string>>();

	public static string AdvertiserID { get; private set; }

	public static bool IsAdvertiserIDObtained { get; private set; }

	/// <summary>
	/// Adding a listener asks for the id; the listener is called with it on the next frame.
	/// </summary>
	public static event Action<string> OnAdvertiserIDObtained
	{
		add
		{
			if (s_advertiser_id_requests.Count == 0)
			{
				UnityEventManager.Instance.on_unity_update_event += on_update_listener;
			}
			s_advertiser_id_requests.Add(value);
		}
		remove
		{
			s_advertiser_id_requests.Remove(value);
		}
	}

	/// <summary>
	/// A field, as a property would take the name of get_vendor_id.
	/// </summary>
	public static readonly string vendor_id = SystemInfo.deviceUniqueIdentifier;

	public static string system_info_device_unique_identifier
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}

	public static string internal_storage_path
	{
		get { return Application.persistentDataPath; }
	}

	public static string get_vendor_id()
	{
		return vendor_id;
	}

	public static string get_external_storage_path()
	{
		return Application.persistentDataPath;
	}

	public static bool is_permission_granted(AndroidDangerousPermissions permission)
	{
		return true;
	}

	/// <summary>
	/// The answer arrives through NativeUtilitiesCallbackManager.
	/// </summary>
	public static void check_and_request_permission(AndroidDangerousPermissions permission)
	{
		NativeUtilitiesCallbackManager.on_request_permissions_result(permission, is_permission_granted(permission));
	}

	public static void show_native_dialog(string title, string message, string positive_button, string negative_button, Action on_positive, Action on_negative)
	{
		Debug.Log(string.Format("DeviceUtilities: native dialog \"{0}\": {1} [{2}] [{3}] -> {2}", title, message, positive_button, negative_button));
		if (on_positive != null)
		{
			on_positive();
		}
	}

	public static void fatal_assert(string message)
	{
		Debug.LogError("Fatal assert: " + message);
	}

	private static void on_update_listener(float delta_time)
	{
		UnityEventManager.Instance.on_unity_update_event -= on_update_listener;

		if (!IsAdvertiserIDObtained)
		{
			AdvertiserID = PlayerPrefs.GetString(PREFS_KEY_ADVERTISER_ID, string.Empty);
			if (string.IsNullOrEmpty(AdvertiserID))
			{
				AdvertiserID = Guid.NewGuid().ToString();
				PlayerPrefs.SetString(PREFS_KEY_ADVERTISER_ID, AdvertiserID);
			}
			IsAdvertiserIDObtained = true;
		}

		Action<string>[] requests = s_advertiser_id_requests.ToArray();
		s_advertiser_id_requests.Clear();
		for (int i = 0; i < requests.Length; ++i)
		{
			requests[i](AdvertiserID);
		}
	}
}
