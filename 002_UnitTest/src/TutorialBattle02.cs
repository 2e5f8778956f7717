/*
 * Battle tutorial started by the same battle-screen check as the others. While its listeners are
 * active, each local mana gain plays a mana flyoff from the battle screen's mana widget anchor.
 * The overlay appears only on external card widgets.
 */
using DG.Tweening;
using Velrerio.ChoreographyTools;
using UnityEngine;

public class TutorialBattle02 : TutorialBattleBase
{
	/// <summary>
	/// A single options object reused for every flyoff; only its origin is set before each one.
	/// </summary>
	private Choreography.Options m_flyoff_options = new Choreography.Options();

	public static void register()
	{
		ScreenBase.on_screen_show_event += on_screen_show_listener;
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		// Paired with the removal in remove_listeners, so mana flyoffs appear only while this
		// tutorial is listening.
		BattlePlayer.on_battle_player_mana_changed_event += on_battle_player_mana_changed_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		BattlePlayer.on_battle_player_mana_changed_event -= on_battle_player_mana_changed_listener;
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

	private void on_battle_player_mana_changed_listener(BattlePlayer player, int delta)
	{
		// Opponent changes and zero or negative deltas are ignored, so only mana the local player
		// gains shows a flyoff.
		if (player.BattlePlayerType != BattlePlayerType.Local || delta <= 0)
		{
			return;
		}
		m_flyoff_options.ChoreographyOrigin = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>().WidgetMana.TooltipAnchor;
		MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffScreenMana>(m_flyoff_options);
	}

	private static void show_tutorial()
	{
		BattleTutorial battleTutorial = Main.BattleManager.Battle as BattleTutorial;
		if (battleTutorial != null && battleTutorial.TutorialID == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle02>())
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialBattle02>();
		}
	}
}
