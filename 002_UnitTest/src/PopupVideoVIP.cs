/*
 * Offers a VIP reward, either points or time, for watching a video. show(reward, source) stores a
 * Reward, and on_show_start picks the points or time display, the offer or success display, and a
 * matching description. A rewarding redirect sets the success flag and Pending, so show_if_pending
 * can reopen the popup in its success state with the same stored reward. Claiming calls
 * Reward.claim, plays flyoffs with input disabled, then dismisses and opens the VIP screen.
 */
using UnityEngine;
using System;

/*=========================================================================================================================================*\
|* %POPUP%: Gets an incent for watching a video VIP
\*=========================================================================================================================================*/

public class PopupVideoVIP : PopupBase
{
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Static Vars                                                                                                                       |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	public static event Action on_decline_click_event;
	public static event Action on_watch_click_event;

	/// <summary>
	/// Raised by a rewarding redirect and cleared by show_if_pending after it reopens the popup.
	/// </summary>
	public static bool Pending{ get; set; }	

	public static bool show_if_pending()
	{									
		// Returns false without clearing Pending when nothing is waiting or a tutorial is active,
		// so the reopen can be retried later.
		if(!Pending || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
			return false;
           
		// The parameterless show relies on m_incent_reward still holding the reward from the
		// earlier show(reward, source) call.
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupVideoVIP>().show();
		Pending = false;

		return true;
	}

	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Inspector Vars                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/
	
	[SerializeField] private GameObject m_display_incent_offer;
	[SerializeField] private GameObject m_display_incent_success;
	[SerializeField] private GameObject m_display_vip_points;
	[SerializeField] private GameObject m_display_vip_time;

	[SerializeField] private UILabel m_label_vip_points;
	[SerializeField] private UILabel[] m_label_description;
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Private Vars                                                                                                                      |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	private Reward m_incent_reward = null;
	private bool m_incent_successful = false;
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Public Methods                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	// Claim incent
	public void on_claim_click()
	{
		// The reward is claimed before the flyoffs, which animate the resource type and amount
		// taken from its change data.
		m_incent_reward.claim();
		
		// Flyoffs
		disable_input();
		float flyoff_duration = MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(
			this,
			m_incent_reward.PlayerResourceType, 
			(double)m_incent_reward.PlayerResourceChangeData.Amount
		);
		// Input stays disabled for the returned flyoff duration. on_flyoffs_complete then
		// re-enables it, dismisses and opens the VIP screen.
		GameHelper.wait_to_call(this, on_flyoffs_complete, flyoff_duration);
	}
	
	// Decline incent
	public void on_decline_click()
	{
		dismiss();
		
		if(on_decline_click_event != null)
			on_decline_click_event();
	}
	
	// Watch video
	public void on_watch_click()
	{		
		// Dismissing first also clears the success flag through on_dismiss_start. Only a rewarding
		// redirect sets it again.
		dismiss();
		
		// Video goes here
		MonoBehaviourSingleton<PopupManager>.Instance.web_redirect(this, WebRedirectDestination.VideoProvider, WebRedirectSource.IncentRewardCrate);
		
		if(on_watch_click_event != null)
			on_watch_click_event();
	}

	// Handle web redirect complete
	public override bool on_web_redirect_complete(int points = 0)
	{
		// Points of 0, the default, or below mean no reward and change nothing. Any positive value
		// marks success and queues the reopen.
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
		
        // While input-disable requests remain, back does nothing. Otherwise it claims after a
        // successful watch and declines in every other case.
        if(m_disable_input_requests.Count > 0)
			return false;
		
		if(m_incent_successful)
			on_claim_click();
		else
			on_decline_click();
		
		return true;
	}

	// Show with specified incent
	public void show(Reward incent_reward, UIShowSource source = UIShowSource.Untracked)
	{
		// Without a reward set here, on_show_start dismisses the popup as soon as it begins.
		m_incent_reward = incent_reward;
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
		if(m_incent_reward == null)
		{
			dismiss();
			return;
		}

		// VIP points
		m_label_vip_points.text = StringDefinitions.double_to_string(m_incent_reward.PlayerResourceChangeData.Amount, 2, true);
		NGUITools.SetActive(m_display_vip_points, m_incent_reward.PlayerResourceType == PlayerResourceType.VIP);
		NGUITools.SetActive(m_display_vip_time, !m_display_vip_points.gameObject.activeSelf);
	
		// Displays
		NGUITools.SetActive(m_display_incent_success, m_incent_successful);
		// The offer display mirrors the success display just set. The description below likewise
		// shows the built reward text on success and a points or time prompt otherwise.
		NGUITools.SetActive(m_display_incent_offer, !m_display_incent_success.gameObject.activeSelf);
		
		// Descriptions
		if(m_incent_successful)
			UIHelper.set_text(m_label_description, StringDefinitions.build_string(m_incent_reward.PlayerResourceChangeData, 0, 2, true));
		else
			UIHelper.set_text(m_label_description, Localization.Get(m_incent_reward.PlayerResourceType == PlayerResourceType.VIP ? "DESCRIPTION_VIP_WATCH_VIDEO_POINTS" : "DESCRIPTION_VIP_WATCH_VIDEO_TIME"));
	}

	// Called when the popup begins dismissing
	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		
		// Clearing here makes every later show open in the offer state unless a rewarding redirect
		// comes first.
		m_incent_successful = false;
	}
	
	// Called when flyoffs complete and popup begins to dismiss itself
	private void on_flyoffs_complete()
	{
		enable_input();
		dismiss();
		
		// Unlike the plain incent popup, every claim ends on the VIP screen, whatever the resource
		// type.
		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenVIP>().show();
	}
}
