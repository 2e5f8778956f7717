/*
 * Notification after VIP status ends, offered while its AB flag is on and the VIP manager reports
 * more than 30 seconds left; it shares the VIPExpiring alert type id.
 */
using System;

public class GameNotificationVIPExpired : GameNotificationBase
{
    private const double SECONDS_DELAY = 30d;
    
    public override string AlertTypeId
    {
        get
        {
            return EnumCache.NOTIFICATION_TYPE[NotificationType.VIPExpiring];
        }
    }
    public override NotificationType NotificationType
    {
        get
        {
            return NotificationType.VIPExpired;
        }
    }
    public override bool IsSchedulable
    {
        get
        {
            if (!ABVariables.NOTIFICATIONS_VIP_EXPIRED.Value)
            {
                return false;
            }

            return MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining > SECONDS_DELAY;
        }
    }
    public override DateTime OriginalFireTime
    {
        get
        {
            // Adds the warn time past expiry: 600 s left and a 3600 s setting give 4200 s from
            // now.
            double delay = Math.Max(SECONDS_DELAY, MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining + ABVariables.NOTIFICATIONS_VIP_EXPIRED_WARN_TIME.Value);
            return DateTime.Now.AddSeconds(delay);
        }
    }
}
