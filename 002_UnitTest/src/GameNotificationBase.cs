/*
 * Base component for local notifications: subclasses supply the type, whether scheduling is
 * currently possible and a preferred fire time, while the manager writes back the adjusted
 * FireTime and IsCancelled and reads Priority and the ignore flags when spacing notifications out.
 * FireTime lives in SaveSystem under a per-type key, so it survives restarts and is shared by any
 * instances reporting the same type.
 */
using UnityEngine;
using System;

public abstract class GameNotificationBase : MonoBehaviour
{
    public const double MAX_SCHEDULE_TIME = 31536000; // 1 year in seconds
    protected const string SAVE_KEY_NOTIFICATION_PREFIX = "GameNotification";
    private const string ICON_NAME = "t2r";

    /// <summary>
    /// Higher wins: the manager keeps only the highest-priority schedulable immediate notification,
    /// and when two notifications fire at the same instant it pushes back the one with lower
    /// priority.
    /// </summary>
    [SerializeField] private int m_priority = 0;
    [SerializeField] private string m_ticker_key;
    [SerializeField] private bool m_ignore_blackout_period = false;
    [SerializeField] private bool m_ignore_daily_limit = false;
    [SerializeField] private bool m_ignore_min_hours_between = false;

    public bool IsCancelled { get; set; }
    public DateTime FireTime
    {
        get
        {
            if (m_save_key_fire_time == null)
            {
                // The key is built on first access because NotificationType comes from the
                // subclass, and it is then cached in m_save_key_fire_time.
                m_save_key_fire_time = SAVE_KEY_NOTIFICATION_PREFIX + EnumCache.NOTIFICATION_TYPE[this.NotificationType] + "FireTime";
            }
            return SaveSystem.get_date(m_save_key_fire_time);
        }
        set
        {
            if (m_save_key_fire_time == null)
            {
                m_save_key_fire_time = SAVE_KEY_NOTIFICATION_PREFIX + EnumCache.NOTIFICATION_TYPE[this.NotificationType] + "FireTime";
            }

            SaveSystem.set_date(m_save_key_fire_time, value);
        }
    }
    public int Priority
    {
        get
        {
            return m_priority;
        }
    }
    public virtual string AlertActionText
    {
        get
        {
            return TickerText;
        }
    }
    public virtual string AlertBodyText
    {
        get
        {
            return TickerText;
        }
    }
    public string AlertTitleText
    {
        get
        {
            return "Velrerio";
        }
    }
    public virtual string TickerText
    {
        get
        {
            return Localization.Get(m_ticker_key);
        }
    }
	public string IconName
	{
		get
		{
			return ICON_NAME;
		}
	}
    public bool IgnoreBlackoutPeriod
    {
        get
        {
            return m_ignore_blackout_period;
        }
    }
    public bool IgnoreDailyLimit
    {
        get
        {
            return m_ignore_daily_limit;
        }
    }
    public bool IgnoreMinHoursBetween
    {
		get
        {
            return m_ignore_min_hours_between;
        }
    }
    /// <summary>
    /// Null means no reward; the manager grants a reward only when this is non-null, its type is
    /// not Invalid and its amount is positive.
    /// </summary>
    public virtual PlayerResourceChangeData PlayerResource
    {
        get
        {
            return null;
        }
    }

    public abstract string AlertTypeId { get; }
    public abstract NotificationType NotificationType { get; }
    public abstract DateTime OriginalFireTime { get; }
    public abstract bool IsSchedulable { get; }

    private string m_save_key_fire_time;
}
