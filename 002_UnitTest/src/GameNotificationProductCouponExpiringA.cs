/*
 * Warning two hours before the product coupon expires, offered while its AB flag is on, the coupon
 * is available and more than 30 seconds remain.
 */
using System;

public class GameNotificationProductCouponExpiringA : GameNotificationBase
{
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
            return NotificationType.ProductCouponExpiringA;
        }
    }
    public override bool IsSchedulable
    {
        get
        {
            if (!ABVariables.NOTIFICATIONS_COUPON_EXPIRING_A.Value)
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
            // 10800 s left gives 3600 s from now; anything under 7230 s left falls below 30 and is
            // raised to the 30 s floor.
            double delay = Math.Max(SECONDS_DELAY, ProductCoupon.SecondsRemaining - (2 * 60 * 60));
            return DateTime.Now.AddSeconds(delay);
        }
    }
}
