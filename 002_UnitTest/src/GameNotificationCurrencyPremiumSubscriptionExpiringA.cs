/*
 * Early warning before the premium currency subscription runs out, gated by the shared expiring AB
 * flag, availability and more than 30 seconds remaining; it reuses the Ready alert type id.
 */
using System;

public class GameNotificationCurrencyPremiumSubscriptionExpiringA : GameNotificationBase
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
            return NotificationType.CurrencyPremiumSubscriptionExpiringA;
        }
    }
    public override bool IsSchedulable
    {
        get
        {
            if (!ABVariables.NOTIFICATIONS_CURRENCY_PREMIUM_SUBSCRIPTION_EXPIRING.Value)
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
            // Two hours before expiry, floored at 30 s: 10800 s remaining gives 3600 s, while 3600
            // s remaining gives -3600 and is raised to 30.
            double delay = Math.Max(SECONDS_DELAY, CurrencyPremiumSubscription.SecondsRemaining - (2 * 60 * 60));
            return DateTime.Now.AddSeconds(delay);
        }
    }
}
