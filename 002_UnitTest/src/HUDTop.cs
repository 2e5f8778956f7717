/*
 * Keeps the top bar in step with player data and the rest of the UI. Level changes, popup and
 * screen show or dismiss, enabling and the multiplayer flag all funnel into refresh. Refresh
 * updates the level label, syncs the multiplayer content and starts a coroutine that re-parents
 * the resource widgets over several frames. The base class timer drives the premium sale display
 * through its pulse and warning stages. Widgets are collected in Awake and looked up by resource
 * type, skipping inactive ones.
 */
using System.Collections;
using UnityEngine;

// HUDTop class. encapsulates the top bar info of the current user: player level and resources (premium currency,
// soft currency, xp), their tips and the premium currency sale display.
// 1- Shows, hides and animates the resource widgets accordingly.
// 2- Handles notifications that change in player attributes, popups and screens.
//
public class HUDTop : UIBase
{
    /// <summary>
    /// Whether the multiplayer content of the top bar is shown.
    /// </summary>
    static bool s_should_show_multiplayer_content = false;
    /// <summary>
    /// Setting the flag refreshes the bar at once when it is active; otherwise the next refresh
    /// picks it up.
    /// </summary>
    public static bool ShouldShowMultiplayerContent
    {
        get { return s_should_show_multiplayer_content; }
        set
        {
            s_should_show_multiplayer_content = value;
            if(MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDTop>())
            {
                UIManager.HUDTop.refresh();
            }
        }
    }

    // serialized variables
    [SerializeField] GameObject m_display_currency_premium_sale = null;
    [SerializeField] UILabel m_label_player_level = null;
    [SerializeField] GameObject[] m_multiplayer_content = null;
    [SerializeField] TweenScale m_tween_scale_tip_level = null;
    [SerializeField] TweenScale m_tween_scale_tip_currency_premium = null;
    [SerializeField] TweenScale m_tween_scale_tip_currency_soft = null;
    [SerializeField] UITweener[] m_tweens_currency_premium_sale_pulse = null;
    [SerializeField] UITweener[] m_tweens_currency_premium_sale_warning = null;
    [SerializeField] GameObject m_widget_background = null;

    // private variables
    WidgetPlayerResource[] m_widgets = null;
    /// <summary>
    /// Time of the last sale pulse, compared with Main.CurrentTime; starting at 0 means the first
    /// eligible tick pulses once Main.CurrentTime exceeds the pulse interval.
    /// </summary>
    double m_time_currency_premium_pulsed = 0.0d;
    /// <summary>
    /// Passes left in update_widget_coroutine; a value above zero means a loop is already running,
    /// and a new refresh tops it back up to 2 instead of starting another loop.
    /// </summary>
    int m_dirty_count = 0;
    /// <summary>
    /// Set by the add-premium button; from then on the sale pulse stops, since nothing in this
    /// class clears the flag.
    /// </summary>
    bool m_has_clicked_currency_premium = false;
    /// <summary>
    /// Latched once the warning tweens start, and cleared only in hide_currency_sale.
    /// </summary>
    bool m_is_currency_premium_warning = false;

    /// <summary>
    /// Shows the bar, then leaves only the given resource's widget visible and hides the
    /// background.
    /// </summary>
    public void show(PlayerResourceType resource_type, UIShowSource source = UIShowSource.Unknown)
    {
        base.show(source);
        show_isolated_widget(resource_type);
    }

    public void on_add_currency_premium_click()
    {
        m_has_clicked_currency_premium = true;
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenShop>().show(ABVariables.SHOP_HYPERLINK_HUD_CURRENCY_PREMIUM.Value, UIShowSource.HUDTopButtonCurrencyPremium);
    }

    public void on_add_currency_soft_click()
    {
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenShop>().show(ABVariables.SHOP_HYPERLINK_HUD_CURRENCY_SOFT.Value, UIShowSource.HUDTopButtonCurrencySoft);
    }

    public void on_level_click()
    {
        // Each click toggles the tip, and turning it on rewinds and replays its scale tween; the
        // two currency tip handlers below follow the same pattern.
        bool show_tip = !m_tween_scale_tip_level.gameObject.activeInHierarchy;
        NGUITools.SetActive(m_tween_scale_tip_level, show_tip);
        if (show_tip)
        {
            m_tween_scale_tip_level.ResetToBeginning();
            m_tween_scale_tip_level.PlayForward();
        }
    }

    public void on_currency_premium_click()
    {
        bool show_tip = !m_tween_scale_tip_currency_premium.gameObject.activeInHierarchy;
        NGUITools.SetActive(m_tween_scale_tip_currency_premium, show_tip);
        if (show_tip)
        {
            m_tween_scale_tip_currency_premium.ResetToBeginning();
            m_tween_scale_tip_currency_premium.PlayForward();
        }
    }

    public void on_currency_soft_click()
    {
        bool show_tip = !m_tween_scale_tip_currency_soft.gameObject.activeInHierarchy;
        NGUITools.SetActive(m_tween_scale_tip_currency_soft, show_tip);
        if (show_tip)
        {
            m_tween_scale_tip_currency_soft.ResetToBeginning();
            m_tween_scale_tip_currency_soft.PlayForward();
        }
    }

    /// <summary>
    /// Only active widgets are paused, and unpause_all_widgets skips the same inactive ones, so the
    /// two stay paired. The widgets' own state counts, not the bar's: the bar may be hidden between
    /// the two calls (a show during its dismiss is ignored).
    /// </summary>
    public void pause_all_widgets()
    {
        for(int i = 0; i < m_widgets.Length; ++i)
        {
            if (m_widgets[i].gameObject.activeSelf)
            {
                m_widgets[i].pause();
            }
        }
    }

    public void unpause_all_widgets()
    {
        for(int i = 0; i < m_widgets.Length; ++i)
        {
            if (m_widgets[i].gameObject.activeSelf)
            {
                m_widgets[i].unpause();
            }
        }
    }

    /// <summary>
    /// Returns the first widget of that type that is active in the hierarchy, or null; an inactive
    /// widget of the type is never returned.
    /// </summary>
    public WidgetPlayerResource get_widget(PlayerResourceType resource_type)
    {
        for(int i = 0; i < m_widgets.Length; ++i)
        {
            if (!m_widgets[i].gameObject.activeInHierarchy)
            {
                continue;
            }
            if (m_widgets[i].PlayerResourceType == resource_type)
            {
                return m_widgets[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Restores the full bar: every widget visible, background shown, tips closed, then the level,
    /// widgets and sale display are refreshed.
    /// </summary>
    protected override void on_show_start()
    {
        base.on_show_start();  
        
        for(int i = 0; i < m_widgets.Length; ++i)
        {
            m_widgets[i].set_visibility(true);
        }
        m_widget_background.SetActive(true);
        NGUITools.SetActive(m_tween_scale_tip_level, false);
        NGUITools.SetActive(m_tween_scale_tip_currency_premium, false);
        NGUITools.SetActive(m_tween_scale_tip_currency_soft, false);
        refresh();
        refresh_currency_premium_sale();
    }

    protected override sealed bool verify_tombstone_request(MonoBehaviour requester)
    {
        return requester is UIManager; // hud should only be requested by ui manager
    }

    /// <summary>
    /// Feeds the base timer with the sale's remaining seconds.
    /// </summary>
    protected override void fetch_seconds()
    {
        m_seconds = CurrencyPremiumSale.SecondsRemaining;
    }

    /// <summary>
    /// Stages, checked in order: once the warning has started, nothing more happens; an ended sale
    /// is hidden; under the warning threshold, the warning tweens play once; otherwise, until
    /// add-premium is clicked, the pulse tweens play whenever more than the pulse interval has
    /// passed. Example: interval 10, last pulse at 100 and current time 111 trigger a pulse and
    /// record 111.
    /// </summary>
    protected override void on_timer_changed()
    {
        base.on_timer_changed();

        if (m_is_currency_premium_warning)
        {
            return;
        }

        if (!CurrencyPremiumSale.IsAvailable)
        {
            hide_currency_sale();
        }
        else if (CurrencyPremiumSale.SecondsRemaining < ABVariables.CURRENCY_PREMIUM_SALE_WARNING_TIME.Value)
        {
            m_is_currency_premium_warning = true;
            UIHelper.play_tweens(m_tweens_currency_premium_sale_warning);
        }
        else if (!m_has_clicked_currency_premium &&
                  Main.CurrentTime - m_time_currency_premium_pulsed > ABVariables.CURRENCY_PREMIUM_SALE_PULSE_TIME.Value)
        {
            m_time_currency_premium_pulsed = Main.CurrentTime;
            UIHelper.play_tweens(m_tweens_currency_premium_sale_pulse);
        }
    }

    protected override void on_timer_complete()
    {
        base.on_timer_complete();
        // Rereads the sale state when the timer completes, which hides the display if the sale has
        // ended.
        refresh_currency_premium_sale();
    }

    protected override void add_listeners()
    {
        base.add_listeners();
        // Each subscription here has a matching removal in remove_listeners below, and the two
        // lists must stay matched.
        CurrencyPremiumSale.on_currency_premium_sale_start_event += on_currency_premium_sale_start_listener;
        PlayerResourceManager.on_player_level_updated_event += on_player_level_updated_listener;
        PopupBase.on_popup_show_event += on_popup_show_listener;
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
        ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        CurrencyPremiumSale.on_currency_premium_sale_start_event -= on_currency_premium_sale_start_listener;
        PlayerResourceManager.on_player_level_updated_event -= on_player_level_updated_listener;
        PopupBase.on_popup_show_event -= on_popup_show_listener;
        PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
        ScreenBase.on_screen_dismiss_event -= on_screen_dismiss_listener;
    }

    /// <summary>
    /// Also clears the warning latch and zeroes the timer seconds, so a later sale starts fresh.
    /// </summary>
    void hide_currency_sale()
    {
        NGUITools.SetActive(m_display_currency_premium_sale, false);
        UIHelper.reset_tweens(m_tweens_currency_premium_sale_pulse);
        UIHelper.reset_tweens(m_tweens_currency_premium_sale_warning);
        m_is_currency_premium_warning = false;
        m_seconds = 0.0d;
    }

    // refresh info
    void refresh()
    {
        // A hidden bar skips the update; on_show_start calls refresh again when the bar shows.
        if (!IsShowing)
        {
            return;
        }
        m_label_player_level.text = MonoBehaviourSingleton<PlayerResourceManager>.Instance.PlayerLevel.ToString();
        StartCoroutine(update_widget_coroutine());

        // Multiplayer content follows the flag on every refresh.
        NGUITools.SetActive(m_multiplayer_content, ShouldShowMultiplayerContent);
    }

    void refresh_currency_premium_sale()
    {
        if (!CurrencyPremiumSale.IsAvailable)
        {
            hide_currency_sale();
        }
        else
        {
            // The sale display is visible only while no screen is active, and the timer only
            // starts while the bar is showing.
            NGUITools.SetActive(m_display_currency_premium_sale, !MonoBehaviourSingleton<ScreenManager>.Instance.is_any_active());
            if (IsShowing)
            {
                start_timer();
            }
        }
    }

    /// <summary>
    /// With no active widget of that type, get_widget returns null and every widget is hidden.
    /// </summary>
    public void show_isolated_widget(PlayerResourceType resource_type)
    {
        WidgetPlayerResource widget = get_widget(resource_type);
        for(int i = 0; i < m_widgets.Length; ++i)
        {
            m_widgets[i].set_visibility(m_widgets[i] == widget);
        }
        m_widget_background.SetActive(false);
    }

    IEnumerator update_widget_coroutine()
    {
        if (!IsShowing)
        {
            yield break;
        }

        // A loop is already running, so topping the count back up to 2 gives it more passes, and
        // this call ends.
        if (m_dirty_count > 0)
        {
            m_dirty_count = 2;
            yield break;
        }

        WidgetPlayerResource widget_premium = get_widget(PlayerResourceType.CurrencyPremium);
        WidgetPlayerResource widget_soft = get_widget(PlayerResourceType.CurrencySoft);
        WidgetPlayerResource widget_xp = get_widget(PlayerResourceType.XP);

        // Example: without interruptions the loop makes two passes, each after waiting one frame;
        // a refresh arriving during the second wait sets the count back to 2, so a third pass
        // follows.
        m_dirty_count = 2;
        do
        {
            yield return null;

            if (widget_premium != null)
            {
                // A widget requested by any popup or screen is pulled to the foreground; otherwise
                // it goes back to its parent.
                if (MonoBehaviourSingleton<PopupManager>.Instance.is_currency_premium_requested() ||
                    MonoBehaviourSingleton<ScreenManager>.Instance.is_currency_premium_requested())
                {
                    widget_premium.pull_to_foreground();
                }
                else
                {
                    widget_premium.restore_parent();
                }
            }

            if (widget_soft != null)
            {
                if (MonoBehaviourSingleton<PopupManager>.Instance.is_currency_soft_requested() ||
                    MonoBehaviourSingleton<ScreenManager>.Instance.is_currency_soft_requested())
                {
                    widget_soft.pull_to_foreground();
                }
                else
                {
                    widget_soft.restore_parent();
                }
            }

            if (widget_xp != null)
            {
                if (MonoBehaviourSingleton<PopupManager>.Instance.is_xp_requested() ||
                    MonoBehaviourSingleton<ScreenManager>.Instance.is_xp_requested())
                {
                    widget_xp.pull_to_foreground();
                }
                else
                {
                    widget_xp.restore_parent();
                }
            }
        }
        while(--m_dirty_count > 0);

        // restoring a widget to the parent would cause the sparkle to start again, show it again if needed
        refresh_currency_premium_sale();
    }

    void on_currency_premium_sale_start_listener()
    {
        refresh_currency_premium_sale();
    }

    void on_player_level_updated_listener()
    {
        refresh();
    }

    void on_popup_show_listener(PopupBase popup)
    {
        refresh();
    }

    void on_popup_dismiss_listener(PopupBase popup)
    {
        refresh();
    }

    void on_screen_show_listener(ScreenBase screen)
    {
        refresh();
    }

    void on_screen_dismiss_listener(ScreenBase screen)
    {
        refresh();
    }

    /// <summary>
    /// Enabling also refreshes, though refresh returns early unless the bar is showing.
    /// </summary>
    void OnEnable()
    {
        refresh();
    }

    protected override void Awake()
    {
        base.Awake();

        // gather all resource widgets, including inactive ones
        m_widgets = GetComponentsInChildren<WidgetPlayerResource>(true);
    }
}
