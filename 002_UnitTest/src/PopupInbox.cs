/*
 * Inbox popup with a battle tab and an inbox tab, switched by the two click handlers so that
 * exactly one display is active. Each show resets it to the battle tab.
 */
using UnityEngine;

public class PopupInbox : PopupBase
{
	[SerializeField]
	private GameObject m_display_battle;
	[SerializeField]
	private GameObject m_display_inbox;

	public void on_battle_click()
	{
		NGUITools.SetActive(m_display_battle,	true);
		NGUITools.SetActive(m_display_inbox,	false);
	}
	
	public void on_inbox_click()
	{
		NGUITools.SetActive(m_display_battle,	false);
		NGUITools.SetActive(m_display_inbox,	true);
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		NGUITools.SetActive(m_display_battle,	true);
		NGUITools.SetActive(m_display_inbox,	false);
	}
}
