using System;
using UnityEngine;

/// <summary>
/// Application pause, resume and quit as static events, raised from the engine's
/// OnApplicationPause/OnApplicationQuit through UnityEventManager. The flag of pause and resume
/// tells whether the return starts a new session, i.e. the app was away SESSION_TIMEOUT_SECONDS or
/// longer; on pause it is not known yet and is false.
/// </summary>
public static class SessionManager
{
	private const float SESSION_TIMEOUT_SECONDS = 1800f;

	private static float s_pause_time = 0f;

	public static event Action<bool> OnApplicationPauseEvent;
	public static event Action<bool> OnApplicationResumeEvent;
	public static event Action OnApplicationQuitEvent;

	static SessionManager()
	{
		UnityEventManager.Instance.on_unity_pause_event += on_unity_pause_listener;
		UnityEventManager.Instance.on_unity_quit_event += on_unity_quit_listener;
	}

	private static void on_unity_pause_listener(bool paused)
	{
		if (paused)
		{
			s_pause_time = Time.realtimeSinceStartup;
			if (OnApplicationPauseEvent != null)
			{
				OnApplicationPauseEvent(false);
			}
		}
		else if (OnApplicationResumeEvent != null)
		{
			OnApplicationResumeEvent(Time.realtimeSinceStartup - s_pause_time >= SESSION_TIMEOUT_SECONDS);
		}
	}

	private static void on_unity_quit_listener()
	{
		if (OnApplicationQuitEvent != null)
		{
			OnApplicationQuitEvent();
		}
	}
}
