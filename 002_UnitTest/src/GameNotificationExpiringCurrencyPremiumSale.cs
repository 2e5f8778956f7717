/*
 * Warning before the premium currency sale ends; after its AB flag, it checks only that more than
 * 30 seconds of the sale remain, with no separate availability check.
 */
using System;

public class GameNotificationExpiringCurrencyPremiumSale : GameNotificationBase
{
    private const double SECONDS_DELAY = 30d;
    
    public override string AlertTypeId
    {
        get
        {
            return EnumCache.NOTIFICATION_TYPE[NotificationType.ExpiringCurrencyPremiumSale];
        }
    }
    public override NotificationType NotificationType
    {
        get
        {
            return NotificationType.ExpiringCurrencyPremiumSale;
        }
    }
    public override bool IsSchedulable
    {
        get
        {
            if (!ABVariables.NOTIFICATIONS_CURRENCY_PREMIUM_SALE_EXPIRING.Value)
            {
                return false;
            }

            return CurrencyPremiumSale.SecondsRemaining > SECONDS_DELAY;
        }
    }
    public override DateTime OriginalFireTime
    {
        get
        {
            // Fires the configured warning time before the sale ends, floored at 30 s: 7200 s left
            // with a 3600 s warning gives 3600 s.
            double delay = Math.Max(SECONDS_DELAY, CurrencyPremiumSale.SecondsRemaining - ABVariables.CURRENCY_PREMIUM_SALE_WARNING_TIME.Value);
            return DateTime.Now.AddSeconds(delay);
        }
    }
}
