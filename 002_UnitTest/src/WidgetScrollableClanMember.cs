/*
 * Shows one clan member's level, name, role, trophies and weekly donations. On click it fetches
 * that member's profile by tag and opens the profile popup when the callback delivers it. Data
 * returns null, so the row gives no sort information.
 */
using UnityEngine;

public class WidgetScrollableClanMember : WidgetScrollable
{
	#region Variables/Properties
	[SerializeField] private UILabel m_label_level;
	[SerializeField] private UILabel m_label_name;
	[SerializeField] private UILabel m_label_role;
	[SerializeField] private UILabel m_label_trophy_count;
	[SerializeField] private UILabel m_label_weekly_donation_count;

	private ClanMember m_data;
	public override ISortable Data { get { return null; } }
	#endregion

	#region Functions
	public override void populate(object data)
	{
		// The row shows only for non-null data, and a null input returns before m_data is touched.
		NGUITools.SetActive(gameObject, data != null);
		if (data == null)
		{
			return;
		}

		m_data = data as ClanMember;
		refresh();
	}

	public override void refresh()
	{
		// PlayerLevel and PlayerRole are assigned to the labels as they are, with no conversion.
		m_label_level.text = m_data.PlayerLevel;
		m_label_name.text = m_data.PlayerDisplayName;
		m_label_role.text = m_data.PlayerRole;
		m_label_trophy_count.text = m_data.PlayerTrophyCount.ToString();
		m_label_weekly_donation_count.text = m_data.WeeklyDonationCount.ToString();
	}

	public void on_click()
	{
		// The profile arrives later in on_get_profile, which opens the popup.
		Main.PlayerProfileManager.get_profile(on_get_profile, m_data.PlayerTag);
	}

	void on_get_profile(PlayerProfile profile)
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().show(profile);
	}
	#endregion
}
