/*
 * Runs the training intro: showing the screen connects to the tutorial battle, and the screen then
 * waits for the battle intro tutorial to be dismissed or skipped. The result depends on tutorial
 * progress and battle state. It either returns home, moves into the running battle, or resets the
 * intro tutorial and offers a retry of the connection.
 */
using UnityEngine;

public class ScreenTrainingIntro : ScreenWorldBase
{
	#region Base Overrides

	public override bool navigate_backwards()
	{
		// Back navigation is always refused on this screen.
		return false;
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_skip_event += on_tutorial_skip_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_skip_event -= on_tutorial_skip_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		// start the battle
		connect_to_server();
	}

	#endregion

	#region Helpers

	private void on_tutorial_dismiss_or_skip()
	{
		// Some players are able to skip, possibly having completed both the main battle and battle intro tutorial.
		// The workaround is to check if the intro completed tutorial wasn't able to complete both.
		if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialBattle01>())
		{
			// The first battle tutorial is already complete, so any existing battle is quit before
			// returning home.
			if (Main.BattleManager.Battle != null)
			{
				Main.BattleManager.quit_battle(BattleQuitSource.BattleAborted);
			}

			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show();

			dismiss();
		}
		else if (Main.BattleManager.IsInBattle)
		{
			// The battle screen is shown through a deferred call while this screen is dismissed
			// right away.
			GameHelper.wait_to_call(this, () => MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>().show(Main.BattleManager.Battle));

			dismiss();
		}
		else
		{
			// reset to the battle tutorial to allow the flow to be correct
			MonoBehaviourSingleton<TutorialManager>.Instance.reset_tutorial<TutorialBattleIntro>();

			if (Main.BattleManager.Battle != null)
			{
				Main.BattleManager.quit_battle(BattleQuitSource.BattleAborted);
			}

			// The retry button calls connect_to_server again, so the flow can repeat after each
			// failed attempt.
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>()
				.show(Localization.Get("TITLE_ERROR"), Localization.Get("ERROR_BATTLE_TUTORIAL_CONNECTION"), Localization.Get("LABEL_RETRY"), connect_to_server);
		}
	}

	private void connect_to_server()
	{
		// Connects with the battle ID that TutorialManager holds for TutorialBattle01.
		string battle_tutorial_id = MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle01>();
		Main.BattleManager.connect_to_tutorial_battle(battle_tutorial_id);
	}

	private void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		// Only a TutorialBattleIntro dismissal ends this screen; other dismissals are ignored.
		if (!(tutorial is TutorialBattleIntro))
		{
			return;
		}

		on_tutorial_dismiss_or_skip();
	}

	private void on_tutorial_skip_listener(System.Type tutorial_type)
	{
		if (tutorial_type != typeof(TutorialBattleIntro))
		{
			return;
		}

		on_tutorial_dismiss_or_skip();
	}

	#endregion
}
