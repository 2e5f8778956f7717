/// <summary>
/// Tells the player which device permissions the game asks for. It follows TutorialDisplayName on
/// a main screen, and TutorialUnlockedMultiplayer waits for it.
/// </summary>
public class TutorialPermissions : TutorialBase
{
	#region Registration/Trigger Methods

	public static void register()
	{
		if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialPermissions>())
		{
			return;
		}

		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event += on_tutorial_heartbeat_listener;
	}

	#endregion

	#region Button Callbacks

	public void on_confirm_click()
	{
		complete();
	}

	#endregion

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
	/// Every check must pass on the same call; a failed one leaves the listeners for the next
	/// heartbeat or dismissal.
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

		if (MonoBehaviourSingleton<TutorialManager>.Instance.is_ui_busy())
		{
			return;
		}

		if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialDisplayName>())
		{
			return;
		}

		TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event -= on_tutorial_heartbeat_listener;

		MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialPermissions>();
	}

	#endregion
}
