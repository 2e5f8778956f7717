/*
 * Displays one achievement group as a scrollable row: name, icon, current tier goal, progress,
 * next rewards and earned stars, and lets the player claim a finished tier. populate stores the
 * WidgetData and calls refresh, which redraws everything from the AchievementGroup. The static
 * AchievementGroup events, subscribed only while the row is enabled, call refresh again for this
 * row's own group. on_click stores the group's NextRewards before calling claim. When the
 * tier-claimed event arrives, those stored rewards fly off from their reward labels, the waiting
 * spinner opened by the click is closed, and the upgrade screen is deferred until the longest
 * flyoff ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class WidgetScrollableAchievement : WidgetScrollable
{
	#region Variables/Properties
	[SerializeField] private UIButton m_button_claim;
	/// <summary>
	/// Seconds the claim button stays unavailable after a click before the delayed callback in
	/// on_click makes it available again.
	/// </summary>
	[SerializeField] private float m_claim_cooldown;
	[SerializeField] private GameObject m_display_incomplete;
	[SerializeField] private GameObject m_display_complete;
	[SerializeField] private GameObject m_display_claim;
	[SerializeField] private WidgetIcon2D m_icon;

	[SerializeField] private UILabel m_label_name;
	[SerializeField] private UILabel m_label_goal;
	[SerializeField] private UILabel m_label_reward_currency_premium;
	[SerializeField] private UILabel m_label_reward_xp;

	[SerializeField] private UISpriteToggle[] m_stars;
	[SerializeField] private GameObject[] m_star_glows;

	[SerializeField] private WidgetProgressBar m_widget_progress_bar;

	private WidgetData m_data;
	public override ISortable Data { get { return m_data; } }

	/// <summary>
	/// Rewards captured in on_click and consumed by the tier-claimed listener, which clears this
	/// field, so a claimed event with no preceding click from this row spawns no flyoffs.
	/// </summary>
	private List<PlayerResourceChangeData> m_pending_rewards;
	/// <summary>
	/// Maps a reward resource type to the transform its flyoff starts from. Awake fills it with the
	/// premium-currency and XP labels, and any other type falls back to the claim display.
	/// </summary>
	private Dictionary<PlayerResourceType, Transform> m_transforms_flyoff_start = new Dictionary<PlayerResourceType, Transform>(2);
	#endregion

	#region Integration Functions
	public override void populate(object data)
	{
		m_data = data as WidgetData;
		if (m_data == null)
		{
			// Null or non-WidgetData input hides the row and leaves m_data null, so refresh does
			// nothing until the row is populated again.
			NGUITools.SetActive(gameObject, false);
		}
		else
		{
			if (m_label_name != null)
			{
				m_label_name.text = m_data.AchievementGroup.DisplayName;
			}

			if (m_icon != null && !string.IsNullOrEmpty(m_data.AchievementGroup.Sprite))
			{
				m_icon.change_sprite(m_data.AchievementGroup.Sprite);
				NGUITools.SetActive(m_icon, true);
			}
			else
			{
				NGUITools.SetActive(m_icon, false);
			}

			// Clears any unavailability left over from a previous cooldown; refresh then sets the
			// button by claimability.
			m_button_claim.IsAvailable = true;

			refresh();
		}
	}

	public override void refresh()
	{
		if (m_data == null)
		{
			return;
		}

		bool tier_claimable = m_data.AchievementGroup.IsTierClaimable;

		// The claim button and claim display appear only when the current tier can be claimed, and
		// the progress bar replaces them otherwise.
		m_button_claim.IsAvailable = tier_claimable;
		NGUITools.SetActive(m_display_claim, tier_claimable);

		NGUITools.SetActive(m_widget_progress_bar, !tier_claimable);
		
		NGUITools.SetActive(m_display_complete, m_data.AchievementGroup.IsGroupComplete);
		NGUITools.SetActive(m_display_incomplete, !m_data.AchievementGroup.IsGroupComplete);

		if (m_label_goal != null)
		{
			m_label_goal.text = m_data.AchievementGroup.TierDescription;
		}

		if (!tier_claimable)
		{
			// The format string carries the fixed target, so a target of 10 gives "{0} / 10".
			m_widget_progress_bar.populate(m_data.AchievementGroup.TierProgress, m_data.AchievementGroup.TierTarget, "{0} / " + m_data.AchievementGroup.TierTarget.ToString());
		}

		// Sums the NextRewards entries of each resource type, so the two labels show what the next
		// tier pays in premium currency and XP.
		int change_amount = GameHelperVelrerio.total_change_amount(m_data.AchievementGroup.NextRewards, PlayerResourceType.CurrencyPremium);
		m_label_reward_currency_premium.text = change_amount.ToString();

		change_amount = GameHelperVelrerio.total_change_amount(m_data.AchievementGroup.NextRewards, PlayerResourceType.XP);
		m_label_reward_xp.text = change_amount.ToString();

		for (int i = 0; i < m_stars.Length; ++i)
		{
			// Stars light for each tier reached, so a TierCurrent of 2 turns on stars 0 and 1.
			m_stars[i].toggle(i < m_data.AchievementGroup.TierCurrent);
		}

		for (int i = 0; i < m_star_glows.Length; ++i)
		{
			// Glows mark tiers reached since this WidgetData was built. With FirstNewTier 1 and
			// TierCurrent 3, glows 1 and 2 show.
			NGUITools.SetActive(m_star_glows[i], i < m_data.AchievementGroup.TierCurrent && i >= m_data.FirstNewTier);
		}
	}

	public void on_click()
	{
		if (!m_data.AchievementGroup.IsTierClaimable)
		{
			return;
		}

		// Captured before claim() so the listener flies off the rewards as they stood at the
		// moment of the click.
		m_pending_rewards = m_data.AchievementGroup.NextRewards;
		m_data.AchievementGroup.claim();

		UIManager manager = MonoBehaviourSingleton<UIManager>.Instance;
		// The spinner stays up until the tier-claimed listener or OnDisable removes it for this
		// row.
		manager.enable_waiting_spinner(this);

		// Blocks repeat clicks for m_claim_cooldown seconds. A refresh during that window sets the
		// button by claimability instead.
		m_button_claim.IsAvailable = false;
		GameHelper.wait_to_call(this,
			delegate { m_button_claim.IsAvailable = true; },
			m_claim_cooldown);
	}

	private void on_achievement_group_update_listener(AchievementGroup achievement_group)
	{
		// The events are static and shared by every row, so each row ignores groups other than its
		// own.
		if (achievement_group != m_data.AchievementGroup)
		{
			return;
		}

		refresh();
	}

	private void on_achievement_tier_claimed_listener(AchievementGroup achievement_group, int tier)
	{
		if (achievement_group != m_data.AchievementGroup)
		{
			return;
		}

		// Taking the rewards and clearing the field means a second claimed event for the same
		// group does not replay them.
		List<PlayerResourceChangeData> pending_rewards = m_pending_rewards;
		m_pending_rewards = null;

		float max_duration = 0f;

		FlyoffManager flyoff_manager = MonoBehaviourSingleton<FlyoffManager>.Instance;
		for (int i = 0; pending_rewards != null && i < pending_rewards.Count; ++i)
		{
			Transform start_transform = null;
			if (!m_transforms_flyoff_start.TryGetValue(pending_rewards[i].PlayerResourceType, out start_transform))
			{
				start_transform = m_display_claim.transform;
			}

			float duration = flyoff_manager.show_popup_resource_flyoffs(
				this, pending_rewards[i], .0f, start_transform);

			// Keeps the longest flyoff, so durations of 0.8 and 1.2 give 1.2 for the deferral
			// below.
			max_duration = Mathf.Max(max_duration, duration);
		}

		MonoBehaviourSingleton<UIManager>.Instance.disable_waiting_spinner(this);

		ScreenPlayerUpgrading.defer_show_relative(max_duration);

		refresh();
	}

	private void OnEnable()
	{
		// Handlers are attached only while enabled and removed in OnDisable, so hidden rows do not
		// react to updates.
		AchievementGroup.on_achievement_group_update_event += on_achievement_group_update_listener;
		AchievementGroup.on_achievement_tier_claimed_event += on_achievement_tier_claimed_listener;
	}

	private void OnDisable()
	{
		// Clearing the spinner here keeps a row that is disabled mid-claim from leaving it
		// showing.
		MonoBehaviourSingleton<UIManager>.Instance.disable_waiting_spinner(this);
		AchievementGroup.on_achievement_group_update_event -= on_achievement_group_update_listener;
		AchievementGroup.on_achievement_tier_claimed_event -= on_achievement_tier_claimed_listener;
	}

	private void Awake()
	{
		m_transforms_flyoff_start[PlayerResourceType.CurrencyPremium] = m_label_reward_currency_premium.transform;
		m_transforms_flyoff_start[PlayerResourceType.XP] = m_label_reward_xp.transform;
	}

	#endregion

	#region Structures

	/// <summary>
	/// Sortable wrapper around an AchievementGroup; name, object name and sort weight are read live
	/// from the group.
	/// </summary>
	public class WidgetData : ISortable
	{
		#region Properties
		public AchievementGroup AchievementGroup { get; private set; }
		public int FirstNewTier { get; private set; }
		public string DisplayName { get { return AchievementGroup.DisplayName; } }
		public string ObjectName { get { return AchievementGroup.ObjectName; } }
		public int SortWeight { get { return AchievementGroup.SortWeight; } }
		#endregion

		#region Functions

		public WidgetData(AchievementGroup achievement)
		{
			this.AchievementGroup = achievement;
			// Snapshot of the tier at construction; tiers reached later are the ones refresh makes
			// glow.
			this.FirstNewTier = achievement.TierCurrent;
		}
		#endregion
	}

	#endregion
}
