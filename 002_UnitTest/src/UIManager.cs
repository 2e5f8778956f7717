/*
 * Coordinates the game's UI layers from one scene object. Static properties expose this object's
 * cameras and roots, and they create the bottom HUD, top HUD, toaster and debug widget under the
 * HUD root the first time each is read. Spinner and faded-background requests are counted per
 * requester, so the visuals change only on the first request and the last release. Back
 * navigation, tooltip lookup and the debug top-UI query walk the layers from tutorial to popup to
 * screen to HUD. Awake must assign Instance before setup, which registers listeners and then sets
 * up the other UI managers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Singleton which manages UI. 
/// </summary>
public class UIManager : MonoBehaviourSingleton<UIManager>
{
#region Constants
	/// <summary>
	/// Delay before the debug widget is first toggled in setup, and the period of
	/// WAIT_FOR_UI_REFRESH.
	/// </summary>
	public const float UI_REFRESH_RATE			= 0.1f;
	public const float TIME_OUT_INTERVAL		= 5.0f; // In seconds.
	/// <summary>
	/// Period of the shared WAIT_FOR_TIMER yield instruction.
	/// </summary>
	public const float TIMER_POLL_RATE			= 0.5f; // In seconds.
	
	public const int STARTING_RENDER_QUEUE	= 3000;
	
	/// <summary>
	/// SaveSystem key under which the chosen language name is stored.
	/// </summary>
	private const string SAVE_KEY_LANGUAGE = "UIManager::Language02";
#endregion
	
#region Serialized Fields
	[SerializeField] private Transform			m_board_ui_root					= null;
	[SerializeField] private Camera				m_camera_2D						= null;
	[SerializeField] private Camera				m_camera_3D						= null;
	[SerializeField] private GameObject			m_display_waiting_spinner		= null;
	[SerializeField] private Transform			m_hud_root						= null;
	[SerializeField] private GameObject			m_error_display					= null;
	[SerializeField] private UIButton			m_error_button					= null;
	[SerializeField] private UILabel			m_error_label					= null;
	[SerializeField] private GameObject			m_loading_display				= null;
	[SerializeField] private UILabel			m_loading_label					= null;
	[SerializeField] private float				m_long_press_delay				= 0.2f;
	[SerializeField] private Transform			m_pool							= null;
	/// <summary>
	/// Each background type has a show and dismiss pair; play_faded_background_tweens stops both of
	/// a pair before starting one.
	/// </summary>
	[SerializeField] private UITweener			m_tween_fade_background_2D_show			= null;
	[SerializeField] private UITweener			m_tween_fade_background_2D_dismiss		= null;
	[SerializeField] private UITweener			m_tween_fade_background_3D_show			= null;
	[SerializeField] private UITweener			m_tween_fade_background_3D_dismiss		= null;
	[SerializeField] private UITweener			m_tween_fade_background_tutorial_show	= null;
	[SerializeField] private UITweener			m_tween_fade_background_tutorial_dismiss= null;
#endregion
	
#region Public Properties
	/// <summary>
	/// These static accessors go through Instance, so they can only be used after Awake has
	/// assigned it.
	/// </summary>
	public static Transform BoardUIRoot
	{
		get { return Instance.m_board_ui_root; }
	}
	
	public static Camera Camera2D
	{
		get { return	Instance.m_camera_2D; }
	}
	
	public static Camera Camera3D
	{
		get { return	Instance.m_camera_3D; }
	}
	
	public static string Language
	{
		// An empty string means no language has been saved yet, which load_language treats as
		// "pick one from the system language".
		get { return SaveSystem.get_string(SAVE_KEY_LANGUAGE, string.Empty); }
		set
		{
			// Only names listed in Localization.knownLanguages are accepted; any other value is
			// silently ignored, so nothing is applied or saved.
			bool is_language_valid = false; 
			for (int i = 0; i < Localization.knownLanguages.Length; i++)
			{
				if (Localization.knownLanguages[i] == value)
				{
					is_language_valid = true;
					break;
				}
			}
			
			if (!is_language_valid)
			{
				return;
			}
			Localization.language = value;
			
			SaveSystem.set_string(SAVE_KEY_LANGUAGE, value);
			// The choice is written to storage at once rather than at the next save.
			Main.save();
		}
	}
	
	public static float LongPressDelay
	{
		get { return Instance.m_long_press_delay; }
	}

	public static HUDBottom HUDBottom
	{
		get
		{
			// Created on first access from its prefab, parented under the HUD root and cached in a
			// static field, so merely reading this property builds the HUD; is_active is used
			// elsewhere to check without creating it.
			if (s_hud_bottom == null)
			{
				s_hud_bottom = UIPrefabReferences.instantiate<HUDBottom>(true);
				GameHelper.add_child_to_parent(s_hud_bottom.transform, Instance.m_hud_root);
			}
			
			return s_hud_bottom;
		}
	}
	
	public static HUDTop HUDTop
	{
		get
		{
			if (s_hud_top == null)
			{
				s_hud_top = UIPrefabReferences.instantiate<HUDTop>(true);
				GameHelper.add_child_to_parent(s_hud_top.transform, Instance.m_hud_root);
			}
			
			return s_hud_top;
		}
	}
	
	public static Transform Pool
	{
		get { return Instance.m_pool; }
	}
	
	public static Toaster Toaster
	{
		get
		{
			if (s_toaster == null)
			{
				s_toaster = UIPrefabReferences.instantiate<Toaster>(true);
				GameHelper.add_child_to_parent(s_toaster.transform, Instance.m_hud_root);
			}
			
			return s_toaster;
		}
	}
	
	public static WidgetDebug WidgetDebug
	{
		get
		{
			if (s_widget_debug == null)
			{
				s_widget_debug = UIPrefabReferences.instantiate<WidgetDebug>(true);
				GameHelper.add_child_to_parent(s_widget_debug.transform, Instance.m_hud_root);
			}
			
			return s_widget_debug;
		}
	}
#endregion
	
#region Public Methods
	/// <summary>
	/// Reference-counted: the spinner turns on only when the first distinct requester is added.
	/// Example: A then B request (count 2), A releases (count 1, still shown), B releases (count 0,
	/// hidden). A duplicate request from A is ignored.
	/// </summary>
	public void enable_waiting_spinner(MonoBehaviour requester)
	{
		if (!m_waiting_spinner_requests.add_unique(requester))
		{
			return;
		}
		
		if (m_waiting_spinner_requests.Count == 1)
		{
			NGUITools.SetActive(m_display_waiting_spinner, true);
		}
	}
	
	public void disable_waiting_spinner(MonoBehaviour requester)
	{
		// A null or unknown requester is ignored, so releasing twice cannot hide the spinner while
		// others still need it.
		if (requester == null || !m_waiting_spinner_requests.Remove(requester))
		{
			return;
		}
		
		if (m_waiting_spinner_requests.Count == 0)
		{
			NGUITools.SetActive(m_display_waiting_spinner, false);
		}
	}
	
	/// <summary>
	/// Requests are tracked per background type; only the first requester of a type starts that
	/// type's fade-in.
	/// </summary>
	public void enable_faded_background(MonoBehaviour requester, FadedBackgroundType faded_background_type)
	{
		if (faded_background_type == FadedBackgroundType.None)
		{
			return;
		}
		
		// Requesters whose GameObject is inactive, and repeat requests, are rejected.
		if (requester == null ||
			!requester.gameObject.activeSelf ||
			m_faded_requests[faded_background_type].Contains(requester))
		{
			return;
		}
		
		m_faded_requests[faded_background_type].Add(requester);
		
		if (m_faded_requests[faded_background_type].Count == 1)
		{
			toggle_faded_background(true, faded_background_type);
		}
	}
	
	public void disable_faded_background(MonoBehaviour requester, FadedBackgroundType faded_background_type)
	{
		// None has no entry in m_faded_requests, so it must return before the dictionary is
		// indexed.
		if (faded_background_type == FadedBackgroundType.None)
		{
			return;
		}
		
		if (requester == null || !m_faded_requests[faded_background_type].Contains(requester))
		{
			return;
		}
		
		m_faded_requests[faded_background_type].Remove(requester);
		
		// Only the last release of a type triggers the fade-out.
		if (m_faded_requests[faded_background_type].Count == 0)
		{
			toggle_faded_background(false, faded_background_type);
		}
	}
	
	/// <summary>
	/// Runs once per process. With nothing saved, the system language is mapped to a name and
	/// assigned through the Language setter, which also saves it; unlisted system languages fall
	/// back to English. If the setter rejects the name, nothing is saved and the mapping is retried
	/// on a later launch.
	/// </summary>
	public static void load_language()
	{
		if (s_is_language_loaded)
		{
			return;
		}
		
		if (string.IsNullOrEmpty(Language))
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Dutch: Language		= "Dutch";		break;
				case SystemLanguage.English: Language	= "English";	break;
				case SystemLanguage.French: Language	= "French";		break;
				case SystemLanguage.German: Language	= "German";		break;
				case SystemLanguage.Italian: Language	= "Italian";	break;
				case SystemLanguage.Japanese: Language	= "Japanese";	break;
				case SystemLanguage.Korean: Language = "Korean";		break;
				case SystemLanguage.Norwegian: Language	= "Norwegian";	break;
				case SystemLanguage.Portuguese: Language= "Portuguese";	break;
				case SystemLanguage.Russian: Language	= "Russian";	break;
				case SystemLanguage.Spanish: Language	= "Spanish";	break;
				default: Language = "English"; break;
			}
		}
		else
		{
			// A saved value is applied directly to Localization without saving it again.
			Localization.language = Language;
		}
		
		StringDefinitions.setup();
		// Set only after the language has been assigned, so OnLocalize ignores any language change
		// made during this call.
		s_is_language_loaded = true;
	}
	
	/// <summary>
	/// Call once: listeners go on static events and would be added again on a second call.
	/// UIPrefabReferences is set up first because the lazy HUD accessors instantiate through it.
	/// </summary>
	public void setup()
	{
		add_listeners();

		MonoBehaviourSingleton<UIPrefabReferences>.Instance.setup();
		MonoBehaviourSingleton<ScreenManager>.Instance.setup();
		MonoBehaviourSingleton<PopupManager>.Instance.setup();
		MonoBehaviourSingleton<FlyoffManager>.Instance.setup();
		MonoBehaviourSingleton<TooltipManager>.Instance.setup();

		if (Debug.isDebugBuild)
		{
			// In debug builds the debug widget is created UI_REFRESH_RATE (0.1 s) after setup.
			GameHelper.wait_to_call(this, () =>
			{
				debug_toggle_widget_debug();
			}, UIManager.UI_REFRESH_RATE);
		}
	}
	
	public void show()
	{
		MonoBehaviourSingleton<ScreenManager>.Instance.@get<ScreenLoading>().show();
	}
	
	/// <summary>
	/// Calls to this method are compiled out unless DEBUG or UNITY_EDITOR is defined where the call
	/// is made.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_toggle_widget_debug()
	{
		// The first call creates the widget through the lazy accessor and initialises it; later
		// calls only toggle its visibility.
		if (s_widget_debug == null)
		{
			WidgetDebug.init();
		}
		else
		{
			WidgetDebug.toggle_visibility();
		}
	}
	
	/// <summary>
	/// Asks each layer in priority order (tutorial, popup, screen, bottom HUD, top HUD); the first
	/// non-null anchor wins and null is returned if none supplies one.
	/// </summary>
	public TooltipAnchor get_tooltip_anchor(TooltipPlacement placement)
	{
		TooltipAnchor tooltip_anchor = null;
		
		if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			tooltip_anchor = MonoBehaviourSingleton<TutorialManager>.Instance.get_tooltip_anchor(placement);
		}
		
		if (tooltip_anchor == null &&
			MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
		{
			tooltip_anchor = MonoBehaviourSingleton<PopupManager>.Instance.get_tooltip_anchor(placement);
		}
		
		if (tooltip_anchor == null &&
			MonoBehaviourSingleton<ScreenManager>.Instance.is_any_active())
		{
			tooltip_anchor = MonoBehaviourSingleton<ScreenManager>.Instance.get_tooltip_anchor(placement);
		}
		
		if (tooltip_anchor == null &&
			is_active<HUDBottom>())
		{
			tooltip_anchor = HUDBottom.get_tooltip_anchor(placement);
		}
		
		if (tooltip_anchor == null &&
			is_active<HUDTop>())
		{
			tooltip_anchor = HUDTop.get_tooltip_anchor(placement);
		}
		
		return tooltip_anchor;
	}
	
	// Utility methods.
	public void open_url(string url)
	{
		// Null or empty URLs are ignored; when offline, the no-internet popup is shown instead of
		// opening the browser.
		if (string.IsNullOrEmpty(url))
		{
			return;
		}
		
		// If we are connected to the internet, open the url.
		if (NetworkStateManager.isConnected)
		{
			Application.OpenURL(url);
		}
		// Otherwise, notify the player.
		else
		{
			MonoBehaviourSingleton<PopupManager>.Instance.@get<PopupNoInternet>().show();
		}
	}
	
	/// <summary>
	/// Only the topmost active layer receives the back action; the top HUD is never asked.
	/// </summary>
	public void navigate_backwards()
	{
		// If there's a loading display, disable navigation.
		if (m_loading_display.activeSelf)
		{
			return;
		}
		
		// TutorialManager.
		if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.navigate_backwards();
		}
		// Popup.
		else if (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
		{
			MonoBehaviourSingleton<PopupManager>.Instance.navigate_backwards();
		}
		// Screen.
		else if (MonoBehaviourSingleton<ScreenManager>.Instance.is_any_active())
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.navigate_backwards();
		}
		// HUDBottom.
		else if (is_active<HUDBottom>())
		{
			HUDBottom.navigate_backwards();
		}
	}

	/// <summary>
	/// Always returns null outside debug builds; HUDs are not considered.
	/// </summary>
	public UIBase debug_get_top_ui()
	{
		if (!Debug.isDebugBuild)
		{
			return null;
		}
		
		if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return MonoBehaviourSingleton<TutorialManager>.Instance.debug_get_top_tutorial();
		}
		else if (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
		{
			return MonoBehaviourSingleton<PopupManager>.Instance.debug_get_top_popup();
		}
		else if (MonoBehaviourSingleton<ScreenManager>.Instance.is_any_active())
		{
			return MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen();
		}
		
		return null;
	}

	/// <summary>
	/// Searches only the direct children of root, which defaults to the HUD root. UIBase-derived
	/// types count when IsShowing is true; other components count when their GameObject is
	/// activeSelf. Returns true at the first match.
	/// </summary>
	public bool is_active<T>(Transform root = null)
		where T : Component
	{
		if (root == null)
			root = m_hud_root.transform;
		if (root == null)
			return false;

		if (typeof(T).IsSubclassOf(typeof(UIBase)))
		{
			// The cast through object relies on array covariance: T derives from UIBase here, so
			// the T[] can be viewed as UIBase[].
			UIBase[] components = (object)GameHelper.get_components_in_direct_children<T>(root) as UIBase[];
			for (int i = 0, size = components.Length; i < size; ++i)
			{
				if (!components[i].IsShowing)
					continue;

				return true;
			}
		}
		else
		{
			T[] components = GameHelper.get_components_in_direct_children<T>(root, false);
			for (int i = 0, size = components.Length; i < size; ++i)
			{
				if (!components[i].gameObject.activeSelf)
					continue;

				return true;
			}
		}

		return false;
	}
	
	// UICamera delegates.
	public void on_debug_error_click()
	{
		// Drops the error being shown, then either displays the next queued error or hides the
		// panel when none remain.
		ErrorManager.dismiss();
		
		if (ErrorManager.HasErrors)
		{
			debug_display_error(ErrorManager.peek());
		}
		else
		{
			NGUITools.SetActive(m_error_display, false);
		}
	}
	
	/// <summary>
	/// Builds a header from the upper-cased log type. The developer prefix is added before the
	/// whitelist prefix, so a whitelisted developer warning reads "WHITELISTED || DEVELOPER ||
	/// WARNING:" followed by a blank line and the message. Colours: whitelisted orange, errors and
	/// exceptions red, anything else dark orange, each at 0.75 alpha.
	/// </summary>
	public void debug_display_error(ErrorManager.Error error)
	{
		if (error == null)
		{
			return;
		}
		
		NGUITools.SetActive(m_error_display, true);
		string error_text = "" + error.LogType.ToString().ToUpper() + ":\n\n";
		if (error.IsDevLog)
		{
			error_text = "DEVELOPER || " + error_text;
		}
		
		Color color = Color.red;
		if (error.IsWhitelisted)
		{
			error_text = "WHITELISTED || " + error_text;
			color = new Color(1.0f, 0.5f, 0.3125f, 0.75f);
		}
		else if (error.LogType == LogType.Error ||
				 error.LogType == LogType.Exception)
		{
			color = new Color(1.0f, 0.0f, 0.0f, 0.75f);
		}
		else
		{
			color = new Color(1.0f, 0.3125f, 0.0f, 0.75f);
		}
		
		m_error_button.defaultColor = color;
		m_error_label.text = error_text + error.Message;
	}
	
	// Private methods.	
	private void show_loading_text()
	{
		if (m_loading_display.activeSelf)
		{
			return;
		}
		
		MonoBehaviourSingleton<PopupManager>.Instance.dismiss_all();
		MonoBehaviourSingleton<FlyoffManager>.Instance.toggle_all_depths(false);
		NGUITools.SetActive(m_loading_display, true);
		
		m_loading_label.text = StringDefinitions.get_loading_screen_string_meta();
		
		if (is_active<HUDBottom>())
			HUDBottom.dismiss();
		if (is_active<HUDTop>())
			HUDTop.dismiss();
		if (is_active<Toaster>())
			Toaster.dismiss();
	}
	
	/// <summary>
	/// Restores HUDs according to what ScreenManager reports as requested; the top HUD and toaster
	/// always come back together.
	/// </summary>
	private void dismiss_loading_text()
	{
		NGUITools.SetActive(m_loading_display, false);
		
		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_hud_top_requested())
		{
			HUDTop.show();
			Toaster.show();
		}
		
		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_hud_bottom_requested())
		{
			HUDBottom.show();
		}

		MonoBehaviourSingleton<FlyoffManager>.Instance.toggle_all_depths(true);
	}
	
	/// <summary>
	/// Backgrounds stack with tutorial over 2D over 3D, judged on request counts already updated by
	/// the caller. Example: with 3D shown, a 2D request fades 3D out and 2D in; releasing 2D then
	/// fades 3D back in and 2D out. A 3D request while 2D or tutorial is active plays nothing, and
	/// a 2D request while tutorial is active also plays nothing.
	/// </summary>
	private void toggle_faded_background(bool visible, FadedBackgroundType faded_background_type)
	{
		if (faded_background_type == FadedBackgroundType.None)
		{
			return;
		}
		
		bool is_tutorial_background_active = m_faded_requests[FadedBackgroundType.Tutorial].Count > 0;
		bool is_2D_background_active = m_faded_requests[FadedBackgroundType._2D].Count > 0;
		bool is_3D_background_active = m_faded_requests[FadedBackgroundType._3D].Count > 0;
		
		if (faded_background_type == FadedBackgroundType._2D)
		{
			if (is_tutorial_background_active)
			{
				return;
			}
			else if (is_3D_background_active)
			{	
				// A covering layer is shown while the lower one is hidden, and the reverse on
				// release, by passing the opposite flag.
				play_faded_background_tweens(!visible, FadedBackgroundType._3D);
			}
		}
		else if (faded_background_type == FadedBackgroundType._3D)
		{
			if (is_tutorial_background_active ||
				is_2D_background_active)
			{
				return;
			}
		}
		else
		{
			if (is_2D_background_active)
			{
				play_faded_background_tweens(!visible, FadedBackgroundType._2D);
			}
			else if (is_3D_background_active)
			{
				play_faded_background_tweens(!visible, FadedBackgroundType._3D);
			}
		}
		
		play_faded_background_tweens(visible, faded_background_type);
	}
	
	/// <summary>
	/// is_safe is false when either tween of the pair was still enabled, meaning an earlier fade
	/// was cut off; both are disabled before the chosen one plays so they never run together. Any
	/// type other than 2D or 3D uses the tutorial pair.
	/// </summary>
	private void play_faded_background_tweens(bool visible, FadedBackgroundType faded_background_type)
	{
		if (faded_background_type == FadedBackgroundType.None)
		{
			return;
		}
		
		UITweener tween = null;
		bool is_safe = true;
		
		if (faded_background_type == FadedBackgroundType._2D)
		{
			is_safe =	!m_tween_fade_background_2D_show.enabled &&
						!m_tween_fade_background_2D_dismiss.enabled;
						
			m_tween_fade_background_2D_show.enabled = false;
			m_tween_fade_background_2D_dismiss.enabled = false;
			tween = visible ? m_tween_fade_background_2D_show : m_tween_fade_background_2D_dismiss;
		}
		else if (faded_background_type == FadedBackgroundType._3D)
		{
			is_safe =	!m_tween_fade_background_3D_show.enabled &&
						!m_tween_fade_background_3D_dismiss.enabled;
						
			m_tween_fade_background_3D_show.enabled = false;
			m_tween_fade_background_3D_dismiss.enabled = false;
			tween = visible ? m_tween_fade_background_3D_show : m_tween_fade_background_3D_dismiss;
		}
		else
		{
			is_safe =	!m_tween_fade_background_tutorial_show.enabled &&
						!m_tween_fade_background_tutorial_dismiss.enabled;
						
			m_tween_fade_background_tutorial_show.enabled = false;
			m_tween_fade_background_tutorial_dismiss.enabled = false;
			tween = visible ? m_tween_fade_background_tutorial_show : m_tween_fade_background_tutorial_dismiss;
		}
		
		UIHelper.play_tween(tween, true, is_safe);
	}
#endregion
	
#region Events
	/// <summary>
	/// Input, screen and button events are always wired; log listeners are added only in debug
	/// builds.
	/// </summary>
	private void add_listeners()
	{
		InputHandler.on_android_back_button_event += on_android_back_button_listener;
		InputHandler.on_android_menu_button_event += on_android_menu_button_listener;
		ScreenBase.on_screen_show_event += on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
		UIButton.on_unavailable_button_click += on_unavailable_button_listener;
		UICamera.onPress += on_touch_listener;
		
		if (Debug.isDebugBuild)
		{
			DebugManager.OnLogEvent += on_debug_log_listener;
			Application.logMessageReceived += handle_log;
		}
	}
	
	private void on_android_menu_button_listener()
	{
		// Ignored while the loading overlay or loading screen is up.
		if (m_loading_display.activeSelf ||
			MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLoading>())
		{
			return;
		}
		
		// Play confirm sound.
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.ButtonDismiss00);
		
		// Settings is open.
		if (MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupSettings>())
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSettings>().dismiss();
		}
		// All input is disabled via HUDTop.InputDisabled.
		else if ((s_hud_top != null && s_hud_top.InputDisabled) ||
				 MonoBehaviourSingleton<PopupManager>.Instance.is_any_active() ||
				 MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return;
		}
		// Show settings.
		else
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSettings>().show();
		}
	}
	
	private void on_android_back_button_listener()
	{
		// If there's a loading display, disable navigation.
		if (m_loading_display.activeSelf)
		{
			return;
		}
		
		// Play confirm sound.
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.ButtonDismiss00);
		
		// Navigate backwards as appropriate.
		navigate_backwards();
	}
	
	/// <summary>
	/// Asks the nearest UIBase above the pressed button to re-check its disabled-input requests,
	/// then plays the unavailable sound.
	/// </summary>
	private void on_unavailable_button_listener()
	{
		if (UIButton.current == null)
		{
			return;
		}
		
		UIBase ui_base = NGUITools.FindInParents<UIBase>(UIButton.current.transform);
		if (ui_base != null)
		{
			ui_base.validate_disable_input_requests();
		}
		
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.ButtonUnavailable);
	}
	
	private void on_touch_listener(GameObject game_object, bool is_pressed)
	{
		// Only our screen space coordinate is being tracked by the touch event so this position
		// needs to be converted for each UI Camera.
		if (!is_pressed)
		{
			// The tap effect is spawned on release, at the last event position mapped through the
			// 2D camera.
			Vector3 tap_position = Camera2D.ScreenToWorldPoint(UICamera.lastEventPosition);
			MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(VisualEffectType.TapInterface, tap_position);
		}
	}
	
	private void on_screen_show_listener(ScreenBase screen)
	{
		// The loading screen replaces the loading overlay and hides both HUDs; the toaster is left
		// as it is.
		if (screen is ScreenLoading)
		{
			dismiss_loading_text();
			
			if (is_active<HUDTop>())
				HUDTop.dismiss();
			if (is_active<HUDBottom>())
				HUDBottom.dismiss();
			
			return;
		}
		
		// Other screens are ignored unless they report IsShowing; each HUD is then shown or, only
		// if active, dismissed according to the screen's flags.
		if (!screen.IsShowing)
		{
			return;
		}
		
		if (screen.ShowHudTop)
		{
			HUDTop.show();
			Toaster.show();
		}
		else if (is_active<HUDTop>())
		{
			HUDTop.dismiss();
			Toaster.dismiss();
		}
		
		if (screen.ShowHudBottom)
		{
			HUDBottom.show();
		}
		else if (is_active<HUDBottom>())
		{
			HUDBottom.dismiss();
		}
	}
	
	private void on_screen_dismiss_listener(ScreenBase screen)
	{
		// Once no screen remains active, the world flyoff depth is shown again.
		if (!MonoBehaviourSingleton<ScreenManager>.Instance.is_any_active())
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.toggle_depth(FlyoffDepth.World, true);
		}
	}

	/// <summary>
	/// Both log handlers display the front of ErrorManager's queue, not the message they received.
	/// </summary>
	private void on_debug_log_listener(LogLevel log_level, string message)
	{
		if (!Application.isPlaying)
		{
			return;
		}
		
		if (log_level == LogLevel.Warning ||
			log_level == LogLevel.Error)
		{
			debug_display_error(ErrorManager.peek());
		}
	}
	
	private void handle_log(string message, string stack_trace, LogType log_type)
	{
		// Only handle logs when playing.
		if (!Application.isPlaying)
		{
			return;
		}
		
		// Filter out plain log messages.
		if (log_type == LogType.Log)
		{
			return;
		}
		
		debug_display_error(ErrorManager.peek());
	}

	/// <summary>
	/// Ignored until load_language finishes. On a later language change, strings are rebuilt under
	/// the loading overlay, achievements and products are relocalised, and the overlay is removed
	/// after one second.
	/// </summary>
	private void OnLocalize()
	{
		if (!s_is_language_loaded)
		{
			return;
		}

		StringDefinitions.setup();
		show_loading_text();

		Main.AchievementManager.localize_strings();
		MonoBehaviourSingleton<ProductManager>.Instance.localize_strings();
		GameHelper.wait_to_call(this, dismiss_loading_text, 1.0f);
	}
#endregion
	
#region Monobehaviour
	private void Awake()
	{
		// Assigned here so the static accessors and other managers can reach this object; the rest
		// of the startup happens in setup.
		Instance = this;
		
		if (Bootstrapper.IsSandbox)
		{
			return;
		}
	}
#endregion
	
#region Less Commonly Used Public Properties
	/// <summary>
	/// Shared yield instructions (0.5 s and 0.1 s) so coroutines can reuse them instead of
	/// allocating a new wait each time.
	/// </summary>
	public static readonly YieldInstruction WAIT_FOR_TIMER		= new WaitForSeconds(TIMER_POLL_RATE);
	public static readonly YieldInstruction WAIT_FOR_UI_REFRESH	= new WaitForSeconds(UI_REFRESH_RATE);
#endregion
	
#region Less Commonly Used Private Members
	/// <summary>
	/// Caches behind the lazy HUD accessors; code that must not create a HUD reads these fields
	/// directly.
	/// </summary>
	private static HUDBottom s_hud_bottom		= null;
	private static HUDTop s_hud_top				= null;
	private static Toaster s_toaster			= null;
	private static WidgetDebug s_widget_debug	= null;
	
	private static bool s_is_language_loaded	= false;
	
	private List<MonoBehaviour> m_waiting_spinner_requests			= new List<MonoBehaviour>();

	/// <summary>
	/// Holds an entry for 2D, 3D and Tutorial only, which is why every faded-background method
	/// returns early on None before indexing.
	/// </summary>
	private Dictionary<FadedBackgroundType, List<MonoBehaviour>> m_faded_requests =
		new Dictionary<FadedBackgroundType, List<MonoBehaviour>>()
	{
		{ FadedBackgroundType._2D, new List<MonoBehaviour>() },
		{ FadedBackgroundType._3D, new List<MonoBehaviour>() },
		{ FadedBackgroundType.Tutorial, new List<MonoBehaviour>() }
	};
#endregion
}
