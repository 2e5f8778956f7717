/*
 * Toast that reports VIP status in one of three modes: unlocked for a new level 1, level up for
 * any other new level, or a countdown when VIP time is close to running out. is_relevant and show
 * pick the mode by the same VIPManager test. The mode then selects the off time, the on-screen
 * time and which of the three displays is active. Clicking opens the VIP screen, and the saved
 * dismissal time is written on click and when the on-screen time ends.
 */
using UnityEngine;

public class ToastVIPStatus : ToastBase
{
    #region Enums
    public enum Mode
    {
        LevelUp,
        Unlocked,
        Timer,
    }
    #endregion

    #region Constants
    private const string SAVE_KEY_TIME_DISMISSED = "ToastVIPStatus::TimeDismissed";
    #endregion

    #region Inspector
    [SerializeField] private GameObject m_display_level_up;
    [SerializeField] private GameObject m_display_timer;
    [SerializeField] private GameObject m_display_unlocked;
    [SerializeField] private UILabel m_label_timer;
    #endregion

    #region Properties
    private double TimeDismissed
    {
        get { return SaveSystem.get_double(SAVE_KEY_TIME_DISMISSED); }
        set { SaveSystem.set_double(SAVE_KEY_TIME_DISMISSED, value); }
    }

    public Mode CurrentMode { get; private set; }
    #endregion

    #region Public
    public override void on_click()
    {
        base.on_click();

        TimeDismissed = Main.CurrentTime;
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenVIP>().show(UIShowSource.Untracked);
    }

    public override bool is_relevant()
    {
        if (!MonoBehaviourSingleton<VIPManager>.Instance.IsNewLevel)
        {
            // Without a new level, the countdown mode applies only when remaining VIP time is
            // above zero and at most one hour. For example, 1800 seconds passes, while 5400 or 0
            // does not.
            if ((MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining > Main.SECONDS_IN_HOUR) ||
                (MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining <= 0.0))
                return false;
        }
        
        float t = float.MaxValue;
        if (MonoBehaviourSingleton<VIPManager>.Instance.IsNewLevel)
            t = (MonoBehaviourSingleton<VIPManager>.Instance.Level == 1) ? ABVariables.VIP_TOAST_UNLOCKED_TIME_OFF.Value : ABVariables.VIP_TOAST_LEVEL_UP_TIME_OFF.Value;
        else
            t = ABVariables.VIP_TOAST_TIMER_TIME_OFF.Value;

        return (Main.CurrentTime - TimeDismissed) >= t;
    }

    public override void show()
    {
        base.show();

        if (MonoBehaviourSingleton<VIPManager>.Instance.IsNewLevel)
            CurrentMode = (MonoBehaviourSingleton<VIPManager>.Instance.Level == 1) ? Mode.Unlocked : Mode.LevelUp;
        else
            CurrentMode = Mode.Timer;

        // Exactly one display is turned on, matching the mode chosen above.
        NGUITools.SetActive(m_display_level_up, CurrentMode == Mode.LevelUp);
        NGUITools.SetActive(m_display_timer, CurrentMode == Mode.Timer);
        NGUITools.SetActive(m_display_unlocked, CurrentMode == Mode.Unlocked);
    }
    #endregion

    #region Private
    protected override int fetch_priority()
    {
        return ABVariables.TOAST_PRIORITY_VIP_STATUS.Value;
    }

    protected override void on_show_tweens_finished()
    {
        base.on_show_tweens_finished();

        // Relies on show having set CurrentMode before the show tweens finish.
        switch (CurrentMode)
        {
            case Mode.LevelUp:
                m_remaining_wait = ABVariables.VIP_TOAST_LEVEL_UP_TIME_ON.Value;
                break;
            case Mode.Timer:
                m_remaining_wait = ABVariables.VIP_TOAST_TIMER_TIME_ON.Value;
                break;
            case Mode.Unlocked:
                m_remaining_wait = ABVariables.VIP_TOAST_UNLOCKED_TIME_ON.Value;
                break;
        }
        StartCoroutine(waiting_coroutine());
    }

    protected override System.Collections.IEnumerator on_wait()
    {
        // The countdown label is refreshed on every call, whatever the mode.
        m_label_timer.text = StringDefinitions.build_timer(MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining, 2);

        if (m_remaining_wait <= 0.0f)
        {
            TimeDismissed = Main.CurrentTime;
        }

        yield break;
    }

    private void OnEnable()
    {
        m_label_timer.text = StringDefinitions.build_timer(MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining, 2);
    }
    #endregion
}
