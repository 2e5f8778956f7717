/*
 * Overlay on an expanded card that decides which info panels appear and shows tutorial tooltips.
 * populate records the card and turns the cost and unit panels on or off using the tutorial in
 * progress, the expand source and the tutorial-improvements flag. While enabled, it listens to
 * WidgetCardBase's static scale-change events. When its card starts shrinking it dismisses the
 * tooltips. When its card finishes expanding for a reason other than card play, it shows tooltips
 * chosen by the current tutorial. OnDisable unsubscribes, then returns each held tooltip to the
 * pool and clears the field.
 */
using UnityEngine;

public class WidgetCardOverlay : ResourceBase
{
    [SerializeField] private GameObject m_display_cost;
    [SerializeField] private GameObject m_display_unit;

    [SerializeField] private TooltipAnchor m_tooltip_anchor_attack;
    [SerializeField] private TooltipAnchor m_tooltip_anchor_cost;
    [SerializeField] private TooltipAnchor m_tooltip_anchor_health;
    [SerializeField] private TooltipAnchor m_tooltip_anchor_tower;
    [SerializeField] private TooltipAnchor m_tooltip_anchor_range;
    [SerializeField] private TooltipAnchor m_tooltip_anchor_move;

    private WidgetCardBase m_widget_card;

    private TooltipBase m_tooltip_attack;
    private TooltipBase m_tooltip_cost;
    private TooltipBase m_tooltip_health;
    private TooltipBase m_tooltip_mana;
    private TooltipBase m_tooltip_tower;
    private TooltipBase m_tooltip_range;
    private TooltipBase m_tooltip_move;

    public void populate(WidgetCardBase widget_card, CardExpandSource source)
    {
        m_widget_card = widget_card;
        // The overlay is active only while it has a card.
        NGUITools.SetActive(this, m_widget_card != null);

        if (m_widget_card == null)
        {
            return;
        }

        bool is_chapter_1_battle = BattleTutorial.is_battle_tutorial<TutorialBattle01>();
        bool is_card_play = source == CardExpandSource.CardPlay;

        TutorialBase current_tutorial = MonoBehaviourSingleton<TutorialManager>.Instance.CurrentTutorial;
        bool is_not_long_press_tutorial_step = !(current_tutorial != null && current_tutorial.CurrentStep is TutorialStepBattleLongPressUnit);

        bool is_unit = widget_card is WidgetCardUnit;

        bool is_tutorial_improvements_disabled = !ABVariables.TUTORIAL_IMPROVEMENTS.Value;
        // Unit info needs a unit card. In the chapter-1 tutorial battle it also needs the CardPlay
        // source. When the improvements flag is on, it is further hidden during the
        // long-press-unit step.
        bool show_unit_info = is_unit && (!is_chapter_1_battle || is_card_play) && (is_tutorial_improvements_disabled || is_not_long_press_tutorial_step);

        // The cost panel shows in the chapter-1 battle or on card play. Outside chapter 1 with any
        // other source it is hidden, while unit info still shows for unit cards.
        NGUITools.SetActive(m_display_cost, is_chapter_1_battle || is_card_play);
        NGUITools.SetActive(m_display_unit, show_unit_info);
    }

    /// <summary>
    /// Tooltips are only dismissed here and the fields keep their references; pooling and clearing
    /// happen in OnDisable.
    /// </summary>
    private void dismiss_tooltips()
    {
        if (m_tooltip_attack != null)
        {
            m_tooltip_attack.dismiss();
        }

        if (m_tooltip_cost != null)
        {
            m_tooltip_cost.dismiss();
        }

        if (m_tooltip_health != null)
        {
            m_tooltip_health.dismiss();
        }

        if (m_tooltip_mana != null)
        {
            m_tooltip_mana.dismiss();
        }

        if (m_tooltip_tower != null)
        {
            m_tooltip_tower.dismiss();
        }

        if (m_tooltip_range != null)
        {
            m_tooltip_range.dismiss();
        }

        if (m_tooltip_move != null)
        {
            m_tooltip_move.dismiss();
        }
    }

    private void on_card_scale_change_begin_listener(WidgetCardBase widget_card, bool is_expanding, CardExpandSource source)
    {
        // Only the start of this card's shrink matters; other cards' events and expansions are
        // ignored.
        if (widget_card != m_widget_card || is_expanding)
        {
            return;
        }

        dismiss_tooltips();
    }

    private void on_card_scale_change_end_listener(WidgetCardBase widget_card, bool is_expanding, CardExpandSource source)
    {
        // Tooltips appear only once this card has fully expanded, and never when the expansion
        // comes from card play.
        if (widget_card != m_widget_card || !is_expanding || source == CardExpandSource.CardPlay)
        {
            return;
        }

        // In this tutorial only a tower card gets a tooltip, and the early return keeps every
        // other card free of the stat tooltips below.
        if (MonoBehaviourSingleton<TutorialManager>.Instance.CurrentTutorial is TutorialBattle03)
        {
            if (widget_card.CardDefinition is CardDefinitionTower)
            {
                m_tooltip_tower = MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(m_tooltip_anchor_tower, Localization.Get("TOOLTIP_TOWER_ABILITY"));
            }
            return;
        }

        if (MonoBehaviourSingleton<TutorialManager>.Instance.CurrentTutorial is TutorialBattle02)
        {
            TutorialBattle02 tutorial = MonoBehaviourSingleton<TutorialManager>.Instance.CurrentTutorial as TutorialBattle02;
            bool is_tutorial_improvements_enabled = ABVariables.TUTORIAL_IMPROVEMENTS.Value;
            bool is_not_unit_info_step = !(tutorial.CurrentStep is TutorialStepBattleUnitInfo);

            // The cost tooltip is skipped only when the flag is on and the unit-info step is in
            // progress. The mana tooltip is skipped during that step whatever the flag, so flag on
            // plus unit-info step shows neither.
            if (!is_tutorial_improvements_enabled || is_not_unit_info_step)
            {
                m_tooltip_cost = MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(m_tooltip_anchor_cost, Localization.Get("TOOLTIP_MANA_COST"));
            }

            if (is_not_unit_info_step)
            {
                // This tooltip is placed by a fixed placement rather than by an anchor on the
                // card.
                m_tooltip_mana = MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(TooltipPlacement.WidgetMana, Localization.Get("TOOLTIP_YOUR_MANA"));
            }
            return;
        }

        // Outside those tutorials, only unit cards get tooltips: four, one for each stat anchor.
        if (widget_card is WidgetCardUnit)
        {
            m_tooltip_attack = MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(m_tooltip_anchor_attack, Localization.Get("TOOLTIP_ATTACK"));
            m_tooltip_health = MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(m_tooltip_anchor_health, Localization.Get("TOOLTIP_HEALTH"));
            m_tooltip_range = MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(m_tooltip_anchor_range, Localization.Get("TOOLTIP_RANGE"));
            m_tooltip_move = MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(m_tooltip_anchor_move, Localization.Get("TOOLTIP_MOVE"));
        }
    }

    private void OnEnable()
    {
        // The events are static, so the subscription is tied to the enabled lifetime and a
        // disabled overlay receives none of them.
        WidgetCardBase.on_card_scale_change_begin_event += on_card_scale_change_begin_listener;
        WidgetCardBase.on_card_scale_change_end_event += on_card_scale_change_end_listener;
    }

    private void OnDisable()
    {
        WidgetCardBase.on_card_scale_change_begin_event -= on_card_scale_change_begin_listener;
        WidgetCardBase.on_card_scale_change_end_event -= on_card_scale_change_end_listener;

        if (m_tooltip_attack != null)
        {
            m_tooltip_attack.return_to_pool();
            m_tooltip_attack = null;
        }

        if (m_tooltip_cost != null)
        {
            m_tooltip_cost.return_to_pool();
            m_tooltip_cost = null;
        }

        if (m_tooltip_health != null)
        {
            m_tooltip_health.return_to_pool();
            m_tooltip_health = null;
        }

        if (m_tooltip_mana != null)
        {
            m_tooltip_mana.return_to_pool();
            m_tooltip_mana = null;
        }

        if (m_tooltip_tower != null)
        {
            m_tooltip_tower.return_to_pool();
            m_tooltip_tower = null;
        }

        if (m_tooltip_range != null)
        {
            m_tooltip_range.return_to_pool();
            m_tooltip_range = null;
        }

        if (m_tooltip_move != null)
        {
            m_tooltip_move.return_to_pool();
            m_tooltip_move = null;
        }
    }
}
