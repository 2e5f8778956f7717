/*
 * Confirms Google Play sign-out. Declining or going back returns to the game social popup;
 * confirming dismisses it and logs out.
 */
using UnityEngine;

public class PopupGooglePlaySignOut : PopupBase
{
	public void on_decline_click()
	{
		dismiss();
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGameSocial>().show(UIShowSource.Untracked);
	}

	public void on_sign_out_click()
	{
		dismiss();
		GCGooglePlayGamesManager.Instance.logout();
	}

	public override bool navigate_backwards()
	{
		// Back navigation acts as decline only when the base allows it.
		if (base.navigate_backwards())
		{
			on_decline_click();
			return true;
		}

		return false;
	}
}
