using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A local notification that NotificationsManager schedules while the game is in the background.
/// </summary>
public abstract class Notification : MonoBehaviour
{
	public abstract string Name { get; }
	public abstract string AlertTypeId { get; }
	public abstract DateTime FireTime { get; }
	public abstract string AlertActionText { get; }
	public abstract string AlertBodyText { get; }
	public abstract string AlertTitleText { get; }
	public abstract string TickerText { get; }
	public abstract string IconName { get; }
	public abstract Hashtable CustomData { get; }
	public abstract bool Schedulable { get; }

	/// <summary>
	/// Called when the game is opened from this notification.
	/// </summary>
	public abstract void process_notification(Hashtable custom_data);
}
