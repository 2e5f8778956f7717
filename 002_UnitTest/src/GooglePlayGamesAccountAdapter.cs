using System;
using UnityEngine;

/// <summary>
/// The Google Play Games sign-in as an account service (AccountsManager's "GooglePlayGames"): its
/// player id is what AccountsManager links to the game account.
/// </summary>
public class GooglePlayGamesAccountAdapter : AccountAdapterBase
{
	public const string ADAPTER_NAME = "GooglePlayGames";

	public override event Action<AccountAdapterBase, AccountResponseInfo> OnCreateCompleteEvent;
	public override event Action<AccountAdapterBase, AccountResponseInfo> OnLoginCompleteEvent;
	public override event Action<AccountAdapterBase, bool> OnLogoutCompleteEvent;
	/// <summary>
	/// There is no token to renew, so these two never fire.
	/// </summary>
	public override event Action<AccountAdapterBase> OnRenewSessionTokenStartedEvent { add { } remove { } }
	public override event Action<AccountAdapterBase, string> OnSessionTokenChangedEvent { add { } remove { } }

	public override string AdapterName { get { return ADAPTER_NAME; } }
	public override bool IsLoggedIn { get { return GCGooglePlayGamesManager.Instance.IsLoggedIn; } }
	public override string Username { get { return Social.localUser.userName; } }
	public override string UserID { get { return IsLoggedIn ? Social.localUser.id : string.Empty; } }
	/// <summary>
	/// The platform gives no token of its own; the link carries an empty one.
	/// </summary>
	public override string SessionToken { get { return string.Empty; } }
	public override string DisplayName { get { return Social.localUser.userName; } }

	public override void init()
	{
	}

	public override void account_create(string username, string password_hash)
	{
		account_login(username, password_hash);
	}

	public override void account_login(string username, string password_hash)
	{
		GCGooglePlayGamesManager.on_login_complete_event += on_login_complete_listener;
		GCGooglePlayGamesManager.on_login_failed_event += on_login_failed_listener;
		GCGooglePlayGamesManager.Instance.login(false);
	}

	public override void account_logout()
	{
		GCGooglePlayGamesManager.Instance.logout();
		if (OnLogoutCompleteEvent != null)
		{
			OnLogoutCompleteEvent(this, true);
		}
	}

	private void on_login_complete_listener()
	{
		on_login_result(new AccountResponseInfo((int)AccountsApiRelay.ErrorCode.None, string.Empty, UserID, Username, SessionToken, DisplayName));
	}

	private void on_login_failed_listener()
	{
		on_login_result(new AccountResponseInfo((int)AccountsApiRelay.ErrorCode.NotAllowed));
	}

	private void on_login_result(AccountResponseInfo response)
	{
		GCGooglePlayGamesManager.on_login_complete_event -= on_login_complete_listener;
		GCGooglePlayGamesManager.on_login_failed_event -= on_login_failed_listener;
		if (OnCreateCompleteEvent != null)
		{
			OnCreateCompleteEvent(this, response);
		}
		if (OnLoginCompleteEvent != null)
		{
			OnLoginCompleteEvent(this, response);
		}
	}
}
