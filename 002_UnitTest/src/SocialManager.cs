/*
 * Runs a friend-count reward ladder, daily limits on invites and app requests, and a one-time
 * login reward, with all progress stored under "Social::" save keys. setup parses the tier
 * thresholds and builds the reward list from A/B variables, and both lists are indexed by
 * CurrentFriendTier. When a reward is collected, its threshold is added to the claimed count and
 * the tier advances. Past the last reward, the tier wraps to zero and the rewards are rebuilt.
 * Request and login callbacks update the saved counters and flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SocialManager : MonoBehaviourSingleton<SocialManager>
{
	public const string FACEBOOK_URL_BASE = "http://cdn-p.studio.example/boa/facebook/";

	/// <summary>
	/// Every key shares the "Social::" prefix, which is what lets debug_delete_save_data erase them
	/// all with one prefix match.
	/// </summary>
	private const string SAVE_KEY_FACEBOOK_LOGIN_REWARD = "Social::LoginReward";
	private const string SAVE_KEY_FACEBOOK_INVITE_TIME = "Social::InviteDate";
	private const string SAVE_KEY_FACEBOOK_INVITE_COUNT = "Social::InviteCount";
	private const string SAVE_KEY_FACEBOOK_INVITE_TIER = "Social::InviteTier";
	private const string SAVE_KEY_FACEBOOK_NUM_FRIENDS = "Social::NumFriends";
	private const string SAVE_KEY_FACEBOOK_NUM_FRIENDS_CLAIMED = "Social::NumFriendsClaimed";
	private const string SAVE_KEY_FACEBOOK_NUM_FRIENDS_VIEWED = "Social::NumFriendsViewed";
	/// <summary>
	/// {0} is the request type and {1} the friend id, so each type/friend pair gets its own saved
	/// date.
	/// </summary>
	private const string SAVE_KEY_FACEBOOK_REQUEST = "Social::Request{0}FriendId{1}";
	private const string SAVE_KEY_FACEBOOK_REQUEST_TIME = "Social::RequestDate";
	private const string SAVE_KEY_FACEBOOK_REQUEST_COUNT = "Social::RequestCount";
	private const string SAVE_KEY_FACEBOOK_UNLOCK_FRIEND = "Social::UnlockFriend{0}";

	public static event Action<Reward> on_friend_reward_collected_event;

	[SerializeField] private PlayerResourceChangeData m_facebook_login_reward = null;

	/// <summary>
	/// Filled only in setup, so NumFriendsRequired and can_claim_friend_reward need setup to have
	/// run first.
	/// </summary>
	private List<int> m_friend_requirements = null;
	private List<Reward> m_friend_rewards = null;

	public bool IsLeaderboardLoaded { get; private set; }

	public bool IsSocialAvailable { get { return false; } }
	public int NumFriendsRequired { get { return this.m_friend_requirements[this.CurrentFriendTier]; } }
	/// <summary>
	/// Returns null when the tier has no matching entry, for example when the reward string was
	/// empty or had fewer valid entries than the tier.
	/// </summary>
	public Reward CurrentFriendReward { get { return ListExtensions.is_index_valid(this.m_friend_rewards, this.CurrentFriendTier) ? this.m_friend_rewards[this.CurrentFriendTier] : null; } }
	public string DescriptionUnavailable { get { return this.IsSocialAvailable ? string.Empty : "TODO"; } }
	public PlayerResourceChangeData FacebookLoginReward { get { return this.m_facebook_login_reward; } }

	/// <summary>
	/// The setter stores the larger of the new and stored values, so this count can never go down.
	/// For example, with 5 stored, setting 3 leaves 5.
	/// </summary>
	public int NumFriends { get { return SaveSystem.get_int(SAVE_KEY_FACEBOOK_NUM_FRIENDS, 0); } private set { SaveSystem.set_int(SAVE_KEY_FACEBOOK_NUM_FRIENDS, UnityEngine.Mathf.Max(value, this.NumFriends)); } }
	public int NumFriendsClaimed { get { return SaveSystem.get_int(SAVE_KEY_FACEBOOK_NUM_FRIENDS_CLAIMED, 0); } set { SaveSystem.set_int(SAVE_KEY_FACEBOOK_NUM_FRIENDS_CLAIMED, UnityEngine.Mathf.Max(value, this.NumFriendsClaimed)); } }
	public int NumFriendsViewed { get { return SaveSystem.get_int(SAVE_KEY_FACEBOOK_NUM_FRIENDS_VIEWED, 0); } set { SaveSystem.set_int(SAVE_KEY_FACEBOOK_NUM_FRIENDS_VIEWED, UnityEngine.Mathf.Max(value, this.NumFriendsViewed)); } }

	/// <summary>
	/// Unlike the friend counters, the tier is stored as given, which lets on_reward_collected
	/// reset it to 0.
	/// </summary>
	public int CurrentFriendTier { get { return SaveSystem.get_int(SAVE_KEY_FACEBOOK_INVITE_TIER, 0); } private set { SaveSystem.set_int(SAVE_KEY_FACEBOOK_INVITE_TIER, value); } }

	public int NumInviteSent { get { return SaveSystem.get_int(SAVE_KEY_FACEBOOK_INVITE_COUNT, 0); } private set { SaveSystem.set_int(SAVE_KEY_FACEBOOK_INVITE_COUNT, value); } }
	public int NumRequestSent { get { return SaveSystem.get_int(SAVE_KEY_FACEBOOK_REQUEST_COUNT, 0); } private set { SaveSystem.set_int(SAVE_KEY_FACEBOOK_REQUEST_COUNT, value); } }

	/// <summary>
	/// Clamped at zero. For example, a limit of 10 with 12 sent gives 0, not -2.
	/// </summary>
	public int NumRemainingInvites { get { return UnityEngine.Mathf.Max(0, ABVariables.SOCIAL_INVITE_LIMIT_PER_DAY.Value - this.NumInviteSent); } }
	public int NumRemainingRequests { get { return UnityEngine.Mathf.Max(0, ABVariables.SOCIAL_REQUEST_LIMIT_PER_DAY.Value - this.NumRequestSent); } }

	public bool HasCollectedFacebookLoginReward { get { return SaveSystem.get_bool(SAVE_KEY_FACEBOOK_LOGIN_REWARD, false); } private set { SaveSystem.set_bool(SAVE_KEY_FACEBOOK_LOGIN_REWARD, value); } }

	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_increment_friend_count()
	{
		// Reads, increments and writes back through the property, so the max-keeping setter
		// applies.
		++this.NumFriends;
	}

	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_delete_save_data()
	{
		SaveSystem.delete_matching_keys("Social::");
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public void debug_send_app_request(List<string> friend_ids, string app_request_type)
	{
		this.on_app_request_completed_listener(friend_ids, app_request_type);
	}

	public void setup()
	{
		this.add_listeners();

		this.m_friend_requirements = new List<int>(10);

		if (!string.IsNullOrEmpty(ABVariables.SOCIAL_FRIEND_REQUIREMENTS.Value))
		{
			// For example, "3|5|10" gives [3, 5, 10]. Entries that fail to parse are skipped, so
			// later thresholds move down an index.
			string[] friend_requirement_strings = ABVariables.SOCIAL_FRIEND_REQUIREMENTS.Value.Split('|');
			for (int i = 0; i < friend_requirement_strings.Length; ++i)
			{
				int value = int.MaxValue;
				if (int.TryParse(friend_requirement_strings[i], out value))
				{
					this.m_friend_requirements.Add(value);
				}
			}
		}

		// Runs after the requirements are parsed because the reward list's capacity is taken from
		// their count.
		this.build_friend_rewards();
	}

	public void clean_up_requests()
	{
	}

	public bool can_claim_friend_reward()
	{
		// For example, with 8 friends, 3 claimed and 5 required, 8 - 3 >= 5 is true.
		return (this.NumFriends - this.NumFriendsClaimed) >= this.NumFriendsRequired;
	}

	public void on_reward_collected(Reward reward)
	{
		// Has to run before the tier advances, because NumFriendsRequired reads the current tier.
		this.NumFriendsClaimed += this.NumFriendsRequired;
		++this.CurrentFriendTier;

		// After the last reward, the list is rebuilt from the current A/B value and the tier
		// restarts. NumFriendsClaimed keeps its total, so the next cycle counts friends beyond it.
		if (this.CurrentFriendTier >= this.m_friend_rewards.Count)
		{
			this.build_friend_rewards();
			this.CurrentFriendTier = 0;
		}

		// The null check covers a static event with no subscribers.
		if (SocialManager.on_friend_reward_collected_event != null)
		{
			SocialManager.on_friend_reward_collected_event(reward);
		}
	}

	public bool can_send_invites()
	{
		return this.NumRemainingInvites > 0;
	}

	public bool can_send_requests()
	{
		// The saved value is the time at which the count resets, starting at 0.0, so the first
		// call always resets. Once the current time passes it, Main.Midnight is saved as the next
		// threshold and the sent count goes back to zero.
		if (Main.CurrentTime > SaveSystem.get_double(SAVE_KEY_FACEBOOK_REQUEST_TIME, 0.0))
		{
			SaveSystem.set_double(SAVE_KEY_FACEBOOK_REQUEST_TIME, Main.Midnight);
			this.NumRequestSent = 0;
		}

		return this.NumRemainingRequests > 0;
	}

	private void build_friend_rewards()
	{
		this.m_friend_rewards = new List<Reward>(this.m_friend_requirements.Count);

		if (string.IsNullOrEmpty(ABVariables.SOCIAL_FRIEND_REWARDS.Value))
		{
			return;
		}

		string[] friend_reward_strings = ABVariables.SOCIAL_FRIEND_REWARDS.Value.Split('|');
		for (int i = 0; i < friend_reward_strings.Length; ++i)
		{
			// Each entry is looked up as a resource type name. Invalid names are skipped, and each
			// valid one becomes a reward of amount 1.
			PlayerResourceType amount_type = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_player_resource_type(friend_reward_strings[i]);
			if (amount_type != PlayerResourceType.Invalid)
			{
				this.m_friend_rewards.Add(new Reward(amount_type, 1, PlayerResourceSource.Facebook));
			}
		}
	}

	private void add_listeners()
	{
	}

	private void on_app_invite_completed_listener(List<string> friend_ids, string request_id)
	{
	}

	private void on_app_request_completed_listener(List<string> friend_ids, string app_request_type)
	{
		// The total goes up by the whole batch, and then a send date is saved for each friend
		// under that friend's own key.
		this.NumRequestSent += friend_ids.Count;

		for (int i = 0; i < friend_ids.Count; ++i)
		{
			string save_date_key = string.Format(SAVE_KEY_FACEBOOK_REQUEST, app_request_type, friend_ids[i]);
			SaveSystem.set_date(save_date_key, Main.Date);
		}
	}

	private void on_friends_loaded_listener()
	{
	}

	private void on_login_complete_listener()
	{
		// A zero reward returns without setting the flag, so a later nonzero reward can still be
		// granted once.
		if (this.HasCollectedFacebookLoginReward || this.m_facebook_login_reward.Amount == 0)
		{
			return;
		}

		// The flag is saved before the grant is made.
		this.HasCollectedFacebookLoginReward = true;
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(this.m_facebook_login_reward, PlayerResourceSource.Facebook);
	}

	private void on_logout_complete_listener()
	{
		this.IsLeaderboardLoaded = false;
	}

	private void on_leaderboard_post_failed_listener(string adapter_name, string error)
	{
	}

	private void on_leaderboard_post_success_listener(string adapter_name)
	{
	}

	private void Awake()
	{
		// Registers this component as the singleton instance when Unity wakes it.
		MonoBehaviourSingleton<SocialManager>.Instance = this;
	}
}
