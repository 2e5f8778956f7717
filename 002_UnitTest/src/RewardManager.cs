/*
 * Hands out rewards drawn from per-tier pools set in the inspector, and reports whether an
 * ad-funded reward crate may be offered. Every get_reward path resolves a tier, asks that tier's
 * pool for a Reward, then calls build_player_resource on it with the tier and source before
 * returning it. An invalid or empty tier, or no match, gives null. The exchange count lives in
 * SaveSystem, not in a field.
 */
using UnityEngine;
using System.Collections.Generic;

public class RewardManager : MonoBehaviourSingleton<RewardManager>
{
    [SerializeField] private List<RewardTier> m_reward_tiers = null;

    private const string SAVE_KEY_NUM_REWARDS_EXCHANGED = "RewardManager::NumRewardsExchanged";
    [SerializeField] private int m_num_reward_crates_incent;

    /// <summary>
    /// True only when all checks pass: the A/B flag is on, recorded crates strictly exceed
    /// m_num_reward_crates_incent (with 3 configured, 4 are needed), the network is connected, and
    /// the player level meets the required level. A cached video is also needed, unless running in
    /// the editor or the cache requirement flag is off.
    /// </summary>
    public bool IsIncentAvailable
    {
        get
        {
            return ABVariables.VIDEO_REWARD_CRATE_AVAILABLE.Value 
                && Statistics.NumRewardCrates > m_num_reward_crates_incent 
                && NetworkStateManager.isConnected
                && Main.MetaGamePlayer.Level >= ABVariables.VIDEO_REWARD_CRATE_REQUIRED_LEVEL.Value
                && (Application.isEditor || !ABVariables.VIDEO_CACHE_REQUIRE.Value || AdSystem.has_cached_incentivized_default_video());
        }
    }

    public int NumRewardsExchanged
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_NUM_REWARDS_EXCHANGED, 0);
        }

        set
        {
            SaveSystem.set_int(SAVE_KEY_NUM_REWARDS_EXCHANGED, value);
        }
    }

    //////////////////////////////////////////////////////////////////////////
    public Reward fetch_exchange_reward(Reward reward, PlayerResourceSource source)
    {
        // The blacklist holds the current reward's own resource type, so the replacement comes
        // from the same tier but is never of that type.
        int tier = reward.Tier;
        PlayerResourceSource player_resouce_source = source;
        List<PlayerResourceType> blacklist = new List<PlayerResourceType>{reward.PlayerResourceType};

        return get_reward(tier, player_resouce_source, blacklist);
    }

    public Reward get_reward(int tier, PlayerResourceSource source, List<PlayerResourceType> blacklist = null)
    {
        if (!m_reward_tiers.is_index_valid(tier)
                || m_reward_tiers[tier] == null)
        {
            return null;
        }

        Reward reward = m_reward_tiers[tier].get_random_reward(blacklist);
        if (reward == null)
        {
            return null;
        }

        reward.build_player_resource(tier, source);

        return reward;
    }

    public Reward get_reward(int tier, PlayerResourceSource source, PlayerResourceType player_resource_type)
    {
        if (!m_reward_tiers.is_index_valid(tier)
                || m_reward_tiers[tier] == null)
        {
            return null;
        }

        Reward reward = m_reward_tiers[tier].get_reward(player_resource_type);
        if (reward == null)
        {
            return null;
        }

        reward.build_player_resource(tier, source);

        return reward;
    }

    public Reward get_reward(PlayerResourceSource source, PlayerResourceType player_resource_type)
    {
        // Scans tiers from 0 upward and returns the first hit. For example, if tier 0 has no
        // usable entry of the type and tier 1 does, the reward is built for tier 1.
        for (int tier = 0; tier < m_reward_tiers.Count; tier++)
        {
            Reward reward = get_reward(tier, source, player_resource_type);
            if (reward != null)
            {
                return reward;
            }
        }

        return null;
    }

    #region Unity

    void Awake()
    {
        MonoBehaviourSingleton<RewardManager>.Instance = this;
    }

    #endregion

    [System.Serializable]
    private class RewardTier
    {
        [SerializeField] private List<Reward> m_rewards = null;

        internal Reward get_reward(PlayerResourceType player_resource_type)
        {
            // Entries with Weight 0 are skipped, so a zero-weight reward can never be fetched by
            // type.
            return m_rewards.Find(x => x.PlayerResourceType == player_resource_type && x.Weight != 0);
        }

        internal Reward get_random_reward(List<PlayerResourceType> blacklist)
        {
            // A null or empty blacklist uses m_rewards directly. Otherwise FindAll builds a new
            // list without the blacklisted types.
            List<Reward> list = (blacklist == null || blacklist.Count == 0) ? m_rewards : m_rewards.FindAll(x => blacklist.IndexOf(x.PlayerResourceType) < 0);

            return list.get_random_weighted_entry();
        }
    }
}
