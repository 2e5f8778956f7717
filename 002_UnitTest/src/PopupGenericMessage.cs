/*
 * Reusable message popup taking a title, a message, a confirm label and an optional dismiss
 * callback. The overloads funnel into one show that fills whichever labels are assigned. An empty
 * title keeps the existing one, an empty message hides the message labels, and a null confirm text
 * falls back to LABEL_OK. The callback runs when dismissal starts.
 */
using UnityEngine;

public class PopupGenericMessage : PopupBase
{
	[SerializeField]
	protected UILabel 		m_label_title;
	[SerializeField]
	protected UILabel[]		m_label_message;
	[SerializeField]
	protected UILabel[]		m_label_confirm;

	protected System.Action m_on_dismiss;

	public void show(string title, string message, System.Action on_dismiss = null, UIShowSource source = UIShowSource.None)
	{
		// Passes null confirm text so the LABEL_OK default applies.
		show(title, message, null, on_dismiss, source);
	}

	public void show(string title, string message, string text_confirm, System.Action on_dismiss = null, UIShowSource source = UIShowSource.None)
	{
		show(source);
		// Set on every show, so a callback from an earlier show that never dismissed is replaced.
		m_on_dismiss = on_dismiss;

		if ((m_label_title != null) && (!string.IsNullOrEmpty(title)))
		{
			m_label_title.text = title;
		}

		if (m_label_message != null)
		{
			NGUITools.SetActive(m_label_message, !string.IsNullOrEmpty(message));
			UIHelper.set_text(m_label_message, message);
		}

		if (m_label_confirm != null)
		{
			if (text_confirm == null)
			{
				text_confirm = Localization.Get("LABEL_OK");
			}
			UIHelper.set_text(m_label_confirm, text_confirm);
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		
		if (m_on_dismiss != null)
		{
			System.Action callback = m_on_dismiss;
			// Cleared before the call so one callback runs at most once per show.
			m_on_dismiss = null;
			callback();
		}
	}
}
