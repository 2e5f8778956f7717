/*
 * Last warning before the premium currency subscription runs out, gated like ExpiringA by the
 * shared expiring AB flag, availability and more than 30 seconds remaining, and sharing the Ready
 * alert type id.
 */
using System;

public class GameNotificationCurrencyPremiumSubscriptionExpiringB : GameNotificationBase
{
    private const double SECONDS_FIFTEEN_MINUTES = 900;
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
            return NotificationType.CurrencyPremiumSubscriptionExpiringB;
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
            // Fifteen minutes before expiry, floored at 30 s: 1200 s remaining gives 1200 - 900 =
            // 300 s, while 600 s remaining gives -300, which is raised to 30.
            double delay = Math.Max(SECONDS_DELAY, CurrencyPremiumSubscription.SecondsRemaining - SECONDS_FIFTEEN_MINUTES);
            return DateTime.Now.AddSeconds(delay);
        }
    }
}
