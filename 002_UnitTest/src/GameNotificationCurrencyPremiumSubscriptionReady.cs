/*
 * Notification of type CurrencyPremiumSubscriptionReady, offered while its AB flag is on and the
 * subscription is available with more than 30 seconds left.
 */
using System;

public class GameNotificationCurrencyPremiumSubscriptionReady : GameNotificationBase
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
            return NotificationType.CurrencyPremiumSubscriptionReady;
        }
    }
    public override bool IsSchedulable
    {
        get
        {
            if (!ABVariables.NOTIFICATIONS_CURRENCY_PREMIUM_SUBSCRIPTION_READY.Value)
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
            // Targets the next midnight as reported by Main.SecondsUntilMidnight, but never sooner
            // than 30 s; 20 s to midnight gives 30.
            double delay = Math.Max(SECONDS_DELAY, Main.SecondsUntilMidnight);
            return DateTime.Now.AddSeconds(delay);
        }
    }
}
