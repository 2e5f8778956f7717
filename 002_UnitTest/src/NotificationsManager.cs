using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Schedules the Notification components below it with the device when the game goes to the
/// background, and cancels them when it comes back.
/// </summary>
public class NotificationsManager : MonoBehaviourSingleton<NotificationsManager>
{
	private bool m_notifications_enabled = true;

	public bool NotificationsEnabled
	{
		get { return m_notifications_enabled; }
		set
		{
			m_notifications_enabled = value;
			if (!value)
			{
				AndroidNotificationManager.cancel_all_notifications();
			}
		}
	}

	private void Start()
	{
		m_notifications_enabled = Main.NotificationsOn;
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			schedule_notifications();
		}
		else
		{
			AndroidNotificationManager.cancel_all_notifications();
		}
	}

	private void OnApplicationQuit()
	{
		schedule_notifications();
	}

	private void schedule_notifications()
	{
		AndroidNotificationManager.cancel_all_notifications();
		if (!m_notifications_enabled)
		{
			return;
		}
		Notification[] notifications = GetComponentsInChildren<Notification>();
		for (int i = 0; i < notifications.Length; ++i)
		{
			if (notifications[i].Schedulable)
			{
				AndroidNotificationManager.schedule_notification(notifications[i]);
			}
		}
	}
}
