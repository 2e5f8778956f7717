/*
 * Waiting popup for a Facebook login that reports a failure if no result arrives within
 * m_time_out. A completed login swaps it for the connected popup, while a failure or timeout swaps
 * it for the disconnected popup with the error text.
 */
using UnityEngine;

public class PopupFacebookConnecting : PopupBase
{
	[SerializeField]
	private float m_time_out;

	protected override void on_show_start()
	{
		base.on_show_start();

		GameHelper.wait_to_call(this, () => { on_login_failed_listener(string.Empty); }, m_time_out);
	}
	
	protected override void add_listeners()
	{
		base.add_listeners();
	}

	private void dismiss_on_failure(string message_00, string message_01)
	{
		// The IsShowing check turns a late timeout or a second result into a no-op once the popup
		// has closed.
		if (IsShowing)
		{
			dismiss();
			
			// Example: messages "A" and "B" give A, two newlines, then B; an empty second message
			// leaves just "A".
			string message = string.Format("{0}{1}{2}", message_00, string.IsNullOrEmpty(message_01) ? string.Empty : "\n\n", message_01);
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupFacebookDisconnected>().show(message, UIShowSource.Untracked);
		}
	}

	private void on_login_complete_listener()
	{
		if (IsShowing)
		{
			dismiss();
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupFacebookConnected>().show(UIShowSource.Untracked);
		}
	}
	
	private void on_login_failed_listener(string message)
	{
		dismiss_on_failure(Localization.Get("ERROR_FACEBOOK_CANNOT_LOGIN"), message);
	}
}
