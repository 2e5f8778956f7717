/*
 * Navigation-only screen: each button dismisses it and shows either the clan hub or the clan
 * creation screen.
 */
using UnityEngine;

public class ScreenClansSearch : ScreenBase {
	//====================================
	// ScreenClansSearch
	//====================================
	public void on_clans_click() {
		dismiss();

		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenClans>().show();
	}

	public void on_create_click() {
		dismiss();

		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenClansCreate>().show();
	}
}
