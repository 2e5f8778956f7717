using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages all the interactions with the live popups managed by this class.
/// </summary>
public class PopupManager : MonoBehaviourSingleton<PopupManager> {
	
	/// <summary>
	/// The SaveSystem key to flag whether or not the Premium Currency Sale popup has been viewed since the last sale start.
	/// </summary>
	private const string SAVE_KEY_POPUP_SALE_CURRENCY_PREMIUM_VIEWED = "PopupManager::PopupSaleCurrencyPremiumViewed";
    
	/// <summary>
	/// Limit consumed by no code in this class; any use lives with callers of the constant.
	/// </summary>
	private const int LUCKY_EVENT_EXPIRE_LIMIT = 15;
    private const int LUCKY_EVENT_SESSION_LIMIT = 10;
    
	#region EDITOR_VARIABLES
	
	/// <summary>
	/// Parent for every popup created by instantiate_popup; each new popup is added as its child.
	/// </summary>
	[SerializeField] private Transform m_popups_root;
	[SerializeField] private UISprite m_loading_spinner;
	/// <summary>
	/// Seconds the loading spinner waits for a web redirect to report back before giving up; a
	/// value of zero or less ends the wait on the first frame.
	/// </summary>
	[SerializeField] private float m_web_redirect_timeout;
	
	#endregion
	
	#region BACKING_VARIABLES
	
	/// <summary>
	/// Handle to the running timeout so stop_web_redirect_timeout can cancel it; null when no
	/// redirect is pending.
	/// </summary>
	private Coroutine m_web_redirect_coroutine;
	/// <summary>
	/// Non-null only while a web redirect is in flight. show_pending_popups stays silent while it
	/// is set, and it is cleared by inform_web_redirect_requester or when a redirect cannot go ahead.
	/// </summary>
	private UIBase m_web_redirect_requester;
	
	/// <summary>
	/// Mute state saved before a redirect and restored afterwards, so a muted player stays muted
	/// after the ad or offer wall.
	/// </summary>
	private bool m_is_music_mute;
    private bool m_is_sfx_mute;
	
	#endregion
	
	#region STATE_VARIABLES
	
	/// <summary>
	/// One cached instance per popup type; get&lt;T&gt; reuses it instead of instantiating again.
	/// </summary>
	private Dictionary<System.Type, PopupBase> m_popups = new Dictionary<System.Type, PopupBase>();
	/// <summary>
	/// Order in which popups began showing; the last entry is the top popup, and every earlier
	/// entry has been tombstoned.
	/// </summary>
	private List<PopupBase> m_popup_stack = new List<PopupBase>();
	
	#endregion
	
	#region TIME_CONSTANTS
	
	/// <summary>
	/// Effectively infinity when no video is running, so the elapsed-time check on resume stays
	/// negative and never passes 20 seconds.
	/// </summary>
	private double m_video_time_start = 1e+308;
	
	#endregion

    #region PROPERTIES ////////////////////////////////////////////////////

    /// <summary>
    /// This is used for tutorials and tutorial-dependent popups that need to point to the transform of the X button on a popup.
    /// Other systems can't access the popup's X button directly since it's a protected member of a protected subclass.
    /// During a tutorial, this should never be null. Be aware that at the end of a tutorial the popup it points to may be dismissed.
    /// </summary>
    public Transform TransformDismiss {
        // Only the top of the stack is considered; the answer is null when nothing is open.
        get { return (m_popup_stack.Count == 0) ? null : m_popup_stack[m_popup_stack.Count - 1].TransformDismiss; }
    }
	
	#endregion

	#region MONOBEHAVIOUR_METHODS

	private void Awake() {
		// Registers this instance right away so other Awake and Start code can reach
		// PopupManager.Instance before setup runs.
		MonoBehaviourSingleton<PopupManager>.Instance = this;
	}

    #endregion

    #region PUBLIC_INTERFACE
	
	/// <summary>
	/// Setup of popup manager and the popups it owns.
	/// </summary>
    public void setup() {
        add_listeners();
		// Reads the current mute flags as the baseline that a cancelled redirect restores.
		m_is_music_mute = MonoBehaviourSingleton<SoundManager>.Instance.MuteMusic;
        m_is_sfx_mute = MonoBehaviourSingleton<SoundManager>.Instance.MuteSFX;
        
        // Add callback to be able to know when popup manager starts show animation
        PopupBase.register_on_show(on_popup_show_start);
    }
    
    /// <summary>
    /// Gets the popup instance associated with the specified type. This will instantiate the popup if necessary.
    /// </summary>
    /// <returns>The popup instance.</returns>
    public T get<T>() where T : PopupBase {
        PopupBase popup = null;
        // A popup is created on first request only and then kept in m_popups; a prefab that fails
        // to load returns null and is not cached.
        if (!m_popups.TryGetValue(typeof(T), out popup)) {
            popup = instantiate_popup<T>();
        }
        return popup as T;
    }

    /// <summary>
    /// Gets a popup instance of the specified type if it is an active part of the popup navigation stack.
    /// </summary>
    /// <returns>The visible popup.</returns>
    public T get_active<T>() where T : PopupBase {
        for (int i = 0, imax = m_popup_stack.Count; i < imax; i++) {
            PopupBase popup = m_popup_stack[i];
            // The type must match exactly, so a subclass of T is not found. Tombstoned popups on
            // the stack do not count.
            if (popup.IsShowing && popup.GetType() == typeof(T)) {
                return popup as T;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Gets a tooltip anchor for the specified placement from the top-level stack popup if it complies with this tooltip.
    /// This is the method that the TooltipManager uses since the top-most popup is the only active/visible popup.
    /// </summary>
    public TooltipAnchor get_tooltip_anchor(TooltipPlacement placement) {
        return (m_popup_stack.Count > 0) ? m_popup_stack[m_popup_stack.Count - 1].get_tooltip_anchor(placement) : null;
    }
    
    /// <summary>
    /// Determines whether or not the specified popup type is an active part of the popup navigation stack.
    /// </summary>
    public bool is_active<T>() where T : PopupBase {
        return get_active<T>() != null;
    }
    
    /// <summary>
    /// Dismisses the specified popup type only if it is an active part of the popup navigation stack.
    /// </summary>
    public void dismiss_if_active<T>() where T : PopupBase {
        if (is_active<T>()) {
            // get<T> returns the cached instance here, because is_active proved it is already on
            // the stack.
            get<T>().dismiss();
        }
    }
    
    /// <summary>
    /// Determines whether or not any popups are currently open.
    /// </summary>
    public bool is_any_active(bool include_tombstone = false) {
        for (int i = 0, imax = m_popup_stack.Count; i < imax; i++) {
            PopupBase popup = m_popup_stack[i];
            if (popup.IsShowing) {
                return true;
            } else if (include_tombstone && popup.IsTombstoned) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Returns the top popup on the pop stack for debug uses only.
    /// </summary>
    public PopupBase debug_get_top_popup() {
        // Release builds always get null, even when popups are open.
        if (!Debug.isDebugBuild || m_popup_stack.Count == 0) {
        	return null;
        }
        return m_popup_stack[m_popup_stack.Count - 1];
    }
	
	/// <summary>
	/// Attempts to alter the input of the topmost popup on the stack. Returns true if there some input to toggle.
	/// </summary>
	public bool toggle_input_top_popup(MonoBehaviour requester, bool enable) {
		if (m_popup_stack.Count > 0) {
			PopupBase popup = m_popup_stack[m_popup_stack.Count - 1];
			if (enable) {
				popup.enable_input(requester);
			} else {
				popup.disable_input(requester);
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Returns whether or not the act of closing the topmost popup will prompt the game to pull the currency_soft currency and update the HUD.
	/// Not all popups pull this currency when the popup is shown/hidden. In general, it has only been settop for purchase/reward popups.
	/// </summary>
	public bool is_currency_soft_requested() {
		// Null on an empty stack, so the null check covers "no popup open".
		PopupBase popup = m_popup_stack.last();
		if (popup == null || !popup.PullCurrencySoft) {
			return false;
		}
		return popup.PullCurrencySoft;
	}
	
	/// <summary>
	/// Returns whether or not the act of closing the topmost popup will prompt the game to pull the currency_premium currency and update the HUD.
	/// Not all popups pull this currency when the popup is shown/hidden. In general, it has only been settop for purchase/reward popups.
	/// </summary>
	public bool is_currency_premium_requested() {
		PopupBase popup = m_popup_stack.last();
		if (popup == null || !popup.PullCurrencyPremium) {
			return false;
		}
		return popup.PullCurrencyPremium;
	}
	
	/// <summary>
	/// Returns whether or not the act of closing the topmost popup will prompt the game to pull the players XP and update the HUD.
	/// Not all popups pull xp values when the popup is shown/hidden. In general, it has only been settop for purchase/reward popups.
	/// </summary>
	public bool is_xp_requested() {
		PopupBase popup = m_popup_stack.last();
		if (popup == null || !popup.PullXP) {
			return false;
		}
		return popup.PullXP;
	}

    /// <summary>
    /// This method is used to initiate sending the player to a web place to earn rewards, including the Video Provider and the Offer Wall. Inital setup validity and transition, replacing the current popup with a placeholder comes from this method.
    /// </summary>
    public void web_redirect(UIBase requester, WebRedirectDestination destination, WebRedirectSource source) {
        // A second request during an ad is ignored and leaves the current requester in place.
        if (AdSystem.IsBusy) {
            return;
        }
        m_web_redirect_requester = requester;
		Main.LastWebRedirectDestination = destination;
		Main.LastWebRedirectSource = source;
		switch (destination) {
		case WebRedirectDestination.OfferWall:      prep_for_web_redirect(show_offer_wall);     break;
		case WebRedirectDestination.VideoProvider:  prep_for_web_redirect(show_video_provider); break;
		// An unknown destination clears the requester so pending popups are not blocked forever.
		default: m_web_redirect_requester = null; break;
		}
    }
    
    /// <summary>
    /// Attempts to show any queued popups that haven't shown due to a blocking condition such as a tutorial or an error.
    /// </summary>
    public void show_pending_popups() {
    	
    	// Don't show any popups while initializing the game.
    	if (!Main.IsGameInitialized) {
    		// Each early return below leaves the Pending flags untouched, so the popup is tried
    		// again on the next trigger.
    		return;
    	}
    	
    	// Never show popups while in battle.
    	if (Main.BattleManager.IsInBattle) {
    		return;
    	}
    	
    	// If we're currently in the process of validating a purchase, delay the popups that may be requested by this condition.
    	if (m_web_redirect_requester != null) {
    		// Set for the whole redirect, from prep until inform_web_redirect_requester clears it.
    		return;
    	}
    	
		// IMPORTANT: The order in which we show pending popups is important.
		// For example: if both a PopupRejoinGame and PopupNoInternet ar pending, if we don't have internet we can't do that popup so we check to see if we have internet first.
    	
    	// If a popup was requested to show and we have no internet show the connection popup instead.
		if (PopupNoInternet.show_if_pending()) {
			// Only one popup is shown per call; the next one is shown when this one is dismissed
			// and the stack becomes empty.
			return;
		}
        
        // Don't show popups while helix has control of the device.
		if (PopupProcessing.show_if_pending()) {
			return;
		}

		// Show the purchase failed popup before the purchase successful.
		if (PopupPurchaseFailed.show_if_pending()) {
			return;
		}

		// Show the purchase successful confirmation popup after showing the purchase failed popup.
		if (PopupPurchaseSuccessful.show_if_pending()) {
			return;
		}

		// Show the "Missed Rewards" popup before the "Claim Rewards" popup.
		if (PopupRejoinGame.show_if_pending()) {
			return;
		}
		
		// Show the "Premium Currency Subscription Rewards" popup that prompts the player to claim their daily premium currency subscription rewards.
		if (PopupCurrencyPremiumSubscriptionCollect.show_if_pending()) {
			return;
		}
        
        // Show the Currency Premium Notification Reward popup.
        if (PopupNotificationRewardCurrencyPremium.show_if_pending()) {
            return;
        }

		// Show the Currency Premium Sale popup after other currency receiving popups.
		if (PopupCurrencyPremiumSale.show_if_pending()) {
			return;
		}

		// The Video Not Ready popup transitions from video playing to notifying the player, so we want to make sure it highest priority.
		if (PopupVideoNotReady.show_if_pending()) {
			return;
		}

		// Show reward popup after showing vip popup and purchase popups.
		if (PopupReward.show_if_pending()) {
			return;
		}
        
        // Show the Not Enough Currency popup before the incentivized video popups for users to use to fill their cost deficit.
        if (PopupNotEnoughCurrency.show_if_pending()) {
        	return;
        }

		// Show after the reward was granted.
		if (PopupCurrencyPremiumRewards.show_if_pending()) {
			return;
		}

		// Show after the reward has been claimed.
		if (PopupVideoIncent.show_if_pending()) {
			return;
		}

		// Show after video incent to not block reward flow.
		if (PopupVideoVIP.show_if_pending()) {
			return;
		}
		
		// Requested by server data updates.
		if (PopupProductCoupon.show_if_pending()) {
			return;
		}
		
		// Share to Facebook as the last thing to show after all other possible rewards have been earned or view and responded to by the player.
		PopupFacebookShare.show_if_pending();
    }
    
    /// <summary>
    /// Navigate backwards up the popup navigation tree, if applicable.
    /// </summary>
    public void navigate_backwards() {
        if (m_popup_stack.Count > 0) {
            m_popup_stack[m_popup_stack.Count - 1].navigate_backwards();
        }
    }
    
    /// <summary>
    /// Dismisses all popups that may be open.
    /// </summary>
    public void dismiss_all(System.Action on_complete = null) {
        // Each popup is popped before dismiss, so on_popup_dismiss_listener finds it gone and
        // returns early, without reshowing popups beneath it or starting pending popups.
        while (m_popup_stack.Count > 0) {
            PopupBase popup = m_popup_stack.pop();
            popup.dismiss();
        }

		// Runs once after the whole batch rather than once per popup.
		Main.collect_garbage();

        if (on_complete != null) {
            on_complete();
        }
    }

    #endregion

    #region PUBLIC_PRIVATE_METHODS

	/// <summary>
	/// Tells the requester that the user was successful in claiming a choosen amount of offer points.
	/// </summary>
    private bool inform_web_redirect_requester(int points = 0) {
		// The timeout is stopped first so the spinner, fade and mute state reset even when no
		// requester is waiting.
		stop_web_redirect_timeout();
        if (m_web_redirect_requester == null) {
            return false;
        }
        // The requester is cleared only after its callback has run, so show_pending_popups stays
        // blocked during that callback.
        bool result = m_web_redirect_requester.on_web_redirect_complete(points);
        m_web_redirect_requester = null;
        return result;
    }
    
    /// <summary>
    /// Stop the timeout before an error notification would appear.
    /// </summary>
    private void stop_web_redirect_timeout() {
        MonoBehaviourSingleton<SoundManager>.Instance.MuteMusic = m_is_music_mute;
        MonoBehaviourSingleton<SoundManager>.Instance.MuteSFX = m_is_sfx_mute;
        MonoBehaviourSingleton<UIManager>.Instance.disable_faded_background(this, FadedBackgroundType._2D);
        NGUITools.SetActive(m_loading_spinner, false);
        if (m_web_redirect_coroutine != null) {
            StopCoroutine(m_web_redirect_coroutine);
        }
        m_web_redirect_coroutine = null;
        // Resets the video start to the sentinel so a later resume does not fabricate a video
        // reward.
        m_video_time_start = 1e+308;
    }
    
    /// <summary>
    /// Replaces the current popup with a loading screen and creates a timeout before an error notification would appear.
    /// </summary>
    private void prep_for_web_redirect(System.Action on_success) {
        // Dismissing clears the screen for the fade; any earlier timeout is stopped before the new
        // one starts.
        dismiss_all();
        stop_web_redirect_timeout();
        if (!NetworkStateManager.isConnected) {
            // No ad starts on this offline path, so the requester is cleared to keep pending
            // popups from being blocked.
            m_web_redirect_requester = null;
            PopupManager.Instance.get<PopupNoInternet>().show();
            return;
        }
        // The mute flags are captured again here because the player may have changed them since
        // setup.
        m_is_music_mute = MonoBehaviourSingleton<SoundManager>.Instance.MuteMusic;
        m_is_sfx_mute = MonoBehaviourSingleton<SoundManager>.Instance.MuteSFX;
        MonoBehaviourSingleton<UIManager>.Instance.enable_faded_background(this, FadedBackgroundType._2D);
        // The coroutine is started before on_success so the spinner is visible while the ad SDK
        // opens.
        m_web_redirect_coroutine = StartCoroutine(web_redirect_timeout_coroutine());
        on_success();
    }

    /// <summary>
    /// Error notification coroutine that is called after a timeout to show an error popup if the user hasn't yet been redirected back into the game after a video or offer wall redirect.
    /// </summary>
    private System.Collections.IEnumerator web_redirect_timeout_coroutine() {
        NGUITools.SetActive(m_loading_spinner, true);
        float timeout = m_web_redirect_timeout;
        // The loop ends early when a callback clears the requester, which marks the redirect as
        // handled.
        while (timeout > 0f && m_web_redirect_requester != null) {
            yield return null;
            timeout -= Time.deltaTime;
        }
        NGUITools.SetActive(m_loading_spinner, false);
        // Only a still-unanswered video gets the not-ready popup; an offer wall times out
        // silently.
        if (m_web_redirect_requester != null && Main.LastWebRedirectDestination == WebRedirectDestination.VideoProvider) {
            PopupManager.Instance.get<PopupVideoNotReady>().show();
            m_web_redirect_requester = null;
        }
        MonoBehaviourSingleton<UIManager>.Instance.disable_faded_background(this, FadedBackgroundType._2D);
		MonoBehaviourSingleton<SoundManager>.Instance.MuteMusic = m_is_music_mute;
		MonoBehaviourSingleton<SoundManager>.Instance.MuteSFX = m_is_sfx_mute;
        // The not-ready popup just shown counts as active, so pending popups wait until it is
        // dismissed.
        if (is_any_active()) {
        	yield break;
        }
        show_pending_popups();
    }

    /// <summary>
    /// Shows Tapjoy's Native OfferWall.
    /// </summary>
    private void show_offer_wall() {
		//Tapjoy the offerwall callback was not working reliable. Fix is to set a flag to assume a reward was set.
		PopupCurrencyPremiumRewards.Pending = true;

		// Suppress Tapjoy notices while the Offer Wall is shown.
		MonoBehaviourSingleton<NoticeManager>.Instance.IsOfferWallSuppressed = true;
		
		// In the editor a confirmation popup stands in for the SDK, and its answer arrives through
		// the editor_on_popup_confirmation listeners.
		if (Application.isEditor) {
			GameHelper.wait_to_call(this, () => {
				get<PopupConfirmation>().show("Offer Wall", "Did you complete\nan offer?");
			}, 1f);
			return;
		}
		AdSystem.show_incentivized("offer_wall");
    }
    
    /// <summary>
    /// Shows the incentivized video.
    /// </summary>
    private void show_video_provider() {
        // The real-time start lets on_application_resume_listener tell whether at least 20 seconds
        // of video have passed.
        m_video_time_start = Time.realtimeSinceStartup;
		
		if (Application.isEditor) {
			GameHelper.wait_to_call(this, () => {
				get<PopupConfirmation>().show("Video Ad", "Did you watch\nthe video ad?");
			}, 1f);
			return;
		}
		AdSystem.show_incentivized("default_video");
    }

	#endregion

    #region PRIVATE_METHODS

	/// <summary>
	/// Instantiates the popup by the specified type and returns it.
	/// </summary>
    private T instantiate_popup<T>() where T : PopupBase {
        PopupBase popup = UIPrefabReferences.instantiate<T>(true);
        if (popup == null) {
            return null;
        }
        // The popup is parented and cached only after the null check, so a failed load leaves no
        // entry.
        m_popups_root.add_child(popup.transform);
        m_popups[typeof(T)] = popup;
        return popup as T;
    }
    
    /// <summary>
    /// Adds all the listeners.
    /// </summary>
    private void add_listeners() {
        // The listeners are added with no matching removal, so calling setup twice makes every
        // handler run twice.
        AdSystem.OnIncentivizedFailedEvent += on_incentivized_display_failed_listener;
        AdSystem.OnIncentivizedDismissedEvent += on_incentivized_dismissed_listener;
        AdSystem.OnRewardGrantedEvent += on_incentivized_reward_granted_listener;
        AdSystem.OnRewardFailedToGrantEvent += on_incentivized_reward_failed_listener;
		GameNotificationManager.on_game_notification_processed_event += on_game_notification_processed_listener;
		IAPHelper.on_purchase_initiated_event += on_purchase_initiated_listener;
		IAPHelper.on_purchase_successful_event += on_purchase_successful_listener;
		IAPReceiptManager.on_receipt_validated_event += on_receipt_validated_listener;
		IAPReceiptManager.on_receipt_invalidated_event += on_receipt_invalidated_listener;
		Main.on_server_data_shutdown_event += on_server_data_shutdown_listener;
        NetworkStateManager.OnConnectedEvent += on_networkd_connected_listener;
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
		PopupConfirmation.editor_on_popup_confirmation_confirm_event += editor_on_popup_confirmation_confirm_listener;
		PopupConfirmation.editor_on_popup_confirmation_decline_event += editor_on_popup_confirmation_decline_listener;
		ProductManager.on_receipt_consume_succeeded_event += on_receipt_consume_succeeded_listener;
		ProductManager.on_receipt_consume_failed_event += on_receipt_consume_failed_listener;
		ProductCoupon.on_product_coupon_start_event += on_product_coupon_start_listener;
        SaveSystem.on_load_game_state_started_event += on_load_game_state_started_listener;
        SaveSystem.on_load_game_state_finished_event += on_load_game_state_finished_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
        SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
        ToastBase.on_dismiss_tweens_finished_event += on_toast_dismiss_tweens_finished_listener;
        TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
    }
    
    /// <summary>
    /// Callback for when a popup starts to show.
    /// Used to keep track of the order in which popups where shown to make navigate backwards work.
    /// </summary>
    private void on_popup_show_start(PopupBase popup) {
        // Covering a different popup tombstones it. Reshowing the popup that is already on top
        // does not tombstone it.
        if (m_popup_stack.Count > 0 && m_popup_stack.last() != popup) {
            m_popup_stack.last().tombstone(this);
        }
        // A popup already lower in the stack moves to the top instead of appearing twice.
        if (m_popup_stack.Contains(popup)) {
            m_popup_stack.Remove(popup);
        }
        m_popup_stack.Add(popup);
    }

    /// <summary>
    /// Callback for whenever a popup is dismissed by this script or outside it.
    /// </summary>
    private void on_popup_dismiss_listener(PopupBase popup) {
        
        // Avoid issues were dismissed event was fired twice
        if(m_popup_stack.Contains(popup))
            m_popup_stack.Remove(popup);
        else
            return;
        
        if (m_popup_stack.Count > 0) {
            // show is called again because the popup below was tombstoned when this one covered
            // it.
            m_popup_stack.last().show(); // Tombstoned popup, so force a show.
        }
        else {
			show_pending_popups(); // Nothing remaining on the stack, so show any desired popups.
        }

		Main.collect_garbage();
    }
    
    /// <summary>
    /// Callback that gets fired after a save action has finished.
    /// </summary>
    private void on_load_game_state_finished_listener(bool success) {
        if (success) {
            return; // Game state loaded successfully.
        }
        get<PopupGenericMessage>().show(Localization.Get("TITLE_ERROR"), Localization.Get("PHRASE_COULD_NOT_CONNECT"), Localization.Get("LABEL_RETRY"), () => {
            // The retry is delayed 0.1 seconds so the message popup finishes dismissing before the
            // load starts over.
            GameHelper.wait_to_call(this, SaveSystem.load_game_state, 0.1f);
        });
    }
    
    /// <summary>
    /// Callback that gets fired when a save action is started.
    /// </summary>
    private void on_load_game_state_started_listener() {
        // Popups and reward flags from the previous game state are discarded before the new state
        // loads.
        dismiss_all();
        PopupCurrencyPremiumRewards.Pending = false;
        PopupFacebookShare.PendingOptions = new PopupFacebookShare.Options();
    }
	
	/// <summary>
	/// Callback for when the product coupon has been set. Notify the popup to show.
	/// </summary>
	private void on_product_coupon_start_listener() {
		PopupProductCoupon.Pending = true;
	}
    
    /// <summary>
    /// Callback for when a save operation has been initiated. Includes going back into the game after a recoverable error, or changing accounts.
    /// </summary>
    private void on_cloud_save_load_begin_listener() {
        dismiss_all();
        PopupCurrencyPremiumRewards.Pending = false;
        PopupFacebookShare.PendingOptions = new PopupFacebookShare.Options();
        PopupNotEnoughCurrency.Pending = false;
        PopupReward.Pending = false;
        PopupVideoIncent.Pending = false;
        PopupVideoNotReady.Pending = false;
        PopupVideoVIP.Pending = false;
    }
    
    /// <summary>
    /// Callback for when a toast dismissal has finished. Show any popups as appropriate.
    /// This should not be called often.
    /// </summary>
    private void on_toast_dismiss_tweens_finished_listener(ToastBase toast) {
        show_pending_popups();
    }
    
    /// <summary>
    /// Callback for when any screen is shown. Show any popups as appropriate.
    /// This should not be called often.
    /// </summary>
    private void on_screen_show_listener(ScreenBase screen) {
        show_pending_popups();
    }

    /// <summary>
    /// Callback for when a tutorial is manually dismissed. I.e.: the user taps the OK/Dismiss button.
    /// </summary>	
    private void on_tutorial_dismiss_listener(TutorialBase tutorial) {
		if (tutorial is TutorialBattleBase) {
	        show_pending_popups();
		}
    }
    
    /// <summary>
    /// Creates a video reward.
    /// Cached code in case it's needed in case we run into rare issues with partners.
    /// </summary>
    private void create_video_reward() {
        // The requester is already null once a real reward callback has run, which keeps this from
        // granting twice.
        if (m_web_redirect_requester == null) {
            return; // Already created reward.
        }
        // Grants a fixed amount of 1 to the requester.
        RewardInfo reward = new RewardInfo("RandomVideoProvider", "default_video", null, false, 1, null, null);
        on_incentivized_reward_granted_listener(ref reward);
    }

    /// <summary>
    /// Callback for when the game's application resumes (unpause, crash recovery).
    /// </summary>
    private void on_application_resume_listener(bool is_new_session_on_return) {
        // A resume more than 20 seconds after the video started, with no callback yet, is treated
        // as watched. The reward is created 2 seconds later, so a late SDK callback can win.
        if (m_web_redirect_requester != null && Main.LastWebRedirectDestination == WebRedirectDestination.VideoProvider && Time.realtimeSinceStartup - m_video_time_start > 20f) {
			GameHelper.wait_to_call(this, create_video_reward, 2f);
        }
        if (is_new_session_on_return) {
			show_pending_popups();
        }
    }
	
	/// <summary>
	/// Callback for when the game finishes processing a GameNotification.
	/// </summary>
	private void on_game_notification_processed_listener(GameNotificationBase notification) {
        if (notification is GameNotificationCurrencyPremiumSubscriptionExpired
        || notification is GameNotificationCurrencyPremiumSubscriptionExpiringA
        || notification is GameNotificationCurrencyPremiumSubscriptionExpiringB
        || notification is GameNotificationCurrencyPremiumSubscriptionReady) {
            PopupCurrencyPremiumSubscriptionCollect.Pending = true;
            PopupCurrencyPremiumSubscriptionCollect.PendingSource = UIShowSource.GameNotification;
        }
	}
    
    private void on_login_listener() {
        // Generally we should flag for the CPS Sale popup as NOT VIEWED.
        if (!IAPHelper.IsSaleActive) {
            SaveSystem.set_bool(SAVE_KEY_POPUP_SALE_CURRENCY_PREMIUM_VIEWED, false);
        }
        show_pending_popups(); // Catch anything we forgot to show after a login operation.
    }
    
	/// <summary>
	/// Callback for when video reward has been received successfully.
	/// </summary>
    private void on_incentivized_reward_granted_listener(ref RewardInfo info) {		
        // A zero or negative amount goes through the failure path instead, so the requester gets
        // no points.
        if (info.m_reward_amount <= 0) {
            RewardInfo default_reward = new RewardInfo(info.m_provider_name, info.m_placement_alias, info.m_placement_id, info.m_is_offerwall, 0, "Reward was 0");
            on_incentivized_reward_failed_listener(ref default_reward);
            return; // Don't issue a reward to the game.
        }
        int cents = info.m_reward_amount;
        // Despite the local name, the SDK amount is passed through unchanged.
        inform_web_redirect_requester(cents);
        show_pending_popups();
    }

    /// <summary>
    /// Callback for when an incentivized video didn't display due to some condition.
    /// </summary>
    private void on_incentivized_display_failed_listener(string placement_alias, string placement_id) {
        // A true result means the requester handled the failure itself, so the not-ready popup is
        // skipped.
        if (inform_web_redirect_requester()) {
            return;
        }
		if(Main.LastWebRedirectDestination == WebRedirectDestination.VideoProvider) {
			PopupVideoNotReady.Pending = true;
		}
        show_pending_popups();
    }
	
	/// <summary>
	/// Callback for when the user dismisses the incentivized video prior to it finishing.
	/// </summary>
	private void on_incentivized_dismissed_listener(string placement_alias, string placement_id) {
		// Only the spinner and fade are cleared; the requester stays set until a reward or failure
		// callback arrives.
		stop_web_redirect_timeout();
	}
    
    /// <summary>
    /// Callback for when incentivized video didn't get to play.
    /// </summary>
    private void on_incentivized_reward_failed_listener(ref RewardInfo info) {
        if (inform_web_redirect_requester()) {
            return;
        }
		if(Main.LastWebRedirectDestination == WebRedirectDestination.VideoProvider) {
			PopupVideoNotReady.Pending = true;
		}
        show_pending_popups();
    }
    
    /// <summary>
    /// Callback for when the app's network state changes.
    /// </summary>
    private void on_networkd_connected_listener(bool is_connected) {
        // Reconnecting clears the flag, so a stale no-internet popup is not shown.
        PopupNoInternet.Pending = !is_connected;
        show_pending_popups();
    }
    
    /// <summary>
    /// Callback for when a purchase is started.
    /// </summary>
    private void on_purchase_initiated_listener(string sku) {
        show_pending_popups();
    }
    
    /// <summary>
    /// Callback for when a purchase seems to be successsful.
    /// </summary>
    private void on_purchase_successful_listener(IAPOffer offer) {
        show_pending_popups();
    }
    
    /// <summary>
    /// Callback for when a receipt has been validated.
    /// </summary>
    private void on_receipt_validated_listener(IAPReceipt receipt, IAPOffer offer) {
        show_pending_popups();
    }
    
    /// <summary>
    /// Callback for when a receipt is invalidated.
    /// </summary>
    private void on_receipt_invalidated_listener(IAPReceipt receipt) {
    	// The user will try to restart successful purchases that failed in the past
        PopupPurchaseFailed.add_pending_bad_receipt(receipt);
        show_pending_popups();
    }
    
    /// <summary>
    /// Callback for when a receipt has been consumed.
    /// </summary>
    private void on_receipt_consume_succeeded_listener(IAPReceipt receipt) {
        ProductIAP product = MonoBehaviourSingleton<ProductManager>.Instance.get_product_from_receipt(receipt);
        if (product is ProductIAPCurrencyPremium) {
            PopupPurchaseSuccessful.Pending = product as ProductIAPCurrencyPremium;
            // A success popup that is already open picks up the new value without waiting for it
            // to close.
            if (!is_active<PopupPurchaseSuccessful>()) { // Don't wait for an OK button press, since we want the user to claim rewards asap.
                show_pending_popups();
            }
        }
    }
    
    /// <summary>
    /// Callback for when the server goes to maintenance or otherwise changes (probably never happens in a release setting).
    /// </summary>
    private void on_server_data_shutdown_listener() {
        dismiss_all();
    }
    
    /// <summary>
    /// Callback for when a receipt fails to be consumed.
    /// </summary>
    private void on_receipt_consume_failed_listener(IAPReceipt receipt) {
    	// The user will try to restart successful purchases that failed in the past
        PopupPurchaseFailed.add_pending_bad_receipt(receipt);
        show_pending_popups();
    }

	/// <summary>
	/// Editor only callback for when we confirm an editor only popup.
	/// </summary>
	private void editor_on_popup_confirmation_confirm_listener(string title, string message) {
		if (m_web_redirect_requester == null) {
			return;
		}
		// These strings must match those in show_offer_wall and show_video_provider exactly.
		if (title == "Offer Wall" && message == "Did you complete\nan offer?") {
			RewardInfo reward = new RewardInfo("Tapjoy", "offer_wall", null, true, 1, null);
			on_incentivized_reward_granted_listener(ref reward);
			show_pending_popups();
		}
		else if (title == "Video Ad" && message == "Did you watch\nthe video ad?") {
			RewardInfo reward = new RewardInfo("RandomVideoProvider", "default_video", null, false, 1, null);
			on_incentivized_reward_granted_listener(ref reward);
		}
	}
	
	/// <summary>
	/// Editor only callback for when we decline an editor only popup.
	/// </summary>
	private void editor_on_popup_confirmation_decline_listener(string title, string message) {
		if (m_web_redirect_requester == null) {
			return;
		}
		if (title == "Offer Wall" && message == "Did you complete\nan offer?") {
			RewardInfo reward = new RewardInfo("Tapjoy", "offer_wall", null, true, 0, "debug user decline");
			on_incentivized_reward_failed_listener(ref reward);
			show_pending_popups();
		}
		else if (title == "Video Ad" && message == "Did you watch\nthe video ad?") {
			RewardInfo reward = new RewardInfo("RandomVideoProvider", "default_video", null, false, 0, "debug user decline");
			on_incentivized_reward_failed_listener(ref reward);
		}
	}

    #endregion

}
