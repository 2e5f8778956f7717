/*
 * Battle tutorial that starts when the battle screen shows and the current battle is a tutorial
 * whose ID matches the one TutorialManager gives this class. It turns off the mana tooltip and
 * shows the overlay only for external card widgets.
 */
using Velrerio.ChoreographyTools;
using UnityEngine;

public class TutorialBattle01 : TutorialBattleBase
{
	protected override bool HasTooltipMana => false;

	public static void register()
	{
		ScreenBase.on_screen_show_event += on_screen_show_listener;
	}

	protected override bool should_show_overlay(WidgetCardBase widget_card)
	{
		return widget_card is WidgetCardExternalBase;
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
		BattleTutorial battleTutorial = Main.BattleManager.Battle as BattleTutorial;
		// as gives null for non-tutorial battles, so ordinary battles never start it.
		if (battleTutorial != null && battleTutorial.TutorialID == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle01>())
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialBattle01>();
		}
	}
}
