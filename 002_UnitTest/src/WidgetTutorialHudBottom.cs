/*
 * Shows a tutorial arrow on the bottom HUD that points to the screen the current tutorial step
 * wants. set_navigation stores the target and refreshes. The popup, screen and tutorial events
 * subscribed in Awake refresh it again whenever something might cover the HUD or change the
 * screen.
 */
using UnityEngine;

public class WidgetTutorialHudBottom : MonoBehaviour
{
    [SerializeField] private GameObject m_navigate_shop;
    [SerializeField] private GameObject m_navigate_cards;
    [SerializeField] private GameObject m_navigate_home;
    [SerializeField] private GameObject m_navigate_achievements;
    [SerializeField] private GameObject m_navigate_leaderboards;

    /// <summary>
    /// Holds the enum's default value until set_navigation is called, and Awake's first refresh
    /// uses that value.
    /// </summary>
    private TutorialNavigationType m_navigation_type;

    public void set_navigation(TutorialNavigationType navigation_type)
    {
        m_navigation_type = navigation_type;
        refresh();
    }

    private void refresh()
    {
        // Arrows are allowed only while HUDBottom is active and no popup is shown.
        bool has_hud_tutorial = MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDBottom>(null) && !MonoBehaviourSingleton<PopupManager>.Instance.is_any_active(false);
        // At most one arrow can show: the one matching m_navigation_type, and only while its
        // target screen is not active. For example, with Cards set and ScreenHome up only the
        // cards arrow shows, and showing ScreenCardCollection hides it on the next refresh.
        NGUITools.SetActive(m_navigate_shop, has_hud_tutorial && m_navigation_type == TutorialNavigationType.Shop && !MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenShop>());
        NGUITools.SetActive(m_navigate_cards, has_hud_tutorial && m_navigation_type == TutorialNavigationType.Cards && !MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenCardCollection>());
        NGUITools.SetActive(m_navigate_home, has_hud_tutorial && m_navigation_type == TutorialNavigationType.Home && !MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>());
        NGUITools.SetActive(m_navigate_achievements, has_hud_tutorial && m_navigation_type == TutorialNavigationType.Achievements && !MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenAchievements>());
        NGUITools.SetActive(m_navigate_leaderboards, has_hud_tutorial && m_navigation_type == TutorialNavigationType.Leaderboards && !MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLeaderboards>());
    }

    #region Message Listeners

    /// <summary>
    /// Each listener ignores its argument and recomputes every arrow.
    /// </summary>
    private void on_popup_show_listener(PopupBase screen)
    {
        refresh();
    }

    private void on_popup_dismiss_listener(PopupBase screen)
    {
        refresh();
    }

    private void on_screen_show_listener(ScreenBase screen)
    {
        refresh();
    }

    private void on_tutorial_show_listener(TutorialBase tutorial)
    {
        refresh();
    }

    private void on_tutorial_dismiss_listener(TutorialBase tutorial)
    {
        refresh();
    }

    #endregion

    #region Unity Methods

    /// <summary>
    /// Static events hold this instance until OnDestroy removes these handlers.
    /// </summary>
    private void Awake()
    {
        // Because the subscriptions are made in Awake rather than OnEnable, the arrows keep
        // updating while this object is inactive.
        PopupBase.on_popup_show_event += on_popup_show_listener;
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;   
        ScreenBase.on_screen_show_event += on_screen_show_listener;
        TutorialBase.on_tutorial_show_event += on_tutorial_show_listener;
        TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
        refresh();
    }

    private void OnDestroy()
    {
        PopupBase.on_popup_show_event -= on_popup_show_listener;
        PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
        TutorialBase.on_tutorial_show_event -= on_tutorial_show_listener;
        TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
    }

    #endregion
}
