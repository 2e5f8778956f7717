/*
 * Games-service popup titled Game Center on iOS and Google Play elsewhere. Awake records the
 * frame's full height. On iOS the sign-out row is hidden and the frame shrinks by one grid cell.
 * Opening achievements raises a static event for listeners. It also schedules a login check that
 * dismisses the popup if the player is no longer signed in.
 */
using UnityEngine;

public class PopupGameSocial : PopupBase
{
	private const string TITLE_GAME_CENTER = "Game Center";
	private const string TITLE_GOOGLE_PLAY = "Google Play";

	public static event System.Action on_achievements_click_event;

	[SerializeField]
	private GameObject m_display_sign_out;
	[SerializeField]
	private UIGrid m_grid;
	[SerializeField]
	private UILabel m_label_title;
	[SerializeField]
	private UISprite m_frame;
	private int m_frame_height_max;

	protected override void Awake()
	{
		base.Awake();

		// Captured once so that every show shrinks from the full height and not from an
		// already-shrunk one.
		m_frame_height_max = m_frame.height;
	}

	public void on_achievements_click()
	{
		Social.ShowAchievementsUI();
		GameHelper.wait_to_call(this, check_for_logout);

		if (on_achievements_click_event != null)
		{
			on_achievements_click_event();
		}
	}
	
	public void on_sign_out_click()
	{
		// Sign-out leads to the Google Play sign-out popup, so it returns early on iOS and Amazon.
		if (Platforms.IsiOS || Platforms.IsAmazon)
		{
			return;
		}

		dismiss();
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGooglePlaySignOut>().show(UIShowSource.Untracked);
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		m_label_title.text = Platforms.IsiOS ? TITLE_GAME_CENTER : TITLE_GOOGLE_PLAY;
		NGUITools.SetActive(m_display_sign_out, !Platforms.IsiOS);
		// Repositions after the row is toggled so the grid closes the gap it leaves.
		m_grid.Reposition();

		if (Platforms.IsiOS)
		{
			// Example: a frame 400 high with cells 60 high becomes 340.
			m_frame.height = m_frame_height_max - Mathf.FloorToInt(m_grid.cellHeight);
		}
	}

	private void check_for_logout()
	{
		bool is_logged_in = Platforms.IsiOS ? GCGameCenterManager.IsLoggedIn : GCGooglePlayGamesManager.Instance.IsLoggedIn;

		if (!is_logged_in)
		{
			dismiss();
		}
	}
}
