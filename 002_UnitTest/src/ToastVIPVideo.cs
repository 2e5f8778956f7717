/*
 * Toast offering a free VIP reward for watching a video. is_relevant fetches a reward from
 * VIPManager, caches it and sets the label by its resource type. on_click hands the cached reward
 * to the video popup and clears it, so the next check fetches a new one. A saved dismissal time,
 * written on click and when the on-screen time ends, spaces showings by a configured off time.
 */
using UnityEngine;

public class ToastVIPVideo : ToastBase
{
    #region Constants
    private const string SAVE_KEY_TIME_DISMISSED = "ToastVIPVideo::TimeDismissed";
    #endregion

    #region Inspector
    [SerializeField] private UILabel m_label;
    #endregion

    #region Properties
    private Reward m_incent_reward = null;

    private double TimeDismissed
    {
        get { return SaveSystem.get_double(SAVE_KEY_TIME_DISMISSED); }
        set { SaveSystem.set_double(SAVE_KEY_TIME_DISMISSED, value); }
    }
    #endregion

    #region Public
    public override void on_click()
    {
        base.on_click();

        TimeDismissed = Main.CurrentTime;
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupVideoVIP>().show(m_incent_reward, UIShowSource.Untracked);
        m_incent_reward = null;
    }

    public override bool is_relevant()
    {
        if (!MonoBehaviourSingleton<VIPManager>.Instance.IsIncentAvailable)
            return false;

        // A cached reward is reused across checks until a click clears it. A null result from
        // VIPManager leaves the toast irrelevant and is fetched again on the next check.
        if (m_incent_reward == null)
        {
            m_incent_reward = MonoBehaviourSingleton<VIPManager>.Instance.get_incent_reward();
            if (m_incent_reward != null)
                m_label.text = Localization.Get((m_incent_reward.PlayerResourceType == PlayerResourceType.VIP) ? "LABEL_VIP_POINTS_FREE" : "LABEL_VIP_TIME_FREE");
        }

        return (m_incent_reward != null) && ((Main.CurrentTime - TimeDismissed) >= ABVariables.VIDEO_VIP_TOAST_TIME_OFF.Value);
    }
    #endregion

    #region Private
    protected override int fetch_priority()
    {
        return ABVariables.TOAST_PRIORITY_VIP_VIDEO.Value;
    }

    protected override void on_show_tweens_finished()
    {
        base.on_show_tweens_finished();

        m_remaining_wait = ABVariables.VIDEO_VIP_TOAST_TIME_ON.Value;
        StartCoroutine(waiting_coroutine());
    }

    protected override System.Collections.IEnumerator on_wait()
    {
        if (m_remaining_wait <= 0.0f)
        {
            TimeDismissed = Main.CurrentTime;
        }

        yield break;
    }
    #endregion
}
