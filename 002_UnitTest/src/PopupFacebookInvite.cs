/*
 * Shows progress toward the current friend-invite reward and lets the player claim it. Each show
 * recomputes the display from SocialManager. Either the claim button or the invite button is
 * visible, and the bar and label show unclaimed friends capped at the required count. The
 * description says whether the reward is earned. It also writes back how many friends have now
 * been seen. Claiming opens the reward popup with the current reward.
 */
using UnityEngine;
using System.Linq;

public class PopupFacebookInvite : PopupBase
{
	[SerializeField]
	private UIButton						m_button_claim;
	[SerializeField]
	private UIButton						m_button_invite;
	[SerializeField]
	private UILabel							m_label_description;
	[SerializeField]
	private UILabel 						m_label_progress;
	[SerializeField]
	private UISprite 						m_sprite_progress;
	[SerializeField]
	private WidgetPlayerResourceChangeData	m_widget_player_resource;

	public void on_claim_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupReward>().show(MonoBehaviourSingleton<SocialManager>.Instance.CurrentFriendReward, false, UIShowSource.PopupFacebookInviteButtonCollect);
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		refresh();
	}

	private void refresh()
	{
		NGUITools.SetActive(m_button_claim, MonoBehaviourSingleton<SocialManager>.Instance.can_claim_friend_reward());
		// Invite is visible exactly when claim is hidden; reading claim's activeSelf right after
		// setting it keeps the two buttons exclusive.
		NGUITools.SetActive(m_button_invite, !m_button_claim.gameObject.activeSelf);

		// Friends not yet counted toward a claimed reward.
		int friends_left = MonoBehaviourSingleton<SocialManager>.Instance.NumFriends - MonoBehaviourSingleton<SocialManager>.Instance.NumFriendsClaimed;
		PlayerResourceChangeData player_resource_change_data = MonoBehaviourSingleton<SocialManager>.Instance.CurrentFriendReward.PlayerResourceChangeData;

		if (player_resource_change_data == null)
		{
			m_label_progress.text	= string.Empty;
			m_label_description.text = string.Empty;
			m_sprite_progress.fillAmount = 1.0f;
		}
		else
		{
			int friends_required	= MonoBehaviourSingleton<SocialManager>.Instance.NumFriendsRequired;
			// Example: 5 friends, 2 claimed and 2 required give 3 left, progress 2, label "2/2",
			// fill 1.0 and the earned text. With only 1 left it shows "1/2", fill 0.5, and asks
			// for 1 more.
			int friends_progress	= Mathf.Min(friends_left, friends_required);
			m_label_progress.text	= string.Format("{0}/{1}", friends_progress, friends_required);
			// A required count of 0 gives an empty bar instead of dividing by zero.
			m_sprite_progress.fillAmount	= (friends_required > 0) ? (float)friends_progress / (float)friends_required : 0.0f;
			
			if (friends_progress == friends_required)
			{
				m_label_description.text = Localization.Format("DESCRIPTION_EARNED_PLURAL", StringDefinitions.build_string(player_resource_change_data));
			}
			else
			{
				m_label_description.text = Localization.Format("DESCRIPTION_FACEBOOK_INVITE_TO_EARN", 
					StringDefinitions.DISPLAY_NAMES_PLAYER_RESOURCE[player_resource_change_data.PlayerResourceType],
					friends_required - friends_progress);
			}

			// Marks the friends shown now as viewed, on top of those already claimed.
			MonoBehaviourSingleton<SocialManager>.Instance.NumFriendsViewed = MonoBehaviourSingleton<SocialManager>.Instance.NumFriendsClaimed + friends_progress;
		}

		// Runs on both branches, so the widget also receives a null change data.
		m_widget_player_resource.populate(player_resource_change_data, false);
	}
}
