/*
 * Offers a reward for watching a video and, after a successful watch, lets the player claim it.
 * show(data, source) stores the reward, and on_show_start fills either the currency widget or the
 * token widget and picks the offer display or the success display. Watching dismisses the popup
 * and starts the web redirect. If on_web_redirect_complete then gets positive points, it marks
 * success and sets Pending, so show_if_pending can reopen the popup later in its success state
 * with the stored reward. Claiming grants the reward, plays flyoffs with input disabled, then
 * dismisses.
 */
using UnityEngine;
using System;

/*=========================================================================================================================================*\
|* %POPUP%: Gets an incent for watching a video
\*=========================================================================================================================================*/

public class PopupVideoIncent : PopupBase
{
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Static Vars                                                                                                                       |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	public static event Action on_decline_click_event;
	public static event Action on_watch_click_event;

	/// <summary>
	/// Set by a rewarding video redirect and cleared by show_if_pending once the popup is reopened.
	/// </summary>
	public static bool Pending{ get; set; }	

	public static bool show_if_pending()
	{									
		// Nothing happens while no video reward is waiting or a tutorial is active. Pending stays
		// set in that case, so a later call can still show the popup.
		if(!Pending || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
			return false;
           
		// The parameterless show reuses the reward stored by the earlier show(data, source) call,
		// since nothing in this class clears m_incent.
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupVideoIncent>().show();
		Pending = false;

		return true;
	}

	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Inspector Vars                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/
	
	[SerializeField] private GameObject m_display_incent_offer;
	[SerializeField] private GameObject m_display_incent_success;
	
	[SerializeField] private UILabel m_label_description;

	[SerializeField] private WidgetPlayerResourceChangeData m_widget_currency;
	[SerializeField] private WidgetPlayerResourceChangeData m_widget_token;
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Private Vars                                                                                                                      |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	private PlayerResourceChangeData m_incent = null;
	/// <summary>
	/// True from a rewarding redirect until the next on_dismiss_start. It selects the success
	/// display and makes back navigation claim instead of decline.
	/// </summary>
	private bool m_incent_successful = false;
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Public Methods                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	// Claim incent
	public void on_claim_click()
	{
		// The stored reward is credited with the ad-video source before the flyoffs start, so the
		// amount is granted even though the popup stays open for the animation.
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(
			m_incent, PlayerResourceSource.AdVideo
		);
		
		// Flyoffs
		disable_input();
		float flyoff_duration = MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(
			this,
			m_incent.PlayerResourceType, 
			(double)m_incent.Amount
		);
		// The popup stays open with input disabled for the flyoff duration returned above.
		// on_flyoffs_complete then re-enables input and dismisses.
		GameHelper.wait_to_call(this, on_flyoffs_complete, flyoff_duration);
	}
	
	// Decline incent
	public void on_decline_click()
	{
		// Dismisses first, then notifies any on_decline_click_event subscribers.
		dismiss();
		
		if(on_decline_click_event != null)
			on_decline_click_event();
	}
	
	// Watch video
	public void on_watch_click()
	{		
		// The popup is dismissed before the redirect, and on_dismiss_start clears
		// m_incent_successful. Success can only be set again by on_web_redirect_complete.
		dismiss();
		
		// Video goes here
		MonoBehaviourSingleton<PopupManager>.Instance.web_redirect(this, WebRedirectDestination.VideoProvider, WebRedirectSource.IncentRewardCrate);
		
		if(on_watch_click_event != null)
			on_watch_click_event();
	}

	// Handle web redirect complete
	public override bool on_web_redirect_complete(int points = 0)
	{
		// Only a positive point count counts as success. For example, points 0 (the default)
		// returns false and leaves Pending and the success flag untouched, while points 5 marks
		// success and queues the popup to reopen.
		bool available = points > 0;
        if (available)
		{
			m_incent_successful = true;
			Pending = true;
		}
		
		return available;
	}
	
	public override bool navigate_backwards()
	{
		validate_disable_input_requests();
		
        // Back is refused while m_disable_input_requests still holds entries. Otherwise a
        // successful watch is claimed and anything else counts as a decline, so back always ends
        // in one of the two outcomes.
        if(m_disable_input_requests.Count > 0)
			return false;
		
		if(m_incent_successful)
			on_claim_click();
		else
			on_decline_click();
		
		return true;
	}

	// Show with specified incent
	public void show(PlayerResourceChangeData player_resource_change_data, UIShowSource source = UIShowSource.Untracked)
	{
		// Must be set before show so that on_show_start has a reward to display. If it is null,
		// the popup dismisses itself as soon as it starts showing.
		m_incent = player_resource_change_data;
		show(source);
	}

	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Private Methods                                                                                                                   |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	// Called when the popup begins showing
	protected override void on_show_start()
	{
		base.on_show_start();
		
		// You need to specify an incent to view this popup
		if(m_incent == null)
		{
			dismiss();
			return;
		}
		
		// Populate!
		switch(m_incent.PlayerResourceType)
		{
			// Premium and soft currency use the currency widget, every other resource type uses
			// the token widget, and the unused widget is hidden.
			case PlayerResourceType.CurrencyPremium:
			case PlayerResourceType.CurrencySoft:
				NGUITools.SetActive(m_widget_token, false);
				NGUITools.SetActive(m_widget_currency, true);
				m_widget_currency.populate(m_incent);
			break;
			default:
				NGUITools.SetActive(m_widget_currency, false);
				NGUITools.SetActive(m_widget_token, true);
				m_widget_token.populate(m_incent);
			break;
		}
		
		// Text
		switch(m_incent.PlayerResourceType)
		{
			case PlayerResourceType.CurrencyPremium:
			case PlayerResourceType.CurrencySoft:
				// Currency rewards get a formatted line built from the reward itself. Other types
				// take a fixed description looked up by resource type.
				m_label_description.text = Localization.Format("DESCRIPTION_YOU_GOT", StringDefinitions.build_string(m_incent, 0, 2, true));
			break;
			default:
				m_label_description.text = StringDefinitions.DESCRIPTIONS_PLAYER_RESOURCE[m_incent.PlayerResourceType];
			break;
		}
		
		// Displays
		NGUITools.SetActive(m_display_incent_success, m_incent_successful);
		// The offer display is the inverse of the success display just set, so exactly one of the
		// two is visible.
		NGUITools.SetActive(m_display_incent_offer, !m_display_incent_success.gameObject.activeSelf);
	}

	// Called when the popup begins dismissing
	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		
		// Resetting here means any later show starts in the offer state unless a new rewarding
		// redirect arrives first.
		m_incent_successful = false;
	}
	
	// Called when flyoffs complete and popup begins to dismiss itself
	private void on_flyoffs_complete()
	{
		enable_input();
		dismiss();
		
		// Only premium currency leads on to the shop screen after claiming. Other resource types
		// just close the popup.
		switch (m_incent.PlayerResourceType)
		{
		case PlayerResourceType.CurrencyPremium:
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenShop>().show(ABVariables.SHOP_HYPERLINK_VIDEO_INCENT.Value, UIShowSource.PopupVideoIncentButtonClaim);
			break;
		}
	}
}
