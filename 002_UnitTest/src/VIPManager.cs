/*
 * Tracks a VIP tier and a timed VIP period, both stored through SaveSystem, and serves the bonus
 * values of the current tier from the inspector-set m_levels array. Buying a premium-currency IAP
 * product adds VIP points equal to the premium amount and extends the period by seven days.
 * Changes to the VIP resource promote Level. Changes to the VIPTime resource turn hours into extra
 * period time and then clear that resource. Tier bonuses apply only while the period is running or
 * once the top tier is reached. Awake registers the singleton, and setup must be called to
 * subscribe the listeners.
 */
using System.Diagnostics;
using UnityEngine;

public class VIPManager : MonoBehaviourSingleton<VIPManager>
{
    /// <summary>
    /// Lookups into m_levels use the array index, while RequiredPoints switches on m_level, so each
    /// entry's m_level should equal its index.
    /// </summary>
    [System.Serializable]
    public class VIPLevel
    {
        [SerializeField]
        private int m_level = default;
        
        [SerializeField]
        private double m_coefficient_currency_premium = default;
        
        [SerializeField]
        private double m_coefficient_currency_prestige = default;
        
        [SerializeField]
        private double m_coefficient_offline_income = default;
        
        [SerializeField]
        private double m_seconds_lucky_event = default;
        
        [SerializeField]
        private int m_num_crate_key = default;

        public int Level
        {
	        get { return m_level; }
        }
        
        public int RequiredPoints
        {
            get
            {
                // Thresholds are cumulative totals read from AB variables, and level 0 needs no
                // points. Any level above 6 returns int.MaxValue, so on_vip_changed_listener
                // reaches it only when the amount is exactly int.MaxValue.
                switch(m_level)
                {
                    case 0: return 0;
                    case 1: return ABVariables.VIP_POINTS_REQUIRED_LEVEL_ONE.Value;
                    case 2: return ABVariables.VIP_POINTS_REQUIRED_LEVEL_TWO.Value;
                    case 3: return ABVariables.VIP_POINTS_REQUIRED_LEVEL_THREE.Value;
                    case 4: return ABVariables.VIP_POINTS_REQUIRED_LEVEL_FOUR.Value;
                    case 5: return ABVariables.VIP_POINTS_REQUIRED_LEVEL_FIVE.Value;
                    case 6: return ABVariables.VIP_POINTS_REQUIRED_LEVEL_SIX.Value;
                    default: return int.MaxValue;
                }
            }
        }

        public double CoefficientCurrencyPremium
        {
	        get { return m_coefficient_currency_premium; }
        }
        public double CoefficientCurrencyPrestige
        {
	        get { return m_coefficient_currency_prestige; }
        }
        public double CoefficientOfflineIncome
        {
	        get { return m_coefficient_offline_income; }
        }
        public int NumCrateKey
        {
	        get { return m_num_crate_key; }
        }
        public double SecondsLuckyEvent
        {
	        get { return m_seconds_lucky_event; }
        }
    }

    private const string SAVE_KEY_TIME_END = "VIPManager::TimeEnd";
    private const string SAVE_KEY_LEVEL = "VIPManager::Level";
    
    [SerializeField]
    private VIPLevel[] m_levels = default;
    
    [SerializeField]
    private Reward[] m_incent_rewards = default;

    public bool IsNewLevel
    {
        get;
        set;
    }
    
    /// <summary>
    /// Inside the editor the cached-video check is skipped, so only the tier, flag, network and
    /// player-level conditions apply.
    /// </summary>
    public bool IsIncentAvailable
    {
        get { return !IsMaxLevel && ABVariables.VIDEO_VIP_AVAILABLE.Value && NetworkStateManager.isConnected && Main.MetaGamePlayer.Level >= ABVariables.VIDEO_VIP_REQUIRED_LEVEL.Value && (Application.isEditor || !ABVariables.VIDEO_CACHE_REQUIRE.Value || AdSystem.has_cached_incentivized_default_video()); }
    }

    public double CoefficientCurrencyPremium
    {
        // Bonuses drop to zero once the period has run out, unless the player is at the top tier.
        // For example, at Level 2 with SecondsRemaining of -5 this returns 0.
        get { return IsMaxLevel || SecondsRemaining > 0d ? m_levels[Level].CoefficientCurrencyPremium : 0d; }
    }
    public double CoefficientCurrencyPrestige
    {
        get { return IsMaxLevel || SecondsRemaining > 0d ? m_levels[Level].CoefficientCurrencyPrestige : 0d; }
    }
    public double CoefficientOfflineIncome
    {
        get { return IsMaxLevel || SecondsRemaining > 0d ? m_levels[Level].CoefficientOfflineIncome : 0d; }
    }
    public int NumCrateKey
    {
        get { return IsMaxLevel || SecondsRemaining > 0d ? m_levels[Level].NumCrateKey : 0; }
    }
    public double SecondsLuckyEvent
    {
        get { return IsMaxLevel || SecondsRemaining > 0d ? m_levels[Level].SecondsLuckyEvent : 0d; }
    }

    public double SecondsRemaining
    {
        // This is negative after the period ends. Before any period has been saved, EndTime
        // defaults to 0, so the result is minus the current time.
        get { return EndTime - Main.CurrentTime; }
    }

    public double EndTime
    {
        get { return SaveSystem.get_double(SAVE_KEY_TIME_END, 0); }
        private set { SaveSystem.set_double(SAVE_KEY_TIME_END, value); }
    }
    public int Level
    {
        get { return SaveSystem.get_int(SAVE_KEY_LEVEL, 0); }
        // An index outside m_levels is silently ignored, so Level keeps its old value. The getter
        // falls back to 0 when nothing has been saved.
        private set  { if(m_levels.is_index_valid(value)) SaveSystem.set_int(SAVE_KEY_LEVEL, value); }
    }
    
    public int MaxLevel
    {
	    // If m_levels were empty this would be -1.
	    get { return m_levels.Length - 1; }
    }
    public bool IsMaxLevel
    {
        get { return Level == MaxLevel; }
    }
    public int RequiredPoints
    {
        get
        {
            if (IsMaxLevel)
                return int.MaxValue;
            
            // Returns the points between the current tier and the next. With thresholds of 100 and
            // 250 it returns 150.
            return m_levels[Level + 1].RequiredPoints - m_levels[Level].RequiredPoints;
        }
    }
    public double Progress
    {
        get
        {
            if (IsMaxLevel)
                return 1d;
            
            // The numerator is a double, so the division is not integer division. With 175 VIP
            // points and thresholds of 100 and 250, the result is (175 - 100) / 150 = 0.5.
            return ((double)MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.VIP) - (double)m_levels[Level].RequiredPoints) / (m_levels[Level + 1].RequiredPoints - m_levels[Level].RequiredPoints);
        }
    }
	
	/// <summary>
	/// Because of the Conditional attributes, calls to this method are compiled out unless
	/// UNITY_EDITOR or DEBUG is defined.
	/// </summary>
	[Conditional("UNITY_EDITOR"), Conditional("DEBUG")]
    public void debug_end_early(double seconds)
    {
        EndTime = Main.CurrentTime + seconds;
    }
    
    [Conditional("UNITY_EDITOR"), Conditional("DEBUG")]
	public void debug_reset()
	{
		IsNewLevel = false;
		// Deleting both keys makes Level and EndTime fall back to their default of 0.
		SaveSystem.delete_key(SAVE_KEY_TIME_END, SaveKeyType.Other);
		SaveSystem.delete_key(SAVE_KEY_LEVEL, SaveKeyType.Other);
		
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.remove_all(PlayerResourceType.VIP, PlayerResourceSource.DebugMenu);
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.remove_all(PlayerResourceType.VIPTime, PlayerResourceSource.DebugMenu);
	}

    public void setup()
    {
	    add_listeners();
    }
    
    public Reward get_incent_reward()
    {
        if (!IsIncentAvailable)
            return null;

        // Returns null when no weighted entry is picked. A reward is only built and returned when
        // both checks pass.
        Reward reward = m_incent_rewards.get_random_weighted_entry();
        if (reward == null)
            return null;

        reward.build_player_resource(0, PlayerResourceSource.AdVideo);
        return reward;
    }
    public double get_required_points(int level)
    {
        // Each per-level getter returns zero for an index outside m_levels rather than throwing.
        if (m_levels.is_index_valid(level))
            return m_levels[level].RequiredPoints;
        return 0d;
    }
    public double get_coefficient_currency_premium(int level)
    {
	    if (m_levels.is_index_valid(level))
		    return m_levels[level].CoefficientCurrencyPremium;
	    return 0d;
    }
    public double get_coefficient_currency_prestige(int level)
    {
	    if (m_levels.is_index_valid(level))
		    return m_levels[level].CoefficientCurrencyPrestige;
	    return 0d;
    }
    public double get_coefficient_offline_income(int level)
    {
	    if (m_levels.is_index_valid(level))
		    return m_levels[level].CoefficientOfflineIncome;
	    return 0d;
    }
    public int get_num_crate_keys(int level)
    {
	    if (m_levels.is_index_valid(level))
		    return m_levels[level].NumCrateKey;
	    return 0;
    }
    public double get_seconds_lucky_event(int level)
    {
	    if (m_levels.is_index_valid(level))
		    return m_levels[level].SecondsLuckyEvent;
	    return 0d;
    }

    private void add_listeners()
    {
        ProductBase.on_purchased_event += on_purchased_listener;
        PlayerResource.on_vip_changed_event += on_vip_changed_listener;
        PlayerResource.on_vip_time_changed_event += on_vip_time_changed_listener;
    }

    private void on_purchased_listener(ProductBase product, ProductSource source)
    {
        ProductIAPCurrencyPremium product_iap_currency_premium = product as ProductIAPCurrencyPremium;
        // Only premium-currency IAP products grant VIP points and time; any other product is
        // ignored.
        if (product_iap_currency_premium == null)
            return;
        
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(PlayerResourceType.VIP, product_iap_currency_premium.get_amount(PlayerResourceType.CurrencyPremium, true), PlayerResourceSource.IAP);
        // A running period is extended from its current end, so remaining time stacks. An expired
        // one restarts from now. Seven days is 604800 seconds.
        if (SecondsRemaining > 0d)
            EndTime += 7 * 24 * 3600; // 7 days
        else
            EndTime = Main.CurrentTime + 7 * 24 * 3600;
    }
    private void on_vip_changed_listener(int amount, int delta, PlayerResourceSource source)
    {
        // Scans upward from the current tier, and each threshold that the amount meets raises
        // Level, so Level never goes down here. With thresholds 0, 100 and 250 and an amount of
        // 260 at level 0, Level becomes 1 and then 2. IsNewLevel is set once any promotion
        // happens.
        for (int i = Level; i < m_levels.Length; i++)
        {
            if(amount >= m_levels[i].RequiredPoints)
            {
                if(i > Level)
                {
                    Level = i;
                    IsNewLevel = true;
                }
            }
        }
    }
    private void on_vip_time_changed_listener(int amount, int delta, PlayerResourceSource source)
    {
        // The VIPTime resource is cleared, and its delta is turned into period time instead.
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.remove_all(PlayerResourceType.VIPTime, PlayerResourceSource.VIP);
        
        // The delta is in hours, so 24 adds 86400 seconds. It stacks onto a running period the
        // same way a purchase does.
        if (SecondsRemaining > 0d)
            EndTime += delta * 3600;
        else
            EndTime = Main.CurrentTime + delta * 3600;
    }

    private void Awake()
    {
        Instance = this;
    }
}
