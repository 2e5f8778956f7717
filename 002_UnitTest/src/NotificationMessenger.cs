/*
 * Adapts one configured notification type to the Notification base class by forwarding each alert
 * property to the game notification that GameNotificationManager holds for that type. The
 * messenger stores only the type, and handling a delivered notification goes back to the manager
 * with that same type.
 */
using System;
using System.Collections;
using UnityEngine;

public class NotificationMessenger : Notification
{
	[SerializeField] private NotificationType m_notification_type = NotificationType.Invalid;


	/// <summary>
	/// Looked up again on every read instead of cached, so each forwarded property reflects the
	/// manager's current object for m_notification_type.
	/// </summary>
	private GameNotificationBase GameNotification
	{
		get
		{
			GameNotificationBase notification = GameNotificationManager.Instance.get_notification(m_notification_type, true);
			return notification;
		}
	}


	#region Overrides
	public override string Name
	{
		get
		{
			// The enum value is padded to two digits, so a type with value 7 yields
			// "Notification07".
			return "Notification" + ((int)m_notification_type).ToString("00");
		}
	}

	public override string AlertTypeId
	{
		get
		{
			return GameNotification.AlertTypeId;
		}
	}

	public override DateTime FireTime
	{
		get
		{
			return GameNotification.FireTime;
		}
	}

	public override string AlertActionText
	{
		get
		{
			return GameNotification.AlertActionText;
		}
	}

	public override string AlertBodyText
	{
		get
		{
			return GameNotification.AlertBodyText;
		}
	}

	public override string AlertTitleText
	{
		get
		{
			return GameNotification.AlertTitleText;
		}
	}

	public override string TickerText
	{
		get
		{
			return GameNotification.TickerText;
		}
	}

	public override string IconName
	{
		get
		{
			return GameNotification.IconName;
		}
	}

	public override Hashtable CustomData
	{
		get
		{
			return null;
		}
	}

	public override bool Schedulable
	{
		get
		{
			// Scheduling is allowed only when the notification is not cancelled and reports itself
			// schedulable; the check short-circuits on cancellation.
			return !GameNotification.IsCancelled && GameNotification.IsSchedulable;
		}
	}

	public override void process_notification(Hashtable custom_data)
	{
		GameNotificationManager.Instance.process_notification(m_notification_type, custom_data);
	}
	#endregion
}
