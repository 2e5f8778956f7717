/*
 * A serializable weighted reward that rolls an amount between its bounds into a resource change
 * record, then grants it once through the player resource manager and raises a static claim event.
 * Instances not made by the constructor have no change record, so claim returns false until
 * build_player_resource runs.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Reward : IWeightedObject
{
    [SerializeField]
    private int m_min_value;
    [SerializeField]
    private int m_max_value;
    [SerializeField]
    private int m_weight;
    [SerializeField]
    private PlayerResourceType m_player_resource_type = PlayerResourceType.Invalid;
    public PlayerResourceChangeData PlayerResourceChangeData { get; private set; }
    public PlayerResourceSource Source { get; private set; }
    public int Tier { get; private set; }
    public bool Claimed { get; private set; }
    public PlayerResourceType PlayerResourceType { get { return m_player_resource_type; } }
    public static event Action<Reward> on_reward_claim_event;
    /// <summary>
    /// Min and max are both set to amount, so the roll in build_player_resource returns exactly
    /// that amount, at tier 0.
    /// </summary>
    public Reward(PlayerResourceType player_resource_type, int amount, PlayerResourceSource source)
    {
        m_player_resource_type = player_resource_type;
        this.m_min_value = this.m_max_value = amount;
        build_player_resource(0, source);
    }
    public int Weight
    {
        get 
        {
            // VIP time weighs 0 while the VIP level is 0 or VIP seconds remain; otherwise the
            // configured weight applies.
            if(m_player_resource_type == PlayerResourceType.VIPTime)
            {
                if (MonoBehaviourSingleton<VIPManager>.Instance.Level == 0 ||
                    MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining > 0)
                {
                    return 0;
                }
            }

            return m_weight; 
        }
    }
    /// <summary>
    /// Claimed is reset here, so calling this again rerolls the amount and makes the reward
    /// claimable again.
    /// </summary>
    public void build_player_resource(int tier, PlayerResourceSource source)
    {
        Tier = tier;
        Source = source;
        Claimed = false;
        // The int overload of Random.Range excludes its upper argument, so one is added to include
        // the max; min 5 and max 10 yields 5 to 10, and equal bounds return that value.
        int amount = UnityEngine.Random.Range(this.m_min_value, this.m_max_value + 1);
        this.PlayerResourceChangeData = new PlayerResourceChangeData(m_player_resource_type, amount);
    }
    public bool claim()
    {
        if (this.Claimed)
        {
            return false;
        }
        if (this.PlayerResourceChangeData == null)
        {
            return false;
        }

        // Claimed is set before granting, so a reentrant claim from the manager or a listener
        // returns false.
        Claimed = true;
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(this.PlayerResourceChangeData, this.Source);
        // The event is static, so listeners hear claims from every Reward instance.
        if (on_reward_claim_event != null)
        {
            on_reward_claim_event(this);
        }
        return true;        
    }
}
