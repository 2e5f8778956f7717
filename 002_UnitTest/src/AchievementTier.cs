/*
 * Presents one achievement tier for display by wrapping a cached AchievementBase and reading its
 * fields through properties that fall back to 0, empty text, null or false while none has been
 * given. update stores the achievement and parses its AdditionalData JSON, and update_rewards
 * turns the "reward" object into PlayerResourceChangeData entries in Rewards.
 */
using System;
using System.Collections.Generic;

using MiniJSON;

[Serializable]
public class AchievementTier
{
    public AchievementTier()
    {
        // Created up front so Rewards is never null, even before update runs or when the reward
        // data cannot be read.
        Rewards = new List<PlayerResourceChangeData>();
    }

    public List<PlayerResourceChangeData> Rewards { get; private set; }

    public int CurrentAmount
    {
        get { return m_achievement != null ? (int)m_achievement.CurrentAmount : 0; }
    }

    public string Description
    {
        get { return m_achievement != null ? m_achievement.Description : string.Empty; }
    }

    public string DisplayName
    {
        get { return m_achievement != null ? m_achievement.DisplayName : string.Empty; }
    }

    public string Identifier
    {
        get { return m_achievement != null ? m_achievement.Identifier : null; }
    }

    public bool IsClaimable
    {
        // Claimable means completed but not yet claimed, so a claimed tier still reports
        // IsComplete but returns false here.
        get { return m_achievement != null ? m_achievement.HasCompleted && !m_achievement.HasClaimed : false; }
    }

    public bool IsComplete
    {
        get { return m_achievement != null ? m_achievement.HasCompleted : false; }
    }

    public int TargetAmount
    {
        get { return m_achievement != null ? (int)m_achievement.TargetAmount : 0; }
    }

    public void update(AchievementBase achievement)
    {
        // Avoid doing extra processing if the data hasn't changed.
        if (m_achievement == achievement)
        {
            return;
        }

        // Cache the data.
        m_achievement = achievement;

        // Data, or dictionary, expected to be of the form:
        // {
        //     "reward": {
        //         "gems": 100,
        //         "xp": 100
        //     }
        // }
        Dictionary<string, object> data = achievement.AdditionalData.dictionary_from_json();
        // When parsing gives null, Rewards keeps whatever the previous achievement put there.
        if (data != null)
        {
            update_rewards(data);
        }
    }

    #region Private Functions

    private void update_rewards(Dictionary<string, object> data)
    {
        // Cleared first so rewards from a previous achievement never mix with the new ones.
        Rewards.Clear();

        Dictionary<string, object> rewards = null;
        if (!data.try_get_object(KEY_REWARD, out rewards, true))
        {
            return;
        }

        foreach (KeyValuePair<string, object> kvp in rewards)
        {
            PlayerResourceType resource_type = PlayerResourceType.Invalid;
            if (kvp.Key == KEY_XP)
            {
                resource_type = PlayerResourceType.XP;
            }
            else
            {
                // Only "xp" is mapped here; every other key is treated as a server id and resolved
                // by the resource manager.
                resource_type = PlayerResourceManager.Instance.get_player_resource_type_from_server_id(kvp.Key);
            }

            if (resource_type == PlayerResourceType.Invalid)
            {
                // Stops at the first unknown key, so rewards parsed before it stay in the list and
                // later ones are dropped.
                return;
            }

            // A non-double value ends parsing the same way; a double is truncated toward zero, so
            // 100.0 gives 100 and 2.9 gives 2.
            if (!(kvp.Value is double))
            {
                return;
            }

            // Cast it because they are in fact always doubles and
            // we know for a fact that the conversion is safe.
            Rewards.Add(new PlayerResourceChangeData(resource_type, (int)((double)kvp.Value)));
        }
    }

    private const string KEY_REWARD = "reward";
    private const string KEY_XP = "xp";

    private AchievementBase m_achievement;
    #endregion
}
