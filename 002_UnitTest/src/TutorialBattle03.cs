/*
 * Battle tutorial started by the same battle-screen check as the others. When the local player
 * plays a tower card, it shows the tower ability tooltip. With TUTORIAL_IMPROVEMENTS on, the
 * tooltip appears once with delay -1 and the turn-end listener dismisses it. With the flag off,
 * every local tower play shows it again with a 6-second delay.
 */
using DG.Tweening;
using UnityEngine;

public class TutorialBattle03 : TutorialBattleBase
{
	/// <summary>
	/// Only read when TUTORIAL_IMPROVEMENTS is on; it limits the tooltip to the first tower card.
	/// </summary>
	private bool m_has_played_tower_card;

	private TooltipBase m_tooltip_tower_ability;

	public static void register()
	{
		ScreenBase.on_screen_show_event += on_screen_show_listener;
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		CardActionPlay.on_card_action_complete_event += on_card_action_complete_listener;
		Battle.on_battle_turn_end_event += on_battle_turn_end_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		CardActionPlay.on_card_action_complete_event -= on_card_action_complete_listener;
		Battle.on_battle_turn_end_event -= on_battle_turn_end_listener;
	}

	protected override void on_step_complete(TutorialStepBase tutorial_step)
	{
		base.on_step_complete(tutorial_step);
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

	private void on_card_action_complete_listener(CardActionPlay action)
	{
		bool value = ABVariables.TUTORIAL_IMPROVEMENTS.Value;
		if (action.OwnerType != BattlePlayerType.Local || !(action.CardReference is CardReferenceTower) || (value && m_has_played_tower_card))
		{
			return;
		}
		// The flag picks -1 instead of the usual 6; in that mode the turn-end listener does the
		// dismissing.
		float dismiss_delay = ((!value) ? 6f : (-1f));
		// show_tooltip can return null, which the turn-end listener's null check handles.
		m_tooltip_tower_ability = MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(TooltipPlacement.TowerCard, Localization.Get("TOOLTIP_TOWER_ABILITY"), dismiss_delay);
		m_has_played_tower_card = true;
	}

	private void on_battle_turn_end_listener(Battle battle, bool has_timed_out, int local_mana_remaining)
	{
		// Clearing the reference stops later turn ends from dismissing the same tooltip again.
		if (ABVariables.TUTORIAL_IMPROVEMENTS.Value && m_tooltip_tower_ability != null)
		{
			m_tooltip_tower_ability.dismiss();
			m_tooltip_tower_ability = null;
		}
	}

	private static void show_tutorial()
	{
		BattleTutorial battleTutorial = Main.BattleManager.Battle as BattleTutorial;
		if (battleTutorial != null && battleTutorial.TutorialID == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle03>())
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialBattle03>();
		}
	}
}
