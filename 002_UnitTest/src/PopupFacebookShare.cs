/*
 * Confirmation popup for sharing to Facebook, queued through a static pending Options value.
 * Setting PendingOptions to a non-default value asks PopupManager to show pending popups.
 * show_if_pending then opens this popup only when no other popup or tutorial is active, and resets
 * the pending value. Confirming runs the base confirm, then tries to post to the feed.
 */
using UnityEngine;

public class PopupFacebookShare : PopupConfirmation
{
	/// <summary>
	/// What to share; compared by value, so a default Options means nothing is pending.
	/// </summary>
	public struct Options
	{
	}

	private static PopupFacebookShare.Options s_pending_options = new PopupFacebookShare.Options();
	public static PopupFacebookShare.Options PendingOptions
	{
		set
		{
			s_pending_options = value;

			if (!s_pending_options.Equals(new PopupFacebookShare.Options()))
			{
				MonoBehaviourSingleton<PopupManager>.Instance.show_pending_popups();
			}
		}
	}

	public static bool show_if_pending()
	{
		// Returns false without touching the pending value when nothing is pending or another
		// popup or tutorial is active, so a later call can retry.
		if (s_pending_options.Equals(new PopupFacebookShare.Options()) || MonoBehaviourSingleton<PopupManager>.Instance.is_any_active(false) || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return false;
		}

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupFacebookShare>().show(new Options());
		// Reset after showing so the same share is shown only once.
		s_pending_options = new PopupFacebookShare.Options();

		return true;
	}

	public void show(PopupFacebookShare.Options options)
	{
		show("TODO", "TODO", null, UIShowSource.Untracked);
	}

	public override void on_confirm_click()
	{
		base.on_confirm_click();
		try_post_to_feed();
	}
	
	protected override void post_to_feed(string picture_name, string post_name, string description)
	{
		base.post_to_feed(picture_name, post_name, description);
	}
}
