/*
 * Keeps the achievements, leaderboards and shop screens locked until a tutorial announces
 * multiplayer content. When the tutorial is already completed, register unlocks this content at
 * once. Otherwise it locks the screens and waits on tutorial-dismiss and heartbeat events. The
 * tutorial is shown once the player is out of battle, a main screen is showing and
 * TutorialPermissions is complete. Showing it unlocks the content immediately, and confirming
 * grants any tutorial reward before completing.
 */
using UnityEngine;

/// <summary>
/// Shows the new multi-player modes are unlocked
/// </summary>
public class TutorialUnlockedMultiplayer : TutorialBase
{
	[SerializeField]
	private UILabel m_label_reward;

	/// <summary>
	/// Set when the confirm click starts the reward flyoff, so repeated clicks cannot grant the
	/// reward twice. It is reset in on_show_start.
	/// </summary>
	private bool m_waiting_to_complete;

	#region Registration/Trigger Methods

	/// <summary>
	/// Registers for sync events to trigger the tutorial
	/// </summary>
	public static void register()
	{
		// if the device has the tutorial locked but it's completed, unlock the multiplayer content
		if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>())
		{
			unlock_content();
		}
		else
		{
			ScreenAchievements.IsLocked = true;
			ScreenLeaderboards.IsLocked = true;
			ScreenShop.IsLocked = true;

			TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
			TutorialManager.on_tutorial_heartbeat_event += on_tutorial_heartbeat_listener;
		}
	}

	#endregion

	#region Button Callbacks

	public void on_confirm_click()
	{
		if (m_waiting_to_complete)
		{
			return;
		}

		PlayerResourceChangeData resource_data = MonoBehaviourSingleton<TutorialManager>.Instance.TutorialReward;
		// A null or zero reward completes immediately and grants nothing.
		if (resource_data == null || resource_data.Amount == 0)
		{
			complete();
		}
		else
		{
			// The reward is added right away, and the returned flyoff duration only delays the
			// call to complete.
			float flyoff_duration = MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, MonoBehaviourSingleton<TutorialManager>.Instance.TutorialReward, 0f, m_label_reward.transform);
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(resource_data, PlayerResourceSource.Tutorial);

			m_waiting_to_complete = true;
			GameHelper.wait_to_call(this, complete, flyoff_duration, false);
		}
	}

	#endregion

	protected override void on_show_start()
	{
		base.on_show_start();

		m_waiting_to_complete = false;

		PlayerResourceChangeData resource_data = MonoBehaviourSingleton<TutorialManager>.Instance.TutorialReward;
		// The label is hidden only when the reward is null; a zero amount is still shown as "0".
		NGUITools.SetActive(m_label_reward, resource_data != null);
		if (resource_data != null)
		{
			m_label_reward.text = resource_data.Amount.ToString();
		}

		// Content unlocks as soon as the tutorial shows, before the player confirms.
		unlock_content();
	}

	/// <summary>
	/// Unlocks screens/bottom hud items for all multiplayer content
	/// </summary>
	public static void unlock_content()
	{
		ScreenAchievements.IsLocked = false;
		ScreenLeaderboards.IsLocked = false;
		ScreenShop.IsLocked = false;
		HUDBottom.ShouldShowMultiplayerContent = true;
		HUDTop.ShouldShowMultiplayerContent = true;
		ScreenHome.ShouldShowMultiplayerContent = true;
	}

	#region Listeners

	private static void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		unsubscribe_and_show();
	}

	private static void on_tutorial_heartbeat_listener()
	{
		unsubscribe_and_show();
	}

	/// <summary>
	/// A failed check keeps both listeners attached, so a later heartbeat or dismiss retries.
	/// </summary>
	private static void unsubscribe_and_show()
	{
		if (Main.BattleManager.IsInBattle)
		{
			return;
		}

		if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
		{
			return;
		}

		if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialPermissions>())
		{
			return;
		}

		TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event -= on_tutorial_heartbeat_listener;

		MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialUnlockedMultiplayer>();
	}

	#endregion
}
