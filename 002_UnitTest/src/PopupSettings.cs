/*
 * Settings popup with sound, notification and vibration toggles, a language picker, URL links,
 * purchase restore and quit. Each toggle flips a shared setting on SoundManager or Main and then
 * calls update_buttons, which re-reads every setting to refresh button states, labels, tweens and
 * grid layout. The language map is built in Awake and rebuilt by OnLocalize. on_show_start
 * refreshes the version label, the selected language and the visibility of the debug and
 * change-name buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class PopupSettings : PopupBase
{
    [SerializeField] private GameObject m_button_change_name;
    [SerializeField] private GameObject m_button_restore_debug_widget;

    [SerializeField] private UIGrid[] m_grid_buttons;

    [SerializeField] private UILabel m_label_language;
    [SerializeField] private UILabel m_label_music;
    [SerializeField] private UILabel m_label_player_id;
    [SerializeField] private UILabel m_label_sfx;
    [SerializeField] private UILabel m_label_version_number;
    [SerializeField] private UILabel m_label_vibration;

    [SerializeField] private UIPopupList m_popup_list_language;

    [SerializeField] private UITweener[] m_tweens_notifications;
    [SerializeField] private UITweener[] m_tweens_vibration;

    [SerializeField] private UIButton m_button_music;
    [SerializeField] private UIButton m_button_sfx;
    [SerializeField] private UIButton m_button_vibration;

    [SerializeField] private string m_privacy_url;
    [SerializeField] private string m_terms_of_service_url;
    [SerializeField] private string m_tips_hints_url;

    /// <summary>
    /// Maps the language key held in UIManager.Language to its localized display name. The popup
    /// list shows only the display names, so on_language_change has to map a chosen name back to
    /// its key.
    /// </summary>
    private Dictionary<string, string> m_languages;

    /// <summary>
    /// The profile request is made before the popup is shown; the player id label is set whenever
    /// on_get_profile is called.
    /// </summary>
    public void show()
    {
        Main.PlayerProfileManager.get_profile(on_get_profile, null, false);
        show(UIShowSource.Untracked);
    }

    private void on_get_profile(PlayerProfile profile)
    {
        // For example, a tag of ABC12 becomes "#ABC12" and is inserted into the localized
        // LABEL_PLAYER_ID text.
        m_label_player_id.text = Localization.Format("LABEL_PLAYER_ID", string.Format("#{0}", profile.Tag));
    }

    public void on_change_name_click()
    {
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupDisplayName>().show(false, UIShowSource.Untracked);
    }

    public void on_credits_click()
    {
    }

    public void on_facebook_click()
    {
    }

    public void on_google_play_sign_in_click()
    {
    }

    public void on_link_device_click()
    {
    }

    public void on_music_click()
    {
        // Flips the stored mute flag, then refreshes every control, not just this one.
        MonoBehaviourSingleton<SoundManager>.Instance.MuteMusic = !MonoBehaviourSingleton<SoundManager>.Instance.MuteMusic;
        update_buttons();
    }

    public void on_sfx_click()
    {
        MonoBehaviourSingleton<SoundManager>.Instance.MuteSFX = !MonoBehaviourSingleton<SoundManager>.Instance.MuteSFX;
        update_buttons();
    }

    public void on_notifications_click()
    {
        Main.NotificationsOn = !Main.NotificationsOn;
        update_buttons();
    }

    /// <summary>
    /// The widget is toggled only in debug builds. The restore button is then shown only while the
    /// debug widget is hidden, so it disappears once the widget is restored.
    /// </summary>
    public void on_restore_debug_widget()
    {
        if (Debug.isDebugBuild)
        {
            UIManager.WidgetDebug.toggle_visibility();
        }

        m_button_restore_debug_widget.SetActive(Debug.isDebugBuild && !UIManager.WidgetDebug.IsShowing);
    }

    public void on_vibration_click()
    {
        Main.VibrationOn = !Main.VibrationOn;
        update_buttons();
    }

    public void on_privacy_click()
    {
        MonoBehaviourSingleton<UIManager>.Instance.open_url(m_privacy_url);
    }
    
    /// <summary>
    /// A linear search by display name; if no entry matches the list's value, nothing changes.
    /// </summary>
    public void on_language_change()
    {
        foreach (KeyValuePair<string, string> language in m_languages)
        {
            if (m_popup_list_language.value == language.Value)
            {
                UIManager.Language = language.Key;
                m_label_language.text = language.Value;

                break;
            }
        }
    }

    /// <summary>
    /// Both handlers are subscribed before the restore starts, and whichever fires first removes
    /// both, so a finished restore leaves no listeners behind.
    /// </summary>
    public void on_restore_click()
    {
        IAPHelper.OnRestoreTransactionsFailedEvent += on_store_kit_restore_transactions_failed_listener;
        IAPHelper.OnRestoreTransactionsFinishedEvent += on_store_kit_restore_transactions_finished_listener;

        IAPHelper.restore_transactions();
    }

    public void on_terms_of_service_click()
    {
        MonoBehaviourSingleton<UIManager>.Instance.open_url(m_terms_of_service_url);
    }

    public void on_tips_hints_click()
    {
        MonoBehaviourSingleton<UIManager>.Instance.open_url(m_tips_hints_url);
    }

    public void on_quit_click()
    {
        // The popup is dismissed before the quit popup is shown.
        dismiss();

        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupQuitGame>().show(UIShowSource.Untracked);
    }

    protected override void on_show_start()
    {
        base.on_show_start();

        update_buttons();

        m_label_version_number.text = StringDefinitions.build_version_number();

        // Assumes UIManager.Language is one of the keys in m_languages, or the indexer throws
        // KeyNotFoundException.
        m_popup_list_language.value = m_label_language.text = m_languages[UIManager.Language];

        m_button_restore_debug_widget.SetActive(Debug.isDebugBuild && !UIManager.WidgetDebug.IsShowing);

        // Change-name is offered only after the display-name tutorial has been completed.
        m_button_change_name.SetActive(MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialDisplayName>());
    }

    /// <summary>
    /// Reads the current values each time, so the UI matches the settings whichever toggle changed.
    /// Music and SFX availability is the inverse of their mute flags, while vibration maps
    /// directly. The notification tweens play toward the off state when notifications are off. The
    /// grids are repositioned last, after the button states change.
    /// </summary>
    private void update_buttons()
    {
        m_button_music.IsAvailable = !MonoBehaviourSingleton<SoundManager>.Instance.MuteMusic;
        m_button_sfx.IsAvailable = !MonoBehaviourSingleton<SoundManager>.Instance.MuteSFX;
        m_button_vibration.IsAvailable = Main.VibrationOn;

        m_label_music.text = MonoBehaviourSingleton<SoundManager>.Instance.MuteMusic ? Localization.Get("PHRASE_OFF") : Localization.Get("PHRASE_ON");
        m_label_sfx.text = MonoBehaviourSingleton<SoundManager>.Instance.MuteSFX ? Localization.Get("PHRASE_OFF") : Localization.Get("PHRASE_ON");
        m_label_vibration.text = Main.VibrationOn ? Localization.Get("PHRASE_ON") : Localization.Get("PHRASE_OFF");

        UIHelper.play_tweens(m_tweens_notifications, !Main.NotificationsOn, false);
        UIHelper.play_tweens(m_tweens_vibration, Main.VibrationOn, false);

        for (int i = 0; i < m_grid_buttons.Length; i++)
        {
            m_grid_buttons[i].Reposition();
        }
    }

    private void on_store_kit_restore_transactions_failed_listener(string error)
    {
        IAPHelper.OnRestoreTransactionsFailedEvent -= on_store_kit_restore_transactions_failed_listener;
        IAPHelper.OnRestoreTransactionsFinishedEvent -= on_store_kit_restore_transactions_finished_listener;

        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(Localization.Get("TITLE_ERROR"), Localization.Get("DESCRIPTION_PURCHASES_RESTORE_FAILED"), null, UIShowSource.Untracked);
    }

    private void on_store_kit_restore_transactions_finished_listener()
    {
        IAPHelper.OnRestoreTransactionsFailedEvent -= on_store_kit_restore_transactions_failed_listener;
        IAPHelper.OnRestoreTransactionsFinishedEvent -= on_store_kit_restore_transactions_finished_listener;

        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(Localization.Get("TITLE_PURCHASES_RESTORED"), Localization.Get("DESCRIPTION_PURCHASES_RESTORED"), null, UIShowSource.Untracked);
    }

    /// <summary>
    /// Maps eleven internal language keys to their localized names. The popup list gets only the
    /// names, sorted with the default string comparer, and the current selection is then restored
    /// from the dictionary.
    /// </summary>
    private void build_languages()
    {
        // build the dictionary
        m_languages = new Dictionary<string, string>()
        {
            { "Dutch", Localization.Get("LANGUAGE_DUTCH")},
            { "English", Localization.Get("LANGUAGE_ENGLISH") },
            { "French", Localization.Get("LANGUAGE_FRENCH") },
            { "German", Localization.Get("LANGUAGE_GERMAN") },
            { "Italian", Localization.Get("LANGUAGE_ITALIAN") },
            { "Japanese", Localization.Get("LANGUAGE_JAPANESE") },
            { "Korean", Localization.Get("LANGUAGE_KOREAN") },
            { "Norwegian", Localization.Get("LANGUAGE_NORWEGIAN") },
            { "Portuguese", Localization.Get("LANGUAGE_PORTUGUESE") },
            { "Russian", Localization.Get("LANGUAGE_RUSSIAN") },
            { "Spanish", Localization.Get("LANGUAGE_SPANISH") },
        };

        // build and sort a list of the localized text
        List<string> localized_languages = new List<string>(m_languages.Count);

        foreach (KeyValuePair<string, string> data in m_languages)
        {
            localized_languages.Add(data.Value);
        }

        localized_languages.Sort();

        // populate the popup list using the sorted list
        m_popup_list_language.Clear();

        for (int i = 0; i < localized_languages.Count; i++)
        {
            m_popup_list_language.AddItem(localized_languages[i]);
        }

        // set the label using the dictionary
        m_popup_list_language.value = m_label_language.text = m_languages[UIManager.Language];
    }

    /// <summary>
    /// Rebuilding here keeps the names and list entries in the current language after a
    /// localization change.
    /// </summary>
    private void OnLocalize()
    {
        build_languages();
    }

    /// <summary>
    /// Building the map in Awake ensures it exists before the lookup in on_show_start.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        build_languages();
    }
}
