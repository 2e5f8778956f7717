using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The device's local notification list. Notifications are kept and listed here; this platform
/// shows none of them.
/// </summary>
public static class AndroidNotificationManager
{
	/// <summary>
	/// A notification as handed to the device.
	/// </summary>
	public class ScheduledNotification
	{
		public string Name { get; set; }
		public string AlertTypeId { get; set; }
		public DateTime FireTime { get; set; }
		public string AlertTitleText { get; set; }
		public string AlertBodyText { get; set; }
	}

	private static List<ScheduledNotification> s_scheduled = new List<ScheduledNotification>();

	public static List<ScheduledNotification> ScheduledNotifications
	{
		get { return new List<ScheduledNotification>(s_scheduled); }
	}

	public static void schedule_notification(Notification notification)
	{
		ScheduledNotification scheduled = new ScheduledNotification();
		scheduled.Name = notification.Name;
		scheduled.AlertTypeId = notification.AlertTypeId;
		scheduled.FireTime = notification.FireTime;
		scheduled.AlertTitleText = notification.AlertTitleText;
		scheduled.AlertBodyText = notification.AlertBodyText;
		s_scheduled.RemoveAll(x => x.Name == scheduled.Name);
		s_scheduled.Add(scheduled);
		Debug.Log(string.Format("Notification scheduled: {0} at {1}", scheduled.Name, scheduled.FireTime));
	}

	public static void cancel_all_notifications()
	{
		s_scheduled.Clear();
	}

	/// <summary>
	/// The push notification type the game was opened from; this platform receives no push
	/// notifications, so there is none.
	/// </summary>
	public static string get_pending_notification_type()
	{
		return null;
	}
}
