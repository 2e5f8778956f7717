/*
 * Offer-wall toast with AB-tuned priority and on-screen time. A click saves the current date as
 * the dismissal date and redirects to the offer wall. The countdown running out also saves the
 * date.
 */
using System;
using System.Collections;

public class ToastOfferWall : ToastBase
{
	private const string SAVE_KEY_DATE_DISMISSED = "ToastFreeGems::DateDismissed";
	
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
	
	public override void on_click()
	{
		base.on_click();
		DateDismissed = Main.Date;
		MonoBehaviourSingleton<PopupManager>.Instance.web_redirect(UIManager.Toaster, WebRedirectDestination.OfferWall, WebRedirectSource.FreeCurrencyPremium);
	}
	
	public override bool is_relevant()
	{
		return false;
	}
	
	protected override int fetch_priority()
	{
		return ABVariables.TOAST_PRIORITY_OFFER_WALL.Value;
	}
	
	protected override void on_show_tweens_finished()
	{
		base.on_show_tweens_finished();
		m_remaining_wait = ABVariables.OFFER_WALL_TOAST_TIME_ON.Value;
		StartCoroutine(waiting_coroutine());
	}
	
	protected override IEnumerator on_wait()
	{
		// Only the final tick, when the wait reaches zero, stores the date.
		if (m_remaining_wait <= 0.0f)
		{
			DateDismissed = Main.Date;
		}

		yield break;
	}
}
