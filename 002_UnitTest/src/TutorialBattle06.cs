/*
 * Puzzle battle tutorial started when the battle screen shows during a tutorial battle whose ID
 * equals the one TutorialManager gives this class; its behaviour comes from
 * TutorialBattlePuzzleBase.
 */
using DG.Tweening;
using Velrerio.TileBoard;
using UnityEngine;

public class TutorialBattle06 : TutorialBattlePuzzleBase
{
	public static void register()
	{
		ScreenBase.on_screen_show_event += on_screen_show_listener;
	}

	private static void on_screen_show_listener(ScreenBase screen)
	{
		if (screen is ScreenBattle)
		{
			show_tutorial();
		}
	}

	private static void show_tutorial()
	{
		// as gives null for non-tutorial battles, so those are skipped.
		BattleTutorial battleTutorial = Main.BattleManager.Battle as BattleTutorial;
		if (battleTutorial != null && battleTutorial.TutorialID == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle06>())
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialBattle06>();
		}
	}
}
