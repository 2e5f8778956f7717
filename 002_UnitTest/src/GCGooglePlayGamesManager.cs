using System;
using UnityEngine;

/// <summary>
/// Google Play Games sign-in through the engine's active social platform.
/// </summary>
public class GCGooglePlayGamesManager : Singleton<GCGooglePlayGamesManager>
{
	public static event Action on_login_complete_event = null;
	public static event Action on_login_failed_event = null;
	public static event Action on_logout_complete_event = null;

	public bool IsInitialized { get; private set; }
	public bool IsLoggedIn { get; private set; }

	/// <summary>
	/// Saved games and debug logging are options of the native plugin; only the automatic sign-in
	/// matters here.
	/// </summary>
	public void initialize(bool automatic_signin, bool enable_saved_games, bool enable_debug_log)
	{
		if (IsInitialized)
		{
			return;
		}
		IsInitialized = true;
		MetaGamePlayer.on_player_login_event += on_player_login_listener;

		if (automatic_signin)
		{
			login(true);
		}
	}

	public void login(bool silent)
	{
		if (IsLoggedIn)
		{
			on_login_complete(true);
			return;
		}
		Social.localUser.Authenticate(on_login_complete);
	}

	public void logout()
	{
		IsLoggedIn = false;
		if (on_logout_complete_event != null)
		{
			on_logout_complete_event();
		}
	}

	/// <summary>
	/// Links the signed-in player to the game account once both are signed in, whichever is first.
	/// </summary>
	private void link_account()
	{
		if (IsLoggedIn && Singleton<AccountsManager>.Instance.IsLoggedIn)
		{
			Singleton<AccountsManager>.Instance.attach_new_social_account(GooglePlayGamesAccountAdapter.ADAPTER_NAME);
		}
	}

	private void on_player_login_listener(bool successful)
	{
		if (successful)
		{
			link_account();
		}
	}

	private void on_login_complete(bool success)
	{
		IsLoggedIn = success;
		if (success)
		{
			link_account();
			if (on_login_complete_event != null)
			{
				on_login_complete_event();
			}
		}
		else if (on_login_failed_event != null)
		{
			on_login_failed_event();
		}
	}
}
