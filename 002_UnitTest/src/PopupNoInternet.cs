using UnityEngine;

/// <summary>
/// No internet popup.
/// </summary>
public class PopupNoInternet : PopupGenericMessage {
		
	#region PROPERTIES ////////////////////////////////////////////////////
	
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="PopupNoInternet"/> is pending.
	/// </summary>
	/// <value><c>true</c> if pending; otherwise, <c>false</c>.</value>
	public static bool Pending { get; set; }
	
	/// <summary>
	/// Shows the popup if pending. Returns true if it is showing, false otherwise.
	/// </summary>
	public static bool show_if_pending() {
		// Pending survives a tutorial and is retried later. Past this point the flag is consumed
		// even if the network has come back.
		if (!Pending || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active()) {
			return false;
		}
		Pending = false;
		if (NetworkStateManager.isConnected) {
			return false;
		}
		PopupManager.Instance.get<PopupNoInternet>().show();
		return true;
	}
	
    #endregion
    
    #region PUBLIC_INTERFACE
	
    /// <summary>
    /// Shows the popup.
    /// </summary>
    public void show(System.Action on_dismiss = null, UIShowSource source = UIShowSource.Untracked) {
        base.show(null, null, on_dismiss, source);
    }
    
    protected override void on_dismiss_start() {
        base.on_dismiss_start();
        // Server data reloads on dismiss while the device is still offline, unless the loading
        // screen is already up; back online, the game goes on where it was.
        if (!NetworkStateManager.isConnected && !MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLoading>()) {
            Main.reload_server_data();
        }
    }

	#endregion
	
}
