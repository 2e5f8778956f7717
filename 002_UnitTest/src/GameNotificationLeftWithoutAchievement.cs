/// <summary>
/// Immediate notification offered while its AB flag is on and the achievement manager reports at
/// least one unclaimed achievement; the manager schedules only the highest-priority such immediate
/// notification at a time.
/// </summary>
public class GameNotificationLeftWithoutAchievement : GameNotificationImmediate
{
    public override string AlertTypeId
    {
        get
        {
            return EnumCache.NOTIFICATION_TYPE[NotificationType.LeftWithoutAchievement];
        }
    }
    public override NotificationType NotificationType
    {
        get
        {
            return NotificationType.LeftWithoutAchievement;
        }
    }
    public override bool IsSchedulable
    {
        get
        {
            if (!ABVariables.NOTIFICATIONS_LEFT_WITHOUT_ACHIEVEMENT.Value)
            {
                return false;
            }

            return Main.AchievementManager.NumUnclaimedAchievements > 0;
        }
    }
}
