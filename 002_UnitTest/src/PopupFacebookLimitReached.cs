/*
 * Tells the player that a Facebook invite or request limit was reached and runs a countdown. The
 * flag is set before base.show so it is ready when on_show_start picks which message to display.
 * fetch_seconds feeds the timer with Main.SecondsUntilMidnight.
 */
using UnityEngine;

public class PopupFacebookLimitReached : PopupBase
{
	[SerializeField]
	private GameObject m_display_max_invite;
	[SerializeField]
	private GameObject m_display_max_request;

	private bool m_is_app_invite;

	public void show(bool is_app_invite)
	{
		m_is_app_invite = is_app_invite;

		base.show(UIShowSource.Untracked);
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		NGUITools.SetActive(m_display_max_invite, m_is_app_invite);
		NGUITools.SetActive(m_display_max_request, !m_is_app_invite);
		start_timer();
	}

	protected override void fetch_seconds()
	{
		m_seconds = Main.SecondsUntilMidnight;
	}
}
