/*
 * Fills in the clan details when the popup starts showing, using the clan that show(Clan) stored
 * beforehand. A null clan leaves the popup hidden and the earlier clan in place. Joining passes
 * the clan tag to ClanManager and then closes the popup.
 */
using UnityEngine;

/// <summary>
/// Details of one clan, with the option to join it.
/// </summary>
public class PopupClanInfo : PopupBase
{
	[SerializeField] private UIButton m_button_join;
	[SerializeField] private UILabel m_label_description;
	[SerializeField] private UILabel m_label_members;
	[SerializeField] private UILabel m_label_name;
	[SerializeField] private UILabel m_label_required_trophies;
	[SerializeField] private UILabel m_label_trophies;
	[SerializeField] private UISprite m_sprite_emblem;

	private Clan m_clan = null;

	public void show(Clan clan)
	{
		if (clan == null)
		{
			return;
		}

		m_clan = clan;
		show();
	}

	public void on_join_click()
	{
		MonoBehaviourSingleton<ClanManager>.Instance.join_clan(m_clan.ClanTag);
		dismiss();
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		m_label_name.text = m_clan.ClanName;
		m_label_description.text = m_clan.ClanDescription;
		// Shows the member count over the manager's limit; for example, 12 members with a limit of
		// 50 shows 12/50.
		m_label_members.text = string.Format("{0}/{1}", m_clan.ClanMemberCount, MonoBehaviourSingleton<ClanManager>.Instance.ClanMembersMax);
		m_label_trophies.text = m_clan.ClanTrophyCount.ToString();
		m_label_required_trophies.text = m_clan.ClanRequiredTrophies.ToString();
		// Without an emblem, the sprite keeps the name it had for the previous clan shown.
		if (m_clan.ClanEmblem != null)
		{
			m_sprite_emblem.spriteName = m_clan.ClanEmblem.ID;
		}
		// Only a player without a clan may join one.
		m_button_join.IsAvailable = !MonoBehaviourSingleton<ClanManager>.Instance.HasClan;
	}
}
