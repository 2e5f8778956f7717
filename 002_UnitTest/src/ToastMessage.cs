/*
 * Generic message toast. request sets the text, optional icon and wait, then shows the toast, and
 * the countdown starts once it has slid in.
 */
using UnityEngine;

public class ToastMessage : ToastBase
{
	[SerializeField] private UISprite m_icon;
	[SerializeField] private UILabel m_message;

	public void request(string message, float wait_duration = -1, string sprite_name = null)
	{
		StopAllCoroutines();		
		// A wait of 0 or less, such as the default -1, falls back to the inspector duration.
		m_remaining_wait = wait_duration > 0 ? wait_duration : m_wait_duration;
		m_message.text = message;

		if (m_icon != null && !string.IsNullOrEmpty(sprite_name))
		{
			m_icon.spriteName = sprite_name;
		}

		show();
	}

	public override bool is_relevant()
	{
		// Stays relevant while time remains, so waiting_coroutine runs for the full requested
		// wait.
		return m_remaining_wait > 0.0f;
	}

	protected override void on_show_tweens_finished()
	{
		base.on_show_tweens_finished();
		StartCoroutine(waiting_coroutine());
	}
}
