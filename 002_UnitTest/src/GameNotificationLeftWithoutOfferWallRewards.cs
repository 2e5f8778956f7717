/// <summary>
/// Immediate notification of type LeftWithoutOfferWallRewards whose alert type id is that type's
/// cached name; its fire time comes from GameNotificationImmediate, and its IsSchedulable check
/// first reads the matching AB flag.
/// </summary>
public class GameNotificationLeftWithoutOfferWallRewards : GameNotificationImmediate
{
    public override string AlertTypeId
    {
        get
        {
            return EnumCache.NOTIFICATION_TYPE[NotificationType.LeftWithoutOfferWallRewards];
        }
    }
    public override NotificationType NotificationType
    {
        get
        {
            return NotificationType.LeftWithoutOfferWallRewards;
        }
    }
    public override bool IsSchedulable
    {
        get
        {
            if (!ABVariables.NOTIFICATIONS_LEFT_WITHOUT_OFFERWALL_REWARDS.Value)
            {
                return false;
            }

            return false;
        }
    }
}
