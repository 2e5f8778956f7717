/*
 * Warning fifteen minutes before the product coupon expires, with its own AB flag, the same
 * availability checks as ExpiringA, and ExpiringA's alert type id.
 */
using System;

public class GameNotificationProductCouponExpiringB : GameNotificationBase
{
    private const double SECONDS_FIFTEEN_MINUTES = 900;
    private const double SECONDS_DELAY = 30d;
    
    public override string AlertTypeId
    {
        get
        {
            return EnumCache.NOTIFICATION_TYPE[NotificationType.ProductCouponExpiringA];
        }
    }
    public override NotificationType NotificationType
    {
        get
        {
            return NotificationType.ProductCouponExpiringB;
        }
    }
    public override bool IsSchedulable
    {
        get
        {
            if (!ABVariables.NOTIFICATIONS_COUPON_EXPIRING_B.Value)
            {
                return false;
            }

            return ProductCoupon.IsAvailable
                && ProductCoupon.SecondsRemaining > SECONDS_DELAY;
        }
    }
    public override DateTime OriginalFireTime
    {
        get
        {
            // 1500 s left gives 600 s from now; under 930 s left the result falls below 30 and is
            // raised to it.
            double delay = Math.Max(SECONDS_DELAY, ProductCoupon.SecondsRemaining - SECONDS_FIFTEEN_MINUTES);
            return DateTime.Now.AddSeconds(delay);
        }
    }
}
