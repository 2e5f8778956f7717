/*
 * Shows one player leaderboard entry and turns on one of six backgrounds for it: the local
 * player's own row, a top-three rank, or alternating even and odd stripes. refresh picks the
 * background and then activates each of the six only if it is the one picked. Clicking fetches
 * that player's profile and opens the profile popup.
 */
using UnityEngine;

public class WidgetScrollableLeaderboardPlayer : WidgetScrollable
{
	#region Variables/Properties
	[SerializeField] private UILabel m_label_clan_name;
	[SerializeField] private UILabel m_label_player_trophy_count;
	[SerializeField] private UILabel m_label_player_name;
	[SerializeField] private UILabel m_label_rank;

	[SerializeField] private GameObject m_background_normal_even;
	[SerializeField] private GameObject m_background_normal_odd;
	[SerializeField] private GameObject m_background_player;
	[SerializeField] private GameObject m_background_rank_1;
	[SerializeField] private GameObject m_background_rank_2;
	[SerializeField] private GameObject m_background_rank_3;

	private LeaderboardPlayer m_data;
	public override ISortable Data { get { return null; } }
	#endregion

	#region Functions
	public override void populate(object data)
	{
		NGUITools.SetActive(gameObject, data != null);
		if (data == null)
		{
			return;
		}

		m_data = data as LeaderboardPlayer;
		refresh();
	}

	public override void refresh()
	{
		m_label_clan_name.text = m_data.ClanName;
		m_label_player_trophy_count.text = m_data.TrophyCount.ToString();
		m_label_player_name.text = m_data.PlayerName;
		// DisplayRank is the shown text; the numeric Rank below drives the background choice.
		m_label_rank.text = m_data.DisplayRank;

		GameObject background_active = null;
		// The local player's own row is checked first, so a local player at rank 1 gets the player
		// background, not the rank-1 one.
		if (m_data.PlayerTag == Main.PlayerProfileManager.PlayerTag)
		{
			background_active = m_background_player;
		}
		else if (m_data.Rank == 1)
		{
			background_active = m_background_rank_1;
		}
		else if (m_data.Rank == 2)
		{
			background_active = m_background_rank_2;
		}
		else if (m_data.Rank == 3)
		{
			background_active = m_background_rank_3;
		}
		else
		{
			// Ranks from 4 on alternate stripes: rank 4 is even and rank 5 is odd.
			if (m_data.Rank % 2 == 0)
			{
				background_active = m_background_normal_even;
			}
			else
			{
				background_active = m_background_normal_odd;
			}
		}

		// Each background is compared with the chosen one, so exactly that one stays active and
		// the rest are switched off.
		NGUITools.SetActive(m_background_normal_even, m_background_normal_even == background_active);
		NGUITools.SetActive(m_background_normal_odd, m_background_normal_odd == background_active);
		NGUITools.SetActive(m_background_player, m_background_player == background_active);
		NGUITools.SetActive(m_background_rank_1, m_background_rank_1 == background_active);
		NGUITools.SetActive(m_background_rank_2, m_background_rank_2 == background_active);
		NGUITools.SetActive(m_background_rank_3, m_background_rank_3 == background_active);
	}

	public void on_click()
	{
		Main.PlayerProfileManager.get_profile(on_get_profile, m_data.PlayerTag);
	}

	void on_get_profile(PlayerProfile profile)
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().show(profile);
	}
	#endregion
}
