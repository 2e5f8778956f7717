/*
 * Toast that offers the premium-currency subscription. It is relevant only while the subscription
 * is available but not active, and once a cooldown has passed since the last dismissal. Dismissal
 * time is saved on click or when the countdown runs out.
 */
using System.Collections;

public class ToastCurrencyPremiumSubscriptionOffer : ToastBase
{
	private const string SAVE_KEY_TIME_DISMISSED = "ToastCurrencyPremiumSubscriptionOffer::TimeDismissed";
	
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
		TimeDismissed = Main.CurrentTime;
		MonoBehaviourSingleton<PopupManager>.Instance.@get<PopupCurrencyPremiumSubscriptionOffer>().show();
	}
	
	public override bool is_relevant()
	{
		if (!CurrencyPremiumSubscription.IsAvailable)
		{
			return false;
		}
		
		if (CurrencyPremiumSubscription.SecondsRemaining > 0.0)
		{
			return false;
		}
		
		// Example: dismissed at time 1000 with a time-off of 3600, it becomes relevant again at
		// 4600.
		return Main.CurrentTime - TimeDismissed >= ABVariables.CURRENCY_PREMIUM_SUBSCRIPTION_TOAST_TIME_OFF.Value;
	}
	
	protected override int fetch_priority()
	{
		return ABVariables.TOAST_PRIORITY_CURRENCY_PREMIUM_SUBSCRIPTION.Value;
	}
	
	protected override void on_show_tweens_finished()
	{
		base.on_show_tweens_finished();
		m_remaining_wait = ABVariables.CURRENCY_PREMIUM_SUBSCRIPTION_TOAST_TIME_ON.Value;
		StartCoroutine(waiting_coroutine());
	}
	
	protected override IEnumerator on_wait()
	{
		// Only the final tick, when the wait has hit zero, counts as a dismissal.
		if (m_remaining_wait <= 0.0f)
		{
			TimeDismissed = Main.CurrentTime;
		}

		yield break;
	}
}
