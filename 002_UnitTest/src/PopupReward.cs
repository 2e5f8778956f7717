/*
 * Shows a reward and lets the player claim it, optionally after a crate-opening animation.
 * on_show_start closes at once if the reward is missing or claimed; otherwise it plays the crate
 * animation first or reveals directly. When an incent video is available, the reveal offers an
 * exchange reward. A completed video redirect swaps that exchange reward into m_reward and sets
 * Pending, so show_if_pending reopens with the success view. Claiming blocks input, runs flyoffs
 * and closes when they finish.
 */
using UnityEngine;
using System;

/// <summary>
/// Description of PopupReward.
/// </summary>
public class PopupReward : PopupBase
{
	/*============================================================================*/
	/* PUBLIC DELEGATES                                                           */
	/*============================================================================*/

	public static event Action<Reward> on_watch_click_event;

	/*============================================================================*/
	/* PUBLIC PROPERTIES                                                          */
	/*============================================================================*/

	/// <summary>
	/// Indicates whether this popup is pending.
	/// </summary>
	public static bool Pending { get; set; }

	/*============================================================================*/
	/* PUBLIC                                                                     */
	/*============================================================================*/

	/// <summary>
	/// If this popup is pending and we can show it, go ahead and do so.
	/// </summary>
	/// <returns>Whether this popup was or will be shown.</returns>
	public static bool show_if_pending()
	{
		if (Pending == false || TutorialManager.Instance.is_any_active() == true)
		{
			return false;
		}

		// The popup reopens with whatever m_reward is already stored, such as the exchange reward
		// set by on_web_redirect_complete.
		PopupManager.Instance.@get<PopupReward>().show();
		Pending = false;

		return true;
	}

	/// <summary>
	/// Called when a player clicks on the 'Claim' button from this popup.
	/// </summary>
	public void on_claim_click()
	{
		disable_input(this);

		// A failed claim closes immediately, with no flyoffs and no callback.
		if (m_reward.claim() == false)
		{
			dismiss();
			return;
		}

		// Input stays blocked until on_flyoffs_complete runs after the flyoff duration.
		float flyoff_duration = MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, m_reward.PlayerResourceType, m_reward.PlayerResourceChangeData.Amount);
		GameHelper.wait_to_call(this, on_flyoffs_complete, flyoff_duration);

		if(m_callback != null)
		{
			m_callback(m_reward);
		}
	}

	/// <summary>
	/// Called when a player clicks on the 'Watch' button from this popup.
	/// </summary>
	public void on_watch_click()
	{
		// Dismissing first resets m_incent_successful, so only the redirect result below can set
		// it again.
		dismiss();
		MonoBehaviourSingleton<PopupManager>.Instance.web_redirect(this, WebRedirectDestination.VideoProvider, WebRedirectSource.IncentRewardCrate);

		if (on_watch_click_event != null)
		{
			on_watch_click_event(m_reward);
		}
	}

	/// <summary>
	/// Called when the web redirect completes.
	/// </summary>
	/// <param name="points">How many points were assigned upon watching the provider's banner ad.</param>
	public override bool on_web_redirect_complete(int points = 0)
	{
		// Any positive point count means the video completed; zero or less leaves the reward
		// unchanged and returns false.
		bool incent_complete = points > 0;

		if(incent_complete == true)
		{
			++MonoBehaviourSingleton<RewardManager>.Instance.NumRewardsExchanged;

			// The exchange reward replaces the original. The flag makes the next show_reward pick
			// the success view, and on_dismiss_start clears it.
			m_reward = m_reward_incent;
			m_reward_incent = null;
			m_incent_successful = true;
			Pending = true;
		}

		return incent_complete;
	}

	/// <summary>
	/// Overwritten to trigger clicking on our 'claim' button when pressing the
	/// hardware back button on Android.
	/// </summary>
	public override bool navigate_backwards()
	{
		// Back acts as claim unless input is blocked, for example after a claim has already
		// disabled input.
		validate_disable_input_requests();

		if (m_disable_input_requests.Count > 0)
		{
			return false;
		}

		on_claim_click();
		return true;
	}

	public void show(Reward reward, bool show_reward_crate, UIShowSource source)
	{
		m_reward = reward;
		m_show_reward_crate = show_reward_crate;

		// Each show clears the callback, so it never carries over between showings.
		m_callback = null;

		show(source);
	}

	/*============================================================================*/
	/* PROTECTED                                                                  */
	/*============================================================================*/

	/// <summary>
	/// Called before the show animations play.
	/// </summary>
	protected override void on_show_start()
	{
		base.on_show_start();

		// Checked here, not in show, so a popup reopened through show_if_pending also closes on a
		// missing or claimed reward.
		if(m_reward == null || m_reward.Claimed == true)
		{
			dismiss();
			return;
		}

		// The reveal display stays hidden until a crate finishes opening; a direct reveal never
		// shows it.
		NGUITools.SetActive(m_display_reveal, false);

		if(m_show_reward_crate == true)
		{
			show_reward_crate_animation();
		}
		else
		{
			show_reward();
		}
	}

	/// <summary>
	/// Called when closing
	/// </summary>
	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		m_incent_successful = false;
	}

	/*============================================================================*/
	/* PRIVATE                                                                    */
	/*============================================================================*/

	private void show_reward()
	{
		// Premium and soft currency use the currency widget; every other resource type uses the
		// token widget.
		switch (m_reward.PlayerResourceType)
		{
			case PlayerResourceType.CurrencyPremium:
			case PlayerResourceType.CurrencySoft:
				NGUITools.SetActive(m_widget_token, false);
				NGUITools.SetActive(m_widget_currency, true);
				m_widget_currency.populate(m_reward.PlayerResourceChangeData);
				break;
			default:
				NGUITools.SetActive(m_widget_currency, false);
				NGUITools.SetActive(m_widget_token, true);
				m_widget_token.populate(m_reward.PlayerResourceChangeData);
				break;
		}

		switch (m_reward.PlayerResourceType)
		{
			case PlayerResourceType.CurrencyPremium:
			case PlayerResourceType.CurrencySoft:
				m_label_description.text = Localization.Format("DESCRIPTION_YOU_GOT", StringDefinitions.build_string(m_reward.PlayerResourceChangeData));
				break;
			default:
				m_label_description.text = StringDefinitions.DESCRIPTIONS_PLAYER_RESOURCE[m_reward.PlayerResourceType];
				break;
		}

		// Reset on each reveal so an exchange offer from an earlier reward isn't carried over.
		m_reward_incent = null;

		// No exchange is offered for VIP or VIPTime rewards.
		if (RewardManager.Instance.IsIncentAvailable == true &&
			m_reward.PlayerResourceType != PlayerResourceType.VIP &&
			m_reward.PlayerResourceType != PlayerResourceType.VIPTime)
		{
			m_reward_incent = RewardManager.Instance.fetch_exchange_reward(m_reward, PlayerResourceSource.AdVideo);
		}

		// The three views are exclusive, in priority order: success if the last video paid out,
		// else the offer if an exchange reward exists, else the default view.
		NGUITools.SetActive(m_display_incent_success, m_incent_successful);
		NGUITools.SetActive(m_display_incent_offer, (m_display_incent_success.activeSelf == false) && (m_reward_incent != null));
		NGUITools.SetActive(m_display_default, (m_display_incent_success.activeSelf == false) && (m_display_incent_offer.activeSelf == false));
		NGUITools.SetActive(m_display_reward_crate, false);
	}

	private void show_reward_crate_animation()
	{
		m_label_description.text = Localization.Get("PHRASE_OPENING_REWARD_CRATE");
		NGUITools.SetActive(m_display_incent_success, false);
		NGUITools.SetActive(m_display_incent_offer, false);
		NGUITools.SetActive(m_display_default, false);
		NGUITools.SetActive(m_display_reward_crate, true);
		NGUITools.SetActive(m_widget_currency, false);
		NGUITools.SetActive(m_widget_token, false);

		// The reveal waits for the duration returned by the open animation.
		m_widget_reward_crate.populate(m_reward.Tier);
		float duration = m_widget_reward_crate.play_open_animation();

		GameHelper.wait_to_call(this, on_reward_crate_open_complete, duration);
	}

	private void on_reward_crate_open_complete()
	{
		// Only the crate path turns on the reveal display before showing the reward.
		NGUITools.SetActive(m_display_reveal, true);
		show_reward();
	}

	/// <summary>
	/// Bring the player back to whatever it was doing if this was triggered
	/// from the Shop.
	/// </summary>
	private void on_flyoffs_complete()
	{
		enable_input(this);
		dismiss();

		// Only premium currency opens the shop after claiming, at the A/B-configured hyperlink;
		// every other type just closes.
		switch (m_reward.PlayerResourceType)
		{
			case PlayerResourceType.CurrencyPremium:
				{
					MonoBehaviourSingleton<ScreenManager>.Instance.@get<ScreenShop>().show(ABVariables.SHOP_HYPERLINK_REWARD_CRATE.Value, UIShowSource.PopupRewardButtonClaim);
					break;
				}
		}
	}

	/*============================================================================*/
	/* PRIVATE VARIABLES                                                          */
	/*============================================================================*/

	[SerializeField] private GameObject m_display_default = null;
	[SerializeField] private GameObject m_display_incent_offer = null;
	[SerializeField] private GameObject m_display_incent_success = null;
	[SerializeField] private GameObject m_display_reveal = null;
	[SerializeField] private GameObject m_display_reward_crate = null;

	[SerializeField] private UILabel m_label_description = null;

	[SerializeField] private WidgetPlayerResourceChangeData m_widget_currency = null;
	[SerializeField] private WidgetPlayerResourceChangeData m_widget_token = null;
	[SerializeField] private WidgetRewardCrate m_widget_reward_crate = null;

	private Action<Reward> m_callback = null;

	private Reward m_reward = null;
	private Reward m_reward_incent = null;

	private bool m_incent_successful = false;
	private bool m_show_reward_crate = false;
}
