/*
 * Warning before VIP status ends, offered while its AB flag is on and more than 30 seconds of VIP
 * remain.
 */
using System;

public class GameNotificationVIPExpiring : GameNotificationBase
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
            return NotificationType.VIPExpiring;
        }
    }
    public override bool IsSchedulable
    {
        get
        {
            if (!ABVariables.NOTIFICATIONS_VIP_EXPIRING.Value)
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
            // Subtracts the warn time from what is left, floored at 30 s: 7200 s left and a 3600 s
            // setting give 3600 s, while 1800 s left gives 30.
            double delay = Math.Max(SECONDS_DELAY, MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining - ABVariables.NOTIFICATIONS_VIP_EXPIRING_WARN_TIME.Value);
            return DateTime.Now.AddSeconds(delay);
        }
    }
}
