/// <summary>
/// Outcome of an incentivized video or offer wall, as the ad provider reports it.
/// </summary>
public struct RewardInfo
{
    public string m_provider_name;
    public string m_placement_alias;
    public string m_placement_id;
    public bool m_is_offerwall;
    public int m_reward_amount;
    public string m_error_message;
    public string m_reward_name;

    public RewardInfo(string provider_name, string placement_alias, string placement_id, bool is_offerwall, int reward_amount, string error_message, string reward_name = null)
    {
        m_provider_name = provider_name;
        m_placement_alias = placement_alias;
        m_placement_id = placement_id;
        m_is_offerwall = is_offerwall;
        m_reward_amount = reward_amount;
        m_error_message = error_message;
        m_reward_name = reward_name;
    }
}
