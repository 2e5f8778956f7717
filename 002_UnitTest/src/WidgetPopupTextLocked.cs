using System;
using UnityEngine;

/// <summary>
/// Pooled pop-up label that appears at an anchor, hides itself after the show tween plus
/// m_hide_delay, and then reports to the callback.
/// </summary>
public class WidgetPopupTextLocked : ResourceBase
{
	[SerializeField] private float m_hide_delay = 0;
	[SerializeField] private UILabel m_label = null;
	[SerializeField] private UITweener m_tween_show = null;
	[SerializeField] private UITweener m_tween_hide = null;

	private Action<WidgetPopupTextLocked> m_callback;
	private Transform m_transform;

	public Transform Anchor { get; private set; }

	/// <summary>
	/// Clears the anchor and returns this instance to the resource pool.
	/// </summary>
	public override void return_to_pool()
	{
		base.return_to_pool();
		Anchor = null;
	}

	/// <summary>
	/// Shows the text at the anchor.
	/// </summary>
	/// <param name="text">Text.</param>
	public void show(Transform anchor, string text, Action<WidgetPopupTextLocked> callback = null)
	{
		m_callback = callback;

		Anchor = anchor;
		// A null anchor finishes straight away, and the callback still runs, so the caller can
		// return this instance to the pool.
		if (Anchor == null)
		{
			NGUITools.SetActive(this, false);
			if (m_callback != null)
				m_callback(this);
			return;
		}

		NGUITools.SetActive(this, true);

		m_transform.position = Anchor.position;
		m_label.text = text;
		UIHelper.reset_tween(m_tween_hide);
		float delay = m_hide_delay + UIHelper.play_tween(m_tween_show);
		GameHelper.wait_to_call(this, () => hide(), delay, false);
	}

	/// <summary>
	/// Hides this instance.
	/// </summary>
	public void hide()
	{
		// An enabled hide tween means hiding is already underway, so repeated calls do not restart
		// it.
		if (m_tween_hide.enabled)
			return;
		// Cancels the pending auto-hide from show, so on_hide_complete runs only once.
		StopAllCoroutines();
		m_tween_show.enabled = false;
		float delay = UIHelper.play_tween(m_tween_hide);
		GameHelper.wait_to_call(this, () => on_hide_complete(), delay, false);
	}
	
	/// <summary>
	/// Called when the hide function has finished its busy time.
	/// </summary>
	private void on_hide_complete()
	{
		NGUITools.SetActive(this, false);
		if(m_callback != null)
			m_callback(this);
	}

	/// <summary>
	/// Called when [awake].
	/// </summary>
	private void Awake()
	{

		m_transform = transform;
	}
}
