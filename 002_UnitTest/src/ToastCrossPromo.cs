/*
 * Cross-promotion toast with AB-tuned priority and on-screen time. The current date is saved as
 * the dismissal date when the toast is clicked or when its countdown runs out.
 */
using System;
using System.Collections;
using UnityEngine;

public class ToastCrossPromo : ToastBase
{
	public const string PLACEMENT = "toast";
	private const string SAVE_KEY_DATE_DISMISSED = "ToastCrossPromo::DateDismissed";
	[SerializeField] private UITexture m_cross_promo_texture;

	private DateTime DateDismissed
	{
		get
		{
			return SaveSystem.get_date(SAVE_KEY_DATE_DISMISSED);
		}
		set
		{
			SaveSystem.set_date(SAVE_KEY_DATE_DISMISSED, value);
		}
	}

	public override void show()
	{
		base.show();
	}

	public override void on_click()
	{
		base.on_click();
		DateDismissed = Main.Date;
	}

	public override bool is_relevant()
	{
		return false;
	}

	protected override int fetch_priority()
	{
		return ABVariables.TOAST_PRIORITY_CROSS_PROMO.Value;
	}

	protected override void on_show_tweens_finished()
	{
		base.on_show_tweens_finished();
		// Replaces the inspector wait with the AB-configured on-screen time before the countdown
		// starts.
		m_remaining_wait = ABVariables.CROSS_PROMO_TOAST_TIME_ON.Value;
		StartCoroutine(waiting_coroutine());
	}

	protected override void on_dismiss_tweens_finished()
	{
		base.on_dismiss_tweens_finished();
	}

	protected override IEnumerator on_wait()
	{
		// Only the final tick, when the wait has reached zero, records the dismissal date.
		if (m_remaining_wait <= 0.0f)
		{
			DateDismissed = Main.Date;
		}

		yield break;
	}
}
