/*
 * The bottom HUD bar. It fills its navigation widgets from ScreenManager.MAIN_SCREENS when shown
 * and toggles multiplayer content from a static flag. Tutorial locking disables navigation buttons
 * and blocks the activity log and settings buttons.
 */
using UnityEngine;

public class HUDBottom : UIBase
{
  private static bool s_should_show_multiplayer_content = false;
  public static bool ShouldShowMultiplayerContent
  {
    get { return s_should_show_multiplayer_content; }
    set
    {
      s_should_show_multiplayer_content = value;
      // Refreshes only while HUDTop is active; refresh itself also does nothing unless this HUD is
      // showing.
      if (MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDTop>())
      {
        UIManager.HUDBottom.refresh();
      }
    }
  }

  [SerializeField]
  private Transform m_anchor;
  public Transform Anchor { get { return m_anchor; } }

  // Content management.
  [SerializeField]
  private GameObject[] m_multiplayer_content;

  // Animations.
  [SerializeField]
  private UITweener[] m_tweens_show;
  
  // UI.
  private WidgetNavigation[] widgets_navigation;

  public bool TutorialLocked { get; set; }

  #region Tutorial
  /// <summary>
  /// Locks every navigation widget whose screen type is not exactly T.
  /// </summary>
  public void tutorial_lock<T>()
  {
    foreach (WidgetNavigation widget in widgets_navigation)
    {
      widget.Locked = (widget.ScreenClass.ScreenType != typeof(T));
    }
    TutorialLocked = true;
  }

  public void unlock_all_buttons()
  {
    foreach (WidgetNavigation widget in widgets_navigation)
    {
      widget.Locked = false;
    }
    TutorialLocked = false;
  }
  #endregion

  #region Button Callbacks

  public void on_activity_log_click()
  {
    if (TutorialLocked)
    {
      return;
    }
    MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenActivityLog>().show();
  }

  public void on_settings_click()
  {
    if (TutorialLocked)
    {
      return;
    }
    MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSettings>().show();
  }

  #endregion

  #region Virtual
  protected override void on_show_start()
  {
    base.on_show_start();

    UIHelper.play_tweens(m_tweens_show, playForward: true, resetIfForward: true);

    // Populate from mapping of screen classes which are allowed in the navigation bar.
    for (int i = 0; i < widgets_navigation.Length; ++i)
    {
      // Widgets beyond the MAIN_SCREENS entries are populated with null.
      IScreenClassReference screen_reference = ScreenManager.MAIN_SCREENS.is_index_valid(i) ? ScreenManager.MAIN_SCREENS[i] : null;
      widgets_navigation[i].populate(screen_reference);
    }

    refresh();
  }

  /// <summary>
  /// Only UIManager is accepted as a tombstone requester.
  /// </summary>
  protected sealed override bool verify_tombstone_request(MonoBehaviour requester)
  {
    return requester is UIManager;
  }

  protected override void Awake()
  {
    base.Awake();
    // Collected once, active children only, so widgets inactive at Awake are never locked or
    // populated.
    widgets_navigation = GetComponentsInChildren<WidgetNavigation>(false);
  }
  #endregion

  private void refresh()
  {
    if (!IsShowing)
    {
      return;
    }

    NGUITools.SetActive(m_multiplayer_content, ShouldShowMultiplayerContent);
  }
}
