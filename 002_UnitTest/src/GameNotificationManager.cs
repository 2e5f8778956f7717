using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class GameNotificationManager : MonoBehaviourSingleton<GameNotificationManager>
{
    private const string SAVE_KEY_LAST_NOTIFICATION_TIME = "Notifications::LastNotificationTime";
    private const string SAVE_KEY_DATE_DAILY_LIMIT_RESET = "Notifications::DateDailyLimitReset";
    private const string SAVE_KEY_DAILY_FIRED_COUNT = "Notifications::DailyFiredCount";
    public static Action<GameNotificationBase> on_game_notification_processed_event = null;

    public static Action<PushNotificationType> on_push_notification_processed_event = null;
    
    [SerializeField] private int m_blackout_period_start_hour;
    [SerializeField] private int m_blackout_period_end_hour;

    private List<GameNotificationBase> m_notifications;
    private bool m_updated = false;

    private int DailyFiredCount
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_DAILY_FIRED_COUNT);
        }
        set
        {
            SaveSystem.set_int(SAVE_KEY_DAILY_FIRED_COUNT, value);
        }
    }
    private System.DateTime DateDailyLimitReset
    {
        get
        {
            return SaveSystem.get_date(SAVE_KEY_DATE_DAILY_LIMIT_RESET);
        }
        set
        {
            SaveSystem.set_date(SAVE_KEY_DATE_DAILY_LIMIT_RESET, value);
        }
    }

    public void check_for_push_notifications()
    {
        #if UNITY_ANDROID
        try
        {
            string stored_notification_type = AndroidNotificationManager.get_pending_notification_type();
            if (!MoreMountains.NiceProject.Utils.is_null_or_empty(stored_notification_type))
            {
                try
                {
                    PushNotificationType id = (PushNotificationType)System.Enum.Parse(typeof(PushNotificationType), stored_notification_type);
                    if (on_push_notification_processed_event != null)
                    {
                        on_push_notification_processed_event(id);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Invalid PushNotificationType: " + stored_notification_type + "\n" + e);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Note: get_pending_notification_type on Android native threw an exception\n" + ex);
        }
        #endif

    }
    public void update_notification_fire_times()
    {
        if (m_updated) return;
        update_daily_limit();

        List<GameNotificationBase> schedulables = new List<GameNotificationBase>(m_notifications.Count);
        
        GameNotificationBase immediate_notification = null;
        for (int i = 0; i < m_notifications.Count; i++)
        {
            GameNotificationBase notif = m_notifications[i];
            notif.IsCancelled = true;

            if (!notif.IsSchedulable)
            {
                continue;
            }
            if (notif is GameNotificationImmediate)
            {
                if (immediate_notification == null || notif.Priority > immediate_notification.Priority)
                {
                    immediate_notification = notif;
                }
            }
            else
            {
                notif.IsCancelled = false;
                notif.FireTime = notif.OriginalFireTime;
                schedulables.Add(notif);
            }
        }
        if (immediate_notification != null)
        {
            immediate_notification.FireTime = immediate_notification.OriginalFireTime;
            immediate_notification.IsCancelled = false;
        }

        schedulables.Sort((x, y) => { return x.FireTime.CompareTo(y.FireTime); });
        
        DateTime min_valid_time = DateTime.Now.AddSeconds(ABVariables.NOTIFICATIONS_MIN_DELAY.Value);

        for (int i = 0; i < schedulables.Count; i++)
        {
            GameNotificationBase notif = schedulables[i];
            if (notif.FireTime < min_valid_time)
            {
                notif.FireTime = min_valid_time;
            }
        }

        bool conflict = false;
        Dictionary<int, List<GameNotificationBase>> notifications_per_day = new Dictionary<int, List<GameNotificationBase>>(schedulables.Count);
        DateTime last_notification_time = SaveSystem.get_date(SAVE_KEY_LAST_NOTIFICATION_TIME);
        do
        {
            notifications_per_day.Clear();
            for (int i = 0; i < schedulables.Count; i++)
            {
                GameNotificationBase notif = schedulables[i];
                if (!notifications_per_day.ContainsKey(day_key(notif.FireTime)))
                {
                    notifications_per_day[day_key(notif.FireTime)] = new List<GameNotificationBase>(10);
                }
                notifications_per_day[day_key(notif.FireTime)].Add(notif);
            }

            conflict = false;

            check_daily_limit(notifications_per_day);
            conflict = check_hour_limits(notifications_per_day, last_notification_time);
        }
        while (conflict);

        m_updated = true;
        GameHelper.wait_to_call(this, () =>
        {
            m_updated = false;
        }, 0f);

        if (UnityEngine.Debug.isDebugBuild)
        {
            m_notifications.Sort((x, y) => { return x.FireTime.CompareTo(y.FireTime); });
            StringBuilder sb = new StringBuilder(100);
            sb.AppendLine(string.Format("{0} Notifications Setup", m_notifications.Count));
            for (int i = 0; i < schedulables.Count; i++)
            {
                GameNotificationBase notif = schedulables[i];
                sb.AppendLine(string.Format("{0} Schedulable: {1} | Cancelled: {2}", notif.NotificationType, notif.IsSchedulable, notif.IsCancelled));
                if (notif.IsSchedulable && !notif.IsCancelled)
                {
                    sb.Append(string.Format(", FireTime: {0}, OriginalFireTime: {1}", notif.FireTime, notif.OriginalFireTime));
                }
            }
        }
    }
    public GameNotificationBase get_notification(NotificationType type, bool update_fire_times = false)
    {
        if (update_fire_times)
        {
            update_notification_fire_times();
        }

        return m_notifications.FirstOrDefault(x => x.NotificationType == type);
    }
    public void process_notification(NotificationType type, Hashtable custom_data)
    {
        GameNotificationBase notif = get_notification(type, false);

        StartCoroutine(process_notification_coroutine(notif));
    }
    private IEnumerator process_notification_coroutine(GameNotificationBase notif)
    {
        yield return null;
        
        SaveSystem.set_date(SAVE_KEY_LAST_NOTIFICATION_TIME, DateTime.Now);

        Dictionary<PlayerResourceType, int> rewards_earned = new Dictionary<PlayerResourceType, int>();

        if (notif == null)
        {
            yield break;
        }


        if (notif.PlayerResource != null &&
            notif.PlayerResource.PlayerResourceType != PlayerResourceType.Invalid &&
            notif.PlayerResource.Amount > 0)
        {
            int amount = 0;
            if (rewards_earned.TryGetValue(notif.PlayerResource.PlayerResourceType, out amount))
            {
                if (notif.PlayerResource.Amount > amount)
                {
                    rewards_earned[notif.PlayerResource.PlayerResourceType] = notif.PlayerResource.Amount;
                }
            }
            else
            {
                rewards_earned[notif.PlayerResource.PlayerResourceType] = notif.PlayerResource.Amount;
            }
        }

        foreach (KeyValuePair<PlayerResourceType, int> reward_kvp in rewards_earned)
        {
            MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(reward_kvp.Key, reward_kvp.Value, PlayerResourceSource.Notifications);
        }

        if (on_game_notification_processed_event != null)
        {
            on_game_notification_processed_event(notif);
        }
    }
    private bool is_in_blackout_period(DateTime date)
    {
        if (m_blackout_period_start_hour <= m_blackout_period_end_hour)
        {
            return (date.Hour >= m_blackout_period_start_hour && date.Hour < m_blackout_period_end_hour);
        }
        return (date.Hour >= m_blackout_period_start_hour || date.Hour < m_blackout_period_end_hour);
    }
    private static int day_key(DateTime date)
    {
        return (int)(date.Date.Ticks / TimeSpan.TicksPerDay);
    }
    private DateTime clamp_around_blackout_period(DateTime date)
    {
        if (is_in_blackout_period(date))
        {
            DateTime start = new DateTime(date.Year, date.Month, date.Day, m_blackout_period_end_hour, 0, 0, 0, date.Kind);

            if (start < date)
            {
                start = start.AddDays(1);
            }
            
            return start;
        }
        else
        {
            return date;
        }
    }
    private void check_daily_limit(Dictionary<int, List<GameNotificationBase>> notifications_per_day)
    {
        bool resolve = false;
        
        List<int> days = null;
        do
        {
            resolve = false;
            
            days = notifications_per_day.Keys.ToList();
            days.Sort((x, y) => { return x.CompareTo(y); });
            for (int i = 0; i < days.Count; i++)
            {
                List<GameNotificationBase> notifications = notifications_per_day[days[i]];
                notifications.Sort((x, y) => { return x.FireTime.CompareTo(y.FireTime); });

                int count = notifications.Count;
                if (day_key(DateTime.Now) == days[i])
                {
                    // if the start day was today, then let's account for the fact that notifications already fired today
                    count += this.DailyFiredCount;
                }
                
                if (count > ABVariables.NOTIFICATIONS_MAX_PER_DAY.Value)
                {
                    for (int j = notifications.Count - 1; j >= 1; j--)
                    {
                        if (count <= ABVariables.NOTIFICATIONS_MAX_PER_DAY.Value)
                        {
                            break;
                        }
                        else if (notifications[j].IgnoreDailyLimit)
                        {
                            continue;
                        }

                        DateTime new_date = notifications[j].FireTime.AddDays(1);
                        int new_day = day_key(new_date);
                        if (!notifications_per_day.ContainsKey(new_day))
                        {
                            notifications_per_day[new_day] = new List<GameNotificationBase>();
                            resolve = true;
                        }

                        notifications[j].FireTime = new DateTime(new_date.Year, new_date.Month, new_date.Day, m_blackout_period_end_hour, 0, 0, 0, new_date.Kind);

                        notifications_per_day[new_day].Add(notifications[j]);
                        notifications.RemoveAt(j);
                        count--;

                        notifications_per_day[days[i]] = notifications;
                    }
                }
            }
        }
        while (resolve);
}
    private bool check_hour_limits(Dictionary<int, List<GameNotificationBase>> notifications_per_day, DateTime last_notification_time)
    {
        bool conflict = false;

        List<int> days = notifications_per_day.Keys.ToList();
        days.Sort((x, y) => { return x.CompareTo(y); });

        do
        {
            conflict = false;
            for (int i = 0; i < days.Count; i++)
            {
                List<GameNotificationBase> notifications = notifications_per_day[days[i]];
                notifications.Sort((x, y) => { return x.FireTime.CompareTo(y.FireTime); });

                if (notifications.Count > 0 && !notifications[0].IgnoreMinHoursBetween && notifications[0].FireTime < last_notification_time.AddHours(ABVariables.NOTIFICATIONS_MIN_HOURS_BETWEEN.Value))
                {
                    notifications[0].FireTime = last_notification_time.AddHours(ABVariables.NOTIFICATIONS_MIN_HOURS_BETWEEN.Value);
                }

                for (int j = 1; j < notifications.Count; j++)
                {
                    GameNotificationBase notif_a = notifications[j - 1];
                    GameNotificationBase notif_b = notifications[j];

                    if (notif_a.FireTime == notif_b.FireTime)
                    {
                        if (notif_b.Priority > notif_a.Priority || notif_b.IgnoreMinHoursBetween)
                        {
                            notif_a.FireTime = notif_a.FireTime.AddHours(ABVariables.NOTIFICATIONS_MIN_HOURS_BETWEEN.Value);
                        }
                        else
                        {
                            notif_b.FireTime = notif_b.FireTime.AddHours(ABVariables.NOTIFICATIONS_MIN_HOURS_BETWEEN.Value);
                        }
                        conflict = true;
                    }
                    else
                    {
                        if (!notif_b.IgnoreMinHoursBetween && notif_b.FireTime < last_notification_time.AddHours(ABVariables.NOTIFICATIONS_MIN_HOURS_BETWEEN.Value))
                        {
                            notif_b.FireTime = last_notification_time.AddHours(ABVariables.NOTIFICATIONS_MIN_HOURS_BETWEEN.Value);
                        }

                        if (!notif_b.IgnoreMinHoursBetween && notif_b.FireTime <= notif_a.FireTime.AddHours(ABVariables.NOTIFICATIONS_MIN_HOURS_BETWEEN.Value))
                        {
                            notif_b.FireTime = notif_a.FireTime.AddHours(ABVariables.NOTIFICATIONS_MIN_HOURS_BETWEEN.Value);
                        }
                    }
                }
            }
        }
        while (conflict);

        bool resolved_blackout_period = false;
        for (int i = 0; i < days.Count; i++)
        {
            List<GameNotificationBase> notifications = notifications_per_day[days[i]];
            for (int j = 0; j < notifications.Count; j++)
            {
                GameNotificationBase notif = notifications[j];

                if (!notif.IgnoreBlackoutPeriod &&
                    is_in_blackout_period(notif.FireTime))
                {
                    notif.FireTime = clamp_around_blackout_period(notif.FireTime);
                    resolved_blackout_period = true;
                }
            }
        }

        return resolved_blackout_period;
    }
    private void update_daily_limit()
    {
        if (DateTime.Now < DateDailyLimitReset)
        {
            return;
        }

        DailyFiredCount = 0;
        DateDailyLimitReset = DateTime.Today;

        if (DateDailyLimitReset < DateTime.Now)
        {
            DateDailyLimitReset = DateDailyLimitReset.AddDays(1);
        }

        DateTime start_day = DateDailyLimitReset.AddDays(-1);

        for (int i = 0; i < m_notifications.Count; i++)
        {
            if (m_notifications[i].FireTime < DateTime.Now && m_notifications[i].FireTime >= start_day)
            {
                ++DailyFiredCount;
            }
        }
    }

    private void on_application_resume_listener(bool is_new_session_on_return)
    {
        update_daily_limit();
        check_for_push_notifications();
    }

    private void Awake()
    {
        MonoBehaviourSingleton<GameNotificationManager>.Instance = this;

        m_notifications = new List<GameNotificationBase>(GetComponentsInChildren<GameNotificationBase>());

        update_daily_limit();

        SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
    }
}
