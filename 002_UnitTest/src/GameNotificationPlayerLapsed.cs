/*
 * Re-engagement notification whose type is set per instance in the inspector; it fires a whole
 * number of days from now, is gated only by its AB flag, and carries a premium currency reward
 * that the manager grants when it is processed.
 */
using System;
using UnityEngine;

public class GameNotificationPlayerLapsed : GameNotificationBase
{
    [SerializeField] private NotificationType m_notification_type = NotificationType.Invalid;

    public override string AlertTypeId
    {
        get
        {
            return EnumCache.NOTIFICATION_TYPE[NotificationType.PlayerLapsed00];
        }
    }
    public override NotificationType NotificationType
    {
        get
        {
            return m_notification_type;
        }
    }
    public override bool IsSchedulable
    {
        get
        {
            return ABVariables.NOTIFICATIONS_CURRENCY_PREMIUM_REENGAGE.Value;
        }
    }
    public override DateTime OriginalFireTime
    {
        get
        {
            return DateTime.Now.AddDays(Days);
        }
    }
    public override string AlertBodyText
    {
        get
        {
            return "TODO";
        }
    }
    public override PlayerResourceChangeData PlayerResource
    {
        get
        {
            return new PlayerResourceChangeData(PlayerResourceType.CurrencyPremium, ABVariables.NOTIFICATIONS_CURRENCY_PREMIUM_REENGAGE_GEM_COUNT.Value);
        }
    }

    private int Days
    {
        get
        {
            // Scales with the enum value: a type whose integer value is 2 and a 3-day setting give
            // (2 + 1) * 3 = 9 days.
            return ((int)m_notification_type + 1) * ABVariables.NOTIFICATIONS_CURRENCY_PREMIUM_REENGAGE_DAYS.Value;
        }
    }
}
