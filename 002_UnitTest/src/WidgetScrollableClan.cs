/*
 * Shows one clan's name, member count against the ClanManager maximum, and trophy total. Clicking
 * opens the clan info popup for it. Data returns null, so this row supplies nothing for sorting.
 */
using UnityEngine;

public class WidgetScrollableClan : WidgetScrollable
{
	#region Variables/Properties
	[SerializeField] private UILabel m_clan_name;
	[SerializeField] private UILabel m_clan_members;
	[SerializeField] private UILabel m_clan_trophy_count;

	private Clan m_data;
	public override ISortable Data { get { return null; } }
	#endregion

	#region Functions
	public override void populate(object data)
	{
		// The row is visible only for non-null data.
		NGUITools.SetActive(gameObject, data != null);
		if (data == null)
		{
			return;
		}

		m_data = data as Clan;
		refresh();
	}

	public override void refresh()
	{
		m_clan_name.text = m_data.ClanName;
		// Member count over the maximum, e.g. "23/50".
		m_clan_members.text = string.Format("{0}/{1}", m_data.ClanMemberCount, MonoBehaviourSingleton<ClanManager>.Instance.ClanMembersMax);
		m_clan_trophy_count.text = m_data.ClanTrophyCount.ToString();
	}

	public void on_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanInfo>().show(m_data);
	}
	#endregion
}
