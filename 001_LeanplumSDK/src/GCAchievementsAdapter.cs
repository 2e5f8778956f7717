/*
 * Adapts GCAchievements to the AchievementsAdapterBase interface. Progress updates are buffered in
 * a pending list with one entry per identifier. post_data sends that list as a batch, either right
 * away when send_immediate is set or later when the caller asks. init must run before any results
 * arrive: it subscribes to GCAchievements' static progress event and starts a load, and non-empty
 * results are passed on through OnAchievementProgressReceivedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class GCAchievementsAdapter : AchievementsAdapterBase
{
#region Constants
    public const string ADAPTER_NAME = "GCAchievementsAdapter";
#endregion

#region Member Variables
    /// <summary>
    /// Keyed by identifier, so a later update replaces an earlier one. Updating to 4 and then to 7
    /// before posting sends only 7.
    /// </summary>
    private List<AchievementBase> m_pending_achievements = new List<AchievementBase>();
#endregion

#region Class Implementation

    public override string AdapterName
    {
        get { return ADAPTER_NAME; }
    }

    public override void init()
    {
        GCAchievements.on_achievement_progress_received_event += on_achievement_progress_received_listener;

        GCAchievements.Instance.init();
        GCAchievements.Instance.load_data();
    }

    public override void update_achievement_progress(string achievement_id, float target_amount, float new_amount, bool send_immediate)
    {
        pass_achievement_info(achievement_id, target_amount, new_amount, send_immediate);
    }

    public override void complete_achievement(string achievement_id, float target_amount, bool send_immediate)
    {
        // Completion is expressed as progress set equal to the target amount.
        pass_achievement_info(achievement_id, target_amount, target_amount, send_immediate);
    }

    private void pass_achievement_info(string achievement_id, float target_amount, float new_amount, bool send_immediate)
    {
        AchievementBase achievement = new CoreTech.Achievement(
            achievement_id,
            target_amount,
            new_amount,
            string.Empty,
            string.Empty,
            false,
            false,
            string.Empty);

        int index = m_pending_achievements.FindIndex(x => x.Identifier == achievement_id);
        if(index >= 0)
        {
            m_pending_achievements[index] = achievement;
        }
        else
        {
            m_pending_achievements.Add(achievement);
        }

        if (send_immediate)
        {
            post_data();
        }
    }

   public override void show_achievements()
    {
        //this would usually open up a UI for which achievements are available, but we already have one, so we don't need this here.
    }

   public override event Action<List<AchievementBase>> OnAchievementProgressReceivedEvent
   {
       add { on_achievement_progress_received_event += value; }
       remove { on_achievement_progress_received_event -= value; }
   }

   private event Action<List<AchievementBase>> on_achievement_progress_received_event;

   // We don't actually need a session token from SDKGoogle, since we use our own
    public override bool is_logged_in()
    {
        // Always reports true; GCAchievements makes its own login check before each request.
        return true;
    }

    public override void post_data()
    {
        if(m_pending_achievements.Count > 0)
        {
            // GCAchievements copies the fields before it returns, which allows the list to be
            // cleared here. When GCAchievements skips a logged-out player, the pending entries are
            // still cleared.
            GCAchievements.Instance.post_data(m_pending_achievements);

            m_pending_achievements.Clear();
        }
    }

    public override void refresh_data()
    {
        GCAchievements.Instance.load_data();
    }

    private void on_achievement_progress_received_listener(List<AchievementBase> achievements)
    {
        // Null and empty lists are not forwarded; this includes a load where every entry failed to
        // parse.
        if (achievements == null || achievements.Count == 0)
        {
            return;
        }

        if (on_achievement_progress_received_event != null)
            on_achievement_progress_received_event(achievements);
    }
#endregion
}
