/// <summary>
/// Toast that opens the starter pack popup on click and then stays away for a configured off time.
/// The last dismissal moment is saved through SaveSystem. It is written on click and when the
/// on-screen time has run out, and is_relevant measures elapsed time against it.
/// </summary>
public class ToastStarterPack : ToastBase
{
    #region Constants
    private const string SAVE_KEY_TIME_DISMISSED = "ToastStarterPack::TimeDismissed";
    #endregion

    #region Properties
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
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupStarterPack>().show(UIShowSource.ToastStarterPack);
    }

    public override bool is_relevant()
    {
        if (!StarterPack.IsAvailable)
            return false;

        // Example: with an off time of 600 and a dismissal at 1000, the toast becomes relevant
        // again at 1600.
        return (Main.CurrentTime - TimeDismissed) >= ABVariables.STARTER_PACK_TOAST_TIME_OFF.Value;
    }
    #endregion

    #region Private
    protected override int fetch_priority()
    {
        return ABVariables.TOAST_PRIORITY_STARTER_PACK.Value;
    }

    protected override void on_show_tweens_finished()
    {
        base.on_show_tweens_finished();

        m_remaining_wait = ABVariables.STARTER_PACK_TOAST_TIME_ON.Value;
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
