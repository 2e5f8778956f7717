/*
 * Base class for UI views that runs their show, dismiss and tombstone lifecycle, a shared input
 * lock, and an optional countdown label. show sets IsShowing, activates the object, optionally
 * pauses the world, records show times per category and concrete type, then calls on_show_start.
 * on_show_start subscribes listeners, plays sound, music and show tweens, and calls
 * on_show_complete a frame later. dismiss records dismiss times and schedules on_dismiss_complete,
 * which resets everything through revert_states and deactivates the object. Input stays locked
 * while any requesting GameObject is listed in m_disable_input_requests, and Awake must run first
 * to collect the child buttons and tooltip anchors.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class UIBase : MonoBehaviour
{
	#region static
	
	/// <summary>
	/// Static maps from a type to the Time.time of its latest dismiss or show, shared by all
	/// instances. show and dismiss write keys for the concrete type, for UIBase, and for PopupBase,
	/// ScreenBase or TutorialBase when the instance derives from one of them.
	/// </summary>
	private static Dictionary<Type,float> s_time_dismiss = new Dictionary<Type, float>();
	private static Dictionary<Type,float> s_time_show = new Dictionary<Type, float>();

	/// <summary>
	/// Returns the time stored under exactly typeof(T), or 0 if nothing was recorded. For example,
	/// get_time_show&lt;PopupBase&gt;() gives the latest show of any popup, while an intermediate
	/// base class is never a key.
	/// </summary>
	public static float get_time_show<T>() where T : UIBase
	{
		float last_active_time = 0f;
		s_time_show.TryGetValue(typeof(T), out last_active_time);
		return last_active_time;
	}
	
	public static float get_time_dismiss<T>() where T : UIBase
	{
		float last_inactive_time = 0f;
		s_time_dismiss.TryGetValue(typeof(T), out last_inactive_time);
		return last_inactive_time;
	}
	
	#endregion
	
	#region events
	
	public static event Action<UIBase> on_feedback_click_event = null;
	public static event Action<UIBase> on_offer_wall_clicked_event = null;
	
	#endregion
	
	#region properties
	
	/// <summary>
	/// Set by try_post_to_feed when connected and cleared by post_to_feed once it gets three
	/// non-empty strings; the feed login listener acts only while it is set.
	/// </summary>
	public bool IsFacebookPostPending { get; private set; }
	public bool IsShowing { get; private set; }
	/// <summary>
	/// Set by tombstone, which hides the view without dismissing it. While it is set, dismiss still
	/// runs, and show(Untracked) keeps the earlier ShowSource.
	/// </summary>
	public bool IsTombstoned { get; private set; }
	public UIShowSource ShowSource { get; private set; }
	
	private string m_class_name = null;
	public string ClassName
	{
		get
		{
			// Cached on first read, so GetType().ToString() runs once per instance.
			if (m_class_name == null)
			{
				m_class_name = GetType().ToString();
			}
			return m_class_name;
		}
	}
	
	[SerializeField] 
	protected bool m_pull_currency_premium = false;
	public bool PullCurrencyPremium { get { return m_pull_currency_premium; } }
	
	[SerializeField] 
	protected bool m_pull_currency_soft = false;
	public bool PullCurrencySoft { get { return m_pull_currency_soft; } }
	
	[SerializeField] 
	protected bool m_pull_xp = false;
	public bool PullXP { get { return m_pull_xp; } }
	
	/// <summary>
	/// Validates first so destroyed or inactive requesters stop counting; a view that isn't showing
	/// always reports input as disabled.
	/// </summary>
	public bool InputDisabled
	{
		get
		{
			validate_disable_input_requests();
			return (m_disable_input_requests.Count > 0) || !IsShowing;
		}
	}
	
	public Transform TransformDismiss { get { return m_transform_dismiss; } }
	
	#endregion
	
	#region members

	[SerializeField] protected UILabel m_label_timer = null;

	[SerializeField] private bool m_pauses_world = false;

	[SerializeField] protected bool m_timer_numeric_only = false;
	[SerializeField] protected bool m_timer_hide_on_complete = false;

	[SerializeField] protected Transform m_transform_dismiss = null;

	[SerializeField] protected PlaySoundData m_play_sound_data = null;
	[SerializeField] protected PlayMusicData m_play_music_data = null;
	[SerializeField] protected UITweener[] m_show_tweens = null;

	private UIButton[] m_buttons = null;
	/// <summary>
	/// Requesters currently locking input; each GameObject is listed at most once. This same list
	/// object is handed to every button while locked, so the buttons see its live contents.
	/// </summary>
	protected List<GameObject> m_disable_input_requests = new List<GameObject>();

	/// <summary>
	/// Set by dismiss and cleared by revert_states. While it is set, show returns early, and a
	/// redundant dismiss does not reset the view a second time.
	/// </summary>
	private bool m_dismiss_in_progress = false;

	protected ParticleSystem[] m_particle_systems = null;

	/// <summary>
	/// Remaining countdown seconds, filled in by subclasses through fetch_seconds; timer_coroutine
	/// loops while the value is above zero.
	/// </summary>
	protected double m_seconds = 0;
	private Coroutine m_coroutine_timer = null;
	protected string m_text_timer_previous = null;
	protected Transform m_transform_timer = null;
	private Dictionary<TooltipPlacement, TooltipAnchor> m_tooltip_anchors = null;

	protected WidgetPopupTextLocked m_widget_unavailable_info = null;
	
	#endregion
	
	#region methods
	
	public void on_feedback_click()
	{
		if (!NetworkStateManager.isConnected)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show();
		}
		else
		{
			if (PopupSendFeedback.IsAvailable)
			{
				MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSendFeedback>().show();
			}
			else
			{
				MonoBehaviourSingleton<UIManager>.Instance.open_url("mailto:support@studio.example?subject=ClashTactics&body=Support");
			}
		}
		// Raised whichever branch ran, including when offline.
		if (on_feedback_click_event != null)
		{
			on_feedback_click_event(this);
		}
	}

	public virtual void on_game_social_click()
	{
		if (!NetworkStateManager.isConnected)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(
				Localization.Get("TITLE_ERROR"),
				Localization.Get("ERROR_NO_INTERNET"));
		}
		else if (GameSocialManager.IsLoggedIn)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGameSocial>().show();
		}
		else
		{
			// Both outcomes are subscribed before login, and each listener removes both handlers,
			// so a later login does not reach this view again.
			GameSocialManager.on_login_complete_event += on_game_social_login_complete_listener;
			GameSocialManager.on_login_failed_event += on_game_social_login_failed_listener;
			disable_input(this);
			GameSocialManager.login(true);
		}
		// Runs in every branch: 20 seconds later this view's own lock is released, including when
		// login never reports back. If no such lock is held, enable_input only prunes dead
		// requesters.
		GameHelper.wait_to_call(this, delegate() { enable_input(this); }, 20f);
	}

	public void on_facebook_connect_click()
	{
		if (!NetworkStateManager.isConnected)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show();
		}
	}

	public void on_facebook_inbox_click()
	{
		if (!NetworkStateManager.isConnected)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show();
		}
	}

	public void on_facebook_invite_click()
	{
		if (!NetworkStateManager.isConnected)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show();
		}
	}

	public void show_facebook_request(PlayerResourceType player_resource_type)
	{
		if (!NetworkStateManager.isConnected)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show();
		}
	}

	public void show_widget_unavailable_info(Transform anchor, string text, Transform parent = null)
	{
		if (m_widget_unavailable_info != null)
		{
			// Asking again for the same anchor keeps the current widget; a different anchor hides
			// the old widget before a new one is made.
			if (m_widget_unavailable_info.Anchor == anchor)
			{
				return;
			}
			m_widget_unavailable_info.hide();
		}

		if (parent == null)
		{
			parent = anchor;
		}
		
		// The widget is created from a pooled resource under parent, which defaults to the anchor
		// itself.
		m_widget_unavailable_info = ResourceManager.create<WidgetPopupTextLocked>(UIPrefabReferences.fetch_pool_resrouce_id<WidgetPopupTextLocked>(), parent);
		m_widget_unavailable_info.show(anchor, text, on_widget_unavailable_info_hide_complete);
	}

	public void show(UIShowSource source = UIShowSource.Untracked)
	{
		// Ignored while already showing or while a dismiss is still completing, so a view can't be
		// re-shown before on_dismiss_complete.
		if (IsShowing || m_dismiss_in_progress)
		{
			return;
		}

		// A tracked source always replaces ShowSource. For example, a view shown from source X,
		// then tombstoned, and then shown with Untracked keeps X.
		if ((source != UIShowSource.Untracked) || !IsTombstoned)
		{
			ShowSource = source;
		}

		IsShowing = true;
		IsTombstoned = false;

		NGUITools.SetActive(gameObject, true);

		if (m_pauses_world)
		{
			 Main.pause_world(this);
		}

		// Only the first matching category is stamped, checked in this order; UIBase and the
		// concrete type are stamped every time.
		if (this is PopupBase)
		{
			s_time_show[typeof(PopupBase)] = Time.time;
		}
		else if (this is ScreenBase)
		{
			s_time_show[typeof(ScreenBase)] = Time.time;
		}
		else if (this is TutorialBase)
		{
			s_time_show[typeof(TutorialBase)] = Time.time;
		}
		s_time_show[typeof(UIBase)] = Time.time;
		s_time_show[GetType()] = Time.time;

		on_show_start();
	}
	
	public void dismiss()
	{
		// Nothing is showing, yet unless a dismiss is underway the view is still reset and
		// deactivated, for example a view left active in the scene.
		if (!IsShowing && !IsTombstoned)
		{
			if (!m_dismiss_in_progress)
			{
				revert_states();
			}
			return;
		}

		IsShowing = false;
		ShowSource = UIShowSource.Untracked;

		if (m_pauses_world)
		{
			Main.unpause_world(this);
		}

		// Same stamping order as in show.
		if (this is PopupBase)
		{
			s_time_dismiss[typeof(PopupBase)] = Time.time;
		}
		else if (this is ScreenBase)
		{
			s_time_dismiss[typeof(ScreenBase)] = Time.time;
		}
		else if (this is TutorialBase)
		{
			s_time_dismiss[typeof(TutorialBase)] = Time.time;
		}
		s_time_dismiss[typeof(UIBase)] = Time.time;
		s_time_dismiss[GetType()] = Time.time;

		// An open unavailable-info widget goes straight back to the pool instead of waiting for
		// its hide.
		if (m_widget_unavailable_info != null)
		{
			m_widget_unavailable_info.return_to_pool();
			m_widget_unavailable_info = null;
		}

		// Set before on_dismiss_start so that overrides and a repeated dismiss see the dismiss in
		// progress.
		m_dismiss_in_progress = true;
		on_dismiss_start();
	}
	
	/// <summary>
	/// Hides the view without recording a dismiss time or scheduling completion, and only when the
	/// subclass's verify_tombstone_request accepts the requester. revert_states deactivates the
	/// object, but IsTombstoned stays true so a later dismiss still reaches on_dismiss_start.
	/// </summary>
	public void tombstone(MonoBehaviour requester)
	{
		if (!IsShowing)
		{
			return;
		}
		
		if (!verify_tombstone_request(requester))
		{
			return;
		}
		
		IsShowing = false;
		IsTombstoned = true;
		
		if (m_pauses_world)
		{
			Main.unpause_world(this);
		}
		
		remove_listeners();
		revert_states();
	}

	/// <summary>
	/// Returns false and stays open while any live requester locks input; otherwise it dismisses
	/// the view and returns true.
	/// </summary>
	public virtual bool navigate_backwards()
	{
		validate_disable_input_requests();
		if (m_disable_input_requests.Count > 0)
		{
			return false;
		}
		dismiss();
		return true;
	}
	
	public virtual void on_offer_wall_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.web_redirect(this, WebRedirectDestination.OfferWall, WebRedirectSource.FreeCurrencyPremium);
		if (on_offer_wall_clicked_event != null)
		{
			on_offer_wall_clicked_event(this);
		}
	}
	
	public virtual bool on_web_redirect_complete(int points = 0)
	{
		return false;
	}
	
	public void validate_disable_input_requests()
	{
		if (m_disable_input_requests.Count == 0)
		{
			return;
		}
		
		// The null check comes first because the second predicate would throw when it reads
		// activeInHierarchy on a destroyed or null entry.
		m_disable_input_requests.RemoveAll(x => x == null);
		m_disable_input_requests.RemoveAll(x => !x.activeInHierarchy);
		
		// Buttons are restored only when pruning empties the list; a list that was already empty
		// returns early and leaves them as they are.
		if (m_disable_input_requests.Count == 0)
		{
			toggle_all_buttons_available(true);
			toggle_additional_input(true);
		}
	}
	
	/// <summary>
	/// Disables input on this view's own behalf.
	/// </summary>
	public void disable_input()
	{
		disable_input(this);
	}
	
	public void disable_input(MonoBehaviour requester)
	{
		if (requester != null)
		{
			disable_input(requester.gameObject);
		}
	}
	
	public void disable_input(GameObject requester)
	{
		// Ignored while this view's object is inactive or when the requester is already listed, so
		// one enable releases any number of repeated disables from that requester.
		if (requester == null || !gameObject.activeSelf || m_disable_input_requests.Contains(requester))
		{
			return;
		}
		
		m_disable_input_requests.Add(requester);
		
		// Buttons are switched off only by the first request; later requests just join the list.
		if (m_disable_input_requests.Count == 1)
		{
			toggle_all_buttons_available(false);
			toggle_additional_input(false);
		}
	}
	
	public void enable_input()
	{
		enable_input(this);
	}
	
	public void enable_input(MonoBehaviour requester)
	{
		if (requester != null)
		{
			enable_input(requester.gameObject);
		}
		else
		{
			validate_disable_input_requests();
		}
	}
	
	public void enable_input(GameObject requester)
	{
		// A null, unknown or inactive-view call still prunes dead requesters, which unlocks input
		// if the last remaining blocker had been destroyed.
		if (requester == null || !gameObject.activeSelf || !m_disable_input_requests.Contains(requester))
		{
			validate_disable_input_requests();
			return;
		}
		
		m_disable_input_requests.Remove(requester);

		if (m_disable_input_requests.Count == 0)
		{
			toggle_all_buttons_available(true);
			toggle_additional_input(true);
		}
	}
	
	public void enable_input(MonoBehaviour requester, float delay)
	{
		if (requester != null)
		{
			enable_input(requester.gameObject, delay);
		}
		else
		{
			validate_disable_input_requests();
		}
	}
	
	public void enable_input(GameObject requester, float delay)
	{
		// The delayed call is scheduled with the UI manager singleton as owner, not with this
		// view.
		GameHelper.wait_to_call(
			MonoBehaviourSingleton<UIManager>.Instance,
			delegate()
			{
				enable_input(requester);
			},
			delay );
	}
	
	public TooltipAnchor get_tooltip_anchor(TooltipPlacement placement)
	{
		TooltipAnchor anchor = null;
		return m_tooltip_anchors.TryGetValue(placement, out anchor) ? anchor : null;
	}

	/// <summary>
	/// Assigned in Awake as the play condition for both the sound data and the music data.
	/// </summary>
	protected virtual bool can_play_music()
	{
		return IsShowing;
	}
	
	protected virtual void toggle_additional_input(bool available) {}

	protected virtual void on_show_start()
	{
		add_listeners();

		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_data);
		MonoBehaviourSingleton<SoundManager>.Instance.play_music(m_play_music_data);

		// Schedules on_show_tweens_complete 0.01 s after the returned tween's delay plus duration;
		// for example, delay 0.2 and duration 0.3 give 0.51 s.
		UITweener longest_duration_tween = UIHelper.play_tweens(m_show_tweens, true, true);
		if (longest_duration_tween != null)
		{
			GameHelper.wait_to_call(this, on_show_tweens_complete, longest_duration_tween.delay + longest_duration_tween.duration + 0.01f);
		}

		StartCoroutine(wait_for_show_complete_coroutine());
	}

	protected virtual void on_dismiss_start()
	{
		// A tombstoned view is already inactive and its listeners were removed by tombstone, so
		// completion is scheduled with the UI manager as owner.
		if (IsTombstoned)
		{
			GameHelper.wait_to_call(MonoBehaviourSingleton<UIManager>.Instance, on_dismiss_complete, 0f);
		}
		else
		{
			remove_listeners();
			GameHelper.wait_to_call(this, on_dismiss_complete, 0f);
		}
	}

	protected virtual void on_show_complete() {}
	
	protected virtual void on_show_tweens_complete()
	{
		// Resets the local transform of each show tween and broadcasts MarkAsChanged to it and its
		// children; DontRequireReceiver keeps objects without that method from raising errors.
		int tweens_count = m_show_tweens.Length;
		for (int i = 0; i < tweens_count; i++)
		{
			UITweener tween = m_show_tweens[i];
			if (tween == null)
			{
				continue;
			}
			Transform transform = tween.transform;
			GameHelper.reset_locals(transform);
			transform.BroadcastMessage("MarkAsChanged", SendMessageOptions.DontRequireReceiver);
		}
	}

	protected virtual void on_dismiss_complete()
	{
		IsShowing = false;
		IsTombstoned = false;
		revert_states();
	}

	protected virtual IEnumerator wait_for_show_complete_coroutine()
	{
		yield return null;
		on_show_complete();
	}

	/// <summary>
	/// Shared reset used by dismiss completion, tombstone and the idle dismiss. Deactivating the
	/// object stops its coroutines, so the timer handle is only cleared here.
	/// </summary>
	private void revert_states()
	{
		m_seconds = 0;
		m_coroutine_timer = null;
		m_dismiss_in_progress = false;
		m_disable_input_requests.Clear();
		toggle_all_buttons_available(true);
		toggle_additional_input(true);
		NGUITools.SetActive(gameObject, false);
	}
	
	private void toggle_all_buttons_available(bool available)
	{
		int buttons_count = m_buttons.Length;
		for (int i = 0; i < buttons_count; i++)
		{
			UIButton button = m_buttons[i];
			if (available)
			{
				// Restores the availability saved when input was locked, so a button that was
				// already unavailable stays unavailable; a button with no saved value becomes
				// available.
				button.IsAvailable = button.WasAvailable != null ? (bool)button.WasAvailable : available;
				button.WasAvailable = null;
				button.DisableRequests = null;
			}
			else
			{
				// Saves each button's current availability in WasAvailable before forcing it off.
				button.DisableRequests = m_disable_input_requests;
				button.WasAvailable = button.IsAvailable;
				button.IsAvailable = false;
			}
		}
	}
	
	protected void try_post_to_feed()
	{
		if (!NetworkStateManager.isConnected)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show();
			return;
		}

		IsFacebookPostPending = true;
	}

	protected virtual void post_to_feed(string picture_name, string post_name, string description)
	{
		if (String.IsNullOrEmpty(picture_name) || String.IsNullOrEmpty(post_name) || String.IsNullOrEmpty(description))
		{
			return;
		}
		
		IsFacebookPostPending = false;
	}

	protected virtual void on_timer_changed() {}
	protected virtual void on_timer_complete()
	{
		m_seconds = 0;
	}
	protected virtual void fetch_seconds(){}
	
	/// <summary>
	/// Only one countdown runs at a time; start_timer does nothing while a handle is held.
	/// </summary>
	protected void start_timer()
	{
		if (m_coroutine_timer == null)
		{
			m_coroutine_timer = StartCoroutine(timer_coroutine());
		}
	}
	
	protected void stop_timer()
	{
		if (m_coroutine_timer != null)
		{
			StopCoroutine(m_coroutine_timer);
			m_coroutine_timer = null;
		}
	}
	
	private IEnumerator timer_coroutine()
	{
		// fetch_seconds is the subclass hook that must set m_seconds; at zero or below, the label
		// is left untouched and the handle is cleared.
		fetch_seconds();
		if (m_seconds <= 0)
		{
			m_coroutine_timer = null;
			yield break;
		}
		
		NGUITools.SetActive(m_label_timer, true);
		m_transform_timer = m_label_timer.transform;
		while (m_seconds > 0)
		{
			fetch_seconds();
			// previous_text holds the label text from before this tick's write. on_timer_changed
			// therefore fires when the text shown on the previous tick differs from the stored
			// one, which always happens on the first tick because the stored text starts as null.
			string previous_text = m_label_timer.text;
			if (m_timer_numeric_only)
			{
				m_label_timer.text = StringDefinitions.build_timer_numeric_only(m_seconds);
			}
			else
			{
				m_label_timer.text = StringDefinitions.build_timer(m_seconds);
			}

			if(!string.Equals(m_text_timer_previous, previous_text))
			{
				m_text_timer_previous = previous_text;
				on_timer_changed();
			}
			
			yield return UIManager.WAIT_FOR_TIMER;

			// After the wait, a value at or below zero is fetched once more before the loop test,
			// so a subclass can extend the countdown.
			if (m_seconds <= 0)
			{
				fetch_seconds();
			}
		}

		if (m_timer_hide_on_complete)
		{
			NGUITools.SetActive(m_label_timer, false);
		}

		// The handle is cleared before on_timer_complete, so an override can call start_timer
		// again.
		m_coroutine_timer = null;
		on_timer_complete();
	}

	private void on_widget_unavailable_info_hide_complete(WidgetPopupTextLocked widget)
	{
		// Clears the field only if this widget is still the current one; a widget that was
		// replaced is just returned to the pool.
		if (widget == m_widget_unavailable_info)
		{
			m_widget_unavailable_info = null;
		}
		widget.return_to_pool();
	}

	private void on_interstitial_displayed_listener(string provider, string placement_alias)
	{
		// Interstitials from a provider whose name contains this text don't lock input.
		if (provider.Contains("InternalInterstitial"))
		{
			return;
		}
		disable_input(this);
	}
	
	private void on_interstitial_dismissed_listener(string provider, string placement_alias)
	{
		enable_input(this);
	}

	private void on_facebook_login_complete_listener()
	{
		if (!IsFacebookPostPending)
		{
			return;
		}
		
		post_to_feed(string.Empty, string.Empty, string.Empty);
	}

	protected virtual void on_game_social_login_complete_listener()
	{
		enable_input(this);
		GameSocialManager.on_login_complete_event -= on_game_social_login_complete_listener;
		GameSocialManager.on_login_failed_event -= on_game_social_login_failed_listener;
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGameSocial>().show();
	}
	
	protected virtual void on_game_social_login_failed_listener()
	{
		enable_input(this);
		GameSocialManager.on_login_complete_event -= on_game_social_login_complete_listener;
		GameSocialManager.on_login_failed_event -= on_game_social_login_failed_listener;
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(
			Localization.Get("TITLE_ERROR"),
			Localization.Get("ERROR_GOOGLE_PLAY_CANNOT_LOGIN"));
	}

	protected virtual void on_load_game_state_finished_listener(bool success) {}

	/// <summary>
	/// on_show_start adds these handlers; tombstone and a non-tombstoned dismiss remove them.
	/// </summary>
	protected virtual void add_listeners()
	{
		AdSystem.OnInterstitialDismissedEvent += on_interstitial_dismissed_listener;
		AdSystem.OnInterstitialDisplayedEvent += on_interstitial_displayed_listener;
		SaveSystem.on_load_game_state_finished_event += on_load_game_state_finished_listener;
	}

	protected virtual void remove_listeners()
	{
		AdSystem.OnInterstitialDismissedEvent -= on_interstitial_dismissed_listener;
		AdSystem.OnInterstitialDisplayedEvent -= on_interstitial_displayed_listener;
		SaveSystem.on_load_game_state_finished_event -= on_load_game_state_finished_listener;
	}

	protected abstract bool verify_tombstone_request(MonoBehaviour requester);

	/// <summary>
	/// Collects particle systems, buttons and tooltip anchors, including inactive children. It
	/// expects the serialized sound and music data to be assigned, since it sets their conditions
	/// without a null check.
	/// </summary>
	protected virtual void Awake()
	{
		ShowSource = UIShowSource.Untracked;
		m_particle_systems = GetComponentsInChildren<ParticleSystem>(true);
		m_buttons = GetComponentsInChildren<UIButton>(true);

		m_play_sound_data.Condition = can_play_music;
		m_play_music_data.Condition = can_play_music;

		TooltipAnchor[] anchors = GetComponentsInChildren<TooltipAnchor>(true);
		m_tooltip_anchors = new Dictionary<TooltipPlacement, TooltipAnchor>(anchors.Length);
		for (int i = 0; i < anchors.Length; i++)
		{
			// One anchor per placement; if several children share a placement, the last one found
			// wins.
			m_tooltip_anchors[anchors[i].Placement] = anchors[i];
		}
	}
	#endregion
}
