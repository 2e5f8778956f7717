/*
 * Facebook info popup whose login button closes it and starts a connect through the inherited
 * handler, while logout only closes it.
 */
using UnityEngine;

public class PopupFacebookInfo : PopupBase
{
	[SerializeField]
	private GameObject m_display_login;
	[SerializeField]
	private GameObject m_display_logout;

	public void on_login_click()
	{
		dismiss();
		on_facebook_connect_click();
	}

	public void on_logout_click()
	{
		dismiss();
	}

	protected override void on_show_start()
	{
		base.on_show_start();
	}
}
