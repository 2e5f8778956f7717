/// <summary>
/// Toast shown while a premium-currency subscription reward can be collected. A click opens the
/// collect popup.
/// </summary>
public class ToastCurrencyPremiumSubscriptionCollect : ToastBase
{
	public override void on_click()
	{
		base.on_click();
		MonoBehaviourSingleton<PopupManager>.Instance.@get<PopupCurrencyPremiumSubscriptionCollect>().show();
	}

	public override bool is_relevant()
	{
		return CurrencyPremiumSubscription.CanCollect;
	}
}
