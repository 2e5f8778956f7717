using System;
using UnityEngine;

/// <summary>
/// Yes/no question; the confirm and decline buttons run the callbacks given to show.
/// </summary>
public class PopupConfirmation : PopupBase
{
	/// <summary>
	/// Editor only: report the answer with the popup's title and message.
	/// </summary>
	public static event Action<string, string> editor_on_popup_confirmation_confirm_event;
	public static event Action<string, string> editor_on_popup_confirmation_decline_event;

	[SerializeField] protected UILabel m_label_title;
	[SerializeField] protected UILabel[] m_label_message;
	[SerializeField] protected UILabel[] m_label_confirm;
	[SerializeField] protected UILabel[] m_label_decline;
	/// <summary>
	/// Off for popups that stay up after confirming, such as PopupRejoinGame while it reconnects.
	/// </summary>
	[SerializeField] protected bool m_dismiss_on_confirm = true;

	private string m_title;
	private string m_message;
	private Action m_on_confirm;
	private Action m_on_decline;

	public void show(string title, string message, Action on_confirm, UIShowSource source)
	{
		show(title, message, null, null, on_confirm, null, source);
	}

	public void show(string title, string message, Action on_confirm = null, Action on_decline = null, UIShowSource source = UIShowSource.Untracked)
	{
		show(title, message, null, null, on_confirm, on_decline, source);
	}

	/// <summary>
	/// A null title or button text leaves the prefab's text in place.
	/// </summary>
	public void show(string title, string message, string text_confirm, string text_decline, Action on_confirm = null, Action on_decline = null, UIShowSource source = UIShowSource.Untracked)
	{
		show(source);
		m_title = title;
		m_message = message;
		m_on_confirm = on_confirm;
		m_on_decline = on_decline;

		if (m_label_title != null && !string.IsNullOrEmpty(title))
		{
			m_label_title.text = title;
		}
		if (m_label_message != null)
		{
			UIHelper.set_text(m_label_message, message);
		}
		if (m_label_confirm != null && text_confirm != null)
		{
			UIHelper.set_text(m_label_confirm, text_confirm);
		}
		if (m_label_decline != null && text_decline != null)
		{
			UIHelper.set_text(m_label_decline, text_decline);
		}
	}

	/// <summary>
	/// Dismisses first, so a popup the callback shows is not covered by this one.
	/// </summary>
	public virtual void on_confirm_click()
	{
		Action on_confirm = m_on_confirm;
		m_on_confirm = null;
		m_on_decline = null;
		if (m_dismiss_on_confirm)
		{
			dismiss();
		}
		if (on_confirm != null)
		{
			on_confirm();
		}
		if (Application.isEditor && editor_on_popup_confirmation_confirm_event != null)
		{
			editor_on_popup_confirmation_confirm_event(m_title, m_message);
		}
	}

	public virtual void on_decline_click()
	{
		Action on_decline = m_on_decline;
		m_on_confirm = null;
		m_on_decline = null;
		dismiss();
		if (on_decline != null)
		{
			on_decline();
		}
		if (Application.isEditor && editor_on_popup_confirmation_decline_event != null)
		{
			editor_on_popup_confirmation_decline_event(m_title, m_message);
		}
	}
}
