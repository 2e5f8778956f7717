/*
 * Shows one clan leaderboard entry: name, member count, score and rank. On click it asks
 * ClanManager for the clan by tag and opens the clan info popup with the Clan delivered to the
 * callback.
 */
using UnityEngine;

public class WidgetScrollableLeaderboardClan : WidgetScrollable
{
	#region Variables/Properties
	[SerializeField] private UILabel m_label_clan_name;
	[SerializeField] private UILabel m_label_clan_members;
	[SerializeField] private UILabel m_label_clan_score;
	[SerializeField] private UILabel m_label_rank;

	private LeaderboardClan m_data;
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

		// A non-LeaderboardClan input leaves m_data null, and refresh then returns early.
		m_data = data as LeaderboardClan;
		refresh();
	}

	public override void refresh()
	{
		if (m_data == null)
		{
			return;
		}

		m_label_clan_name.text = m_data.ClanName;
		m_label_clan_members.text = m_data.ClanMemberCount.ToString();
		m_label_clan_score.text = m_data.ClanScore.ToString();
		m_label_rank.text = m_data.Rank.ToString();
	}

	public void on_click()
	{
		// The popup is shown with the Clan that get_clan passes to on_get_clan, not with this
		// leaderboard entry.
		MonoBehaviourSingleton<ClanManager>.Instance.get_clan(on_get_clan, m_data.ClanTag);
	}

	void on_get_clan(Clan clan)
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanInfo>().show(clan);
	}
	#endregion
}
