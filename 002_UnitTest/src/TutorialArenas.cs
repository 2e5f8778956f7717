/// <summary>
/// Shows the arenas tutorial after the player's arena level changes, once the player is on the home
/// screen, outside battle, with the multiplayer unlock tutorial finished. register hooks static
/// listeners only while the tutorial is incomplete. The level-change listener records both levels,
/// and every tutorial dismissal or heartbeat retries unsubscribe_and_show. Once shown, the tutorial
/// completes when a ScreenArenas is dismissed.
/// </summary>
public class TutorialArenas : TutorialBase
{
	/// <summary>
	/// -1 means no level change has been seen; both fields must hold a real level before the
	/// tutorial can show.
	/// </summary>
	private static int s_training_arena_level = -1;

	private static int s_first_arena_level = -1;

	public static void register()
	{
		if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialArenas>())
		{
			TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
			TutorialManager.on_tutorial_heartbeat_event += on_tutorial_heartbeat_listener;
			Main.PlayerProfileManager.on_arena_level_changed_event += on_arena_level_changed_listener;
		}
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		ScreenBase.on_screen_dismiss_event -= on_screen_dismiss_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();
	}

	private static void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		unsubscribe_and_show();
	}

	private static void on_tutorial_heartbeat_listener()
	{
		unsubscribe_and_show();
	}

	private static void on_arena_level_changed_listener(int old_arena, int new_arena)
	{
		s_training_arena_level = old_arena;
		s_first_arena_level = new_arena;
	}

	/// <summary>
	/// Each early return leaves the subscriptions in place, so a later heartbeat or dismissal tries
	/// again. Once every check passes, the static listeners are removed first, so this path runs at
	/// most once. The screen opens only if the tutorial still counts as incomplete after
	/// show_tutorial.
	/// </summary>
	private static void unsubscribe_and_show()
	{
		if (s_training_arena_level == -1 || s_first_arena_level == -1)
		{
			return;
		}
		if (Main.BattleManager.IsInBattle)
		{
			return;
		}
		if (!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>())
		{
			return;
		}
		if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>())
		{
			return;
		}
		TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event -= on_tutorial_heartbeat_listener;
		Main.PlayerProfileManager.on_arena_level_changed_event -= on_arena_level_changed_listener;
		MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialArenas>();
		if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialArenas>())
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenArenas>().show(s_training_arena_level, s_first_arena_level);
		}
	}

	/// <summary>
	/// complete raises the completion event and then dismisses this tutorial.
	/// </summary>
	private void on_screen_dismiss_listener(ScreenBase screen)
	{
		if (screen is ScreenArenas)
		{
			complete();
		}
	}
}
