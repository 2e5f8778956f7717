/*
 * Notification for after the premium currency subscription has ended, offered only while its AB
 * flag is on, the subscription is available and more than 30 seconds of it remain.
 */
using System;

public class GameNotificationCurrencyPremiumSubscriptionExpired : GameNotificationBase
{
    private const double SECONDS_DELAY = 30d;
    
    public override string AlertTypeId
    {
        get
        {
            return EnumCache.NOTIFICATION_TYPE[NotificationType.CurrencyPremiumSubscriptionReady];
        }
    }
    public override NotificationType NotificationType
    {
        get
        {
            return NotificationType.CurrencyPremiumSubscriptionExpired;
        }
    }
    public override bool IsSchedulable
    {
        get
        {
            if (!ABVariables.NOTIFICATIONS_CURRENCY_PREMIUM_SUBSCRIPTION_EXPIRED.Value)
            {
                return false;
            }

            return CurrencyPremiumSubscription.IsAvailable
                && CurrencyPremiumSubscription.SecondsRemaining > SECONDS_DELAY;
        }
    }
    public override DateTime OriginalFireTime
    {
        get
        {
            // Aims 30 minutes past expiry, floored at 30 s: 600 s remaining gives 600 + 1800 =
            // 2400 s from now.
            double delay = Math.Max(SECONDS_DELAY, CurrencyPremiumSubscription.SecondsRemaining + (30 * 60));
            return DateTime.Now.AddSeconds(delay);
        }
    }
}
