using System;
using UnityEngine;

/// <summary>
/// One sign-in service (GC social account, Facebook, ...) as listed in AccountAdapterConfig.
/// </summary>
public abstract class AccountAdapterBase : ScriptableObject
{
	public abstract string AdapterName { get; }

	public abstract event Action<AccountAdapterBase, AccountResponseInfo> OnCreateCompleteEvent;
	public abstract event Action<AccountAdapterBase, AccountResponseInfo> OnLoginCompleteEvent;
	public abstract event Action<AccountAdapterBase, bool> OnLogoutCompleteEvent;
	public abstract event Action<AccountAdapterBase> OnRenewSessionTokenStartedEvent;
	public abstract event Action<AccountAdapterBase, string> OnSessionTokenChangedEvent;

	public abstract bool IsLoggedIn { get; }
	public abstract string Username { get; }
	public abstract string UserID { get; }
	public abstract string SessionToken { get; }
	public abstract string DisplayName { get; }

	public abstract void init();
	public abstract void account_create(string username, string password_hash);
	public abstract void account_login(string username, string password_hash);
	public abstract void account_logout();

	/// <summary>
	/// Services whose tokens can be renewed natively override this; by default nothing happens.
	/// </summary>
	public virtual void renew_session_token()
	{
	}
}
