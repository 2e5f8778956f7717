/*
 * Inbox toast that stays up for an AB-configured time. The current time is saved as the dismissal
 * time on click or when the countdown ends. A click while offline opens the no-internet popup.
 */
using System.Collections;

public class ToastInbox : ToastBase
{
	private const string SAVE_KEY_TIME_DISMISSED = "ToastInbox::TimeDismissed";

	private double TimeDismissed
	{
		get
		{
			return SaveSystem.get_double(SAVE_KEY_TIME_DISMISSED);
		}
		set
		{
			SaveSystem.set_double(SAVE_KEY_TIME_DISMISSED, value);
		}
	}

	public override void on_click()
	{
		base.on_click();
		// The dismissal time is saved before the connectivity check, so it is recorded offline
		// too.
		TimeDismissed = Main.CurrentTime;

		if (!NetworkStateManager.isConnected)
		{
            MonoBehaviourSingleton<PopupManager>.Instance.@get<PopupNoInternet>().show(null, UIShowSource.Untracked);
			return;
		}
	}

	public override bool is_relevant()
	{
        return false;
	}

	protected override void on_show_tweens_finished()
	{
		base.on_show_tweens_finished();
		m_remaining_wait = ABVariables.SOCIAL_TOAST_INBOX_TIME_ON.Value;
		StartCoroutine(waiting_coroutine());
	}

	protected override IEnumerator on_wait()
	{
		if (m_remaining_wait <= 0.0f)
		{
			TimeDismissed = Main.CurrentTime;
		}

		yield break;
	}
}
