/*
 * Base for notifications fired as soon as allowed, which is the configured minimum delay from now.
 */
using System;

public abstract class GameNotificationImmediate : GameNotificationBase
{
    public override DateTime OriginalFireTime
    {
        get
        {
            return DateTime.Now.AddSeconds(ABVariables.NOTIFICATIONS_MIN_DELAY.Value);
        }
    }
}
