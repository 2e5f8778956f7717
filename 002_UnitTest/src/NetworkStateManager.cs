/*
 * Keeps the last seen network type in shared static state. Reading isConnected or NetworkType
 * starts polling, and after that the type is checked on every engine update. check_network maps
 * the engine's reachability to Mobile, WiFi or Invalid. Only when the type changes does it raise
 * the type event, and then the connected event. stop() unsubscribes but keeps the last type, so a
 * later read restarts polling and compares against that earlier value.
 */
using System;
using UnityEngine;

/// <summary>
/// Watches the device's network (the engine's Application.internetReachability) every frame and
/// raises events when it changes. It starts when first asked and runs until stop().
/// </summary>
public static class NetworkStateManager
{
	private static bool s_is_running = false;
	private static DeviceUtilities.NetworkType s_network_type = DeviceUtilities.NetworkType.Invalid;

	public static event Action<bool> OnConnectedEvent;

	/// <summary>
	/// Previous type, new type.
	/// </summary>
	public static event Action<DeviceUtilities.NetworkType, DeviceUtilities.NetworkType> OnNetworkTypeChangedEvent;

	public static bool isConnected
	{
		get
		{
			start();
			return s_network_type != DeviceUtilities.NetworkType.Invalid;
		}
	}

	public static DeviceUtilities.NetworkType NetworkType
	{
		get
		{
			start();
			return s_network_type;
		}
	}

	public static void stop()
	{
		if (!s_is_running)
		{
			return;
		}

		s_is_running = false;
		UnityEventManager.Instance.on_unity_update_event -= on_update_listener;
	}

	private static void start()
	{
		if (s_is_running)
		{
			return;
		}

		s_is_running = true;
		UnityEventManager.Instance.on_unity_update_event += on_update_listener;
		// Polls at once so the first read gets the current type rather than Invalid.
		check_network();
	}

	private static void on_update_listener(float delta_time)
	{
		check_network();
	}

	private static void check_network()
	{
		// Any other reachability, such as NotReachable, stays Invalid and so counts as
		// disconnected.
		DeviceUtilities.NetworkType network_type = DeviceUtilities.NetworkType.Invalid;
		switch (Application.internetReachability)
		{
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				network_type = DeviceUtilities.NetworkType.Mobile;
				break;
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				network_type = DeviceUtilities.NetworkType.WiFi;
				break;
		}

		if (network_type == s_network_type)
		{
			return;
		}

		DeviceUtilities.NetworkType previous = s_network_type;
		s_network_type = network_type;

		if (OnNetworkTypeChangedEvent != null)
		{
			OnNetworkTypeChangedEvent(previous, network_type);
		}

		bool was_connected = previous != DeviceUtilities.NetworkType.Invalid;
		bool is_connected = network_type != DeviceUtilities.NetworkType.Invalid;
		// Example: Mobile to WiFi raises only the type event, while WiFi to Invalid raises both,
		// the connected event with false.
		if (was_connected != is_connected && OnConnectedEvent != null)
		{
			OnConnectedEvent(is_connected);
		}
	}
}
