/*
 * Popup that grants a fixed premium reward taken from an AB variable. show_if_pending opens it
 * once when Pending is set and no tutorial is active. Collecting, by button or back navigation,
 * adds the currency, plays flyoffs from the reward label and dismisses after their duration.
 */
using UnityEngine;

public class PopupNotificationRewardCurrencyPremium : PopupBase
{
	[SerializeField] UILabel m_label_description;
	[SerializeField] UILabel m_label_reward;

	public static bool Pending { get; set; }

	public static bool show_if_pending()
	{
		if (!Pending || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return false;
		}
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotificationRewardCurrencyPremium>().show();
		Pending = false;
		return true;
	}

	/// <summary>
	/// Back navigation is refused while input-disable requests remain, which stops a second collect
	/// during the flyoffs; otherwise it collects and reports the back action as handled.
	/// </summary>
	public override bool navigate_backwards()
	{
		validate_disable_input_requests();
		if (m_disable_input_requests.Count > 0)
		{
			return false; // waiting for flyoffs to complete
		}
		on_collect_click();
		return true;
	}

	public void on_collect_click()
	{
		disable_input(this);
		// Input is disabled before the grant so repeated clicks cannot add the reward twice.
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(PlayerResourceType.CurrencyPremium, ABVariables.NOTIFICATIONS_CHURN_RETURN_CURRENCY_PREMIUM_REWARD.Value, PlayerResourceSource.Tutorial);

		float duration = MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencyPremium, ABVariables.NOTIFICATIONS_CHURN_RETURN_CURRENCY_PREMIUM_REWARD.Value, delay:0.0f, start:m_label_reward.transform);
		GameHelper.wait_to_call(this, on_flyoffs_complete, duration, false);
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		m_label_reward.text = StringDefinitions.build_string(PlayerResourceType.CurrencyPremium, ABVariables.NOTIFICATIONS_CHURN_RETURN_CURRENCY_PREMIUM_REWARD.Value, 0, 2);
		m_label_description.text = Localization.Format("DESCRIPTION_NOTIFICATION_REWARD_01", m_label_reward.text);
	}

	void on_flyoffs_complete()
	{
		enable_input(this);
		dismiss();
	}
}
