/*
 * Drives the on-screen guidance for a scripted tutorial battle. It subscribes to battle, screen,
 * card and mulligan events. When the battle tutorial announces a forced move, it clears the
 * previous arrow, trails and prompt, then points the player at the card, mana coin, unit, tile,
 * mulligan card or end-turn button that move needs. Card and unit selection events re-run the same
 * pointing logic, so the arrow moves from "select this" to "play it here". Action prompts appear
 * one at a time after a delay through a coroutine, and Update redraws a trail from a selected
 * forced card to its target each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class TutorialBattleBase : TutorialBase
{
    /// <summary>
    /// Board tile used whenever a card-play or mana-coin forced move has a null Target; it is
    /// substituted with ?? in both the force-move and selection handlers.
    /// </summary>
    private static readonly IntVector2 DEFAULT_SPELL_TARGET = new(3, 2);

    /// <summary>
    /// Assigned in on_show_start only when the running battle is a BattleTutorial, and cleared on
    /// dismiss; most listeners read it directly, so they expect on_show_start to have set it.
    /// </summary>
    protected BattleTutorial m_battle;
    protected ScreenBattle m_screen_battle;
    /// <summary>
    /// Handle of the prompt coroutine while it is waiting out its delay; the coroutine nulls it
    /// when it finishes, and cancel_prompt nulls it when stopping it.
    /// </summary>
    private Coroutine m_coroutine_prompt;

    /// <summary>
    /// Overlays created when an opted-in card starts expanding, keyed by that card; an entry is
    /// returned to the pool when the card finishes shrinking, and all remaining ones on dismiss.
    /// </summary>
    private readonly Dictionary<WidgetCardBase, WidgetCardOverlay> m_overlays = new();

    /// <summary>
    /// Copied from the latest forced-move event, or None when that move is null; None suppresses
    /// every arrow and prompt, and ArrowWithTrail additionally enables trails in the unit path and
    /// in Update.
    /// </summary>
    private TutorialIndicatorType m_indicator_type;
    /// <summary>
    /// The single prompt widget currently on screen, returned to its pool before a new one replaces
    /// it or when prompts are cancelled.
    /// </summary>
    private ResourceBase m_prompt;

    /// <summary>
    /// Built once in Awake from TUTORIAL_ACTION_PROMPT_TIME_DELAY and reused by every prompt
    /// coroutine, so the delay value is read only at Awake.
    /// </summary>
    private WaitForSeconds m_prompt_wait;

    /// <summary>
    /// Passed to show_tooltip as its third argument for the mulligan tooltip, and also used as the
    /// wait before the mulligan arrow is redrawn after a selection.
    /// </summary>
    [SerializeField]
    private float m_tooltip_mulligan_card_delay = 4f;

    /// <summary>
    /// Returns false; in this class steps are opened by name from
    /// on_battle_tutorial_step_show_listener.
    /// </summary>
    protected override bool AutoShowFirstStep => false;

    /// <summary>
    /// Subclasses can override this to false so clicking the mana widget no longer toggles its
    /// tooltip.
    /// </summary>
    protected virtual bool HasTooltipMana => true;

    /// <summary>
    /// Subclasses can override this to false so clicking the round counter no longer toggles its
    /// tooltip.
    /// </summary>
    protected virtual bool HasTooltipRound => true;

    /// <summary>
    /// Maps each step's name to its index in m_steps, built in Awake; if two steps share a name,
    /// the later index wins.
    /// </summary>
    private Dictionary<string, int> m_step_indices;
    /// <summary>
    /// Set only once the forced card is already selected, together with m_target; Update uses the
    /// pair to draw the trail, and both are cleared on each new forced move and on dismiss.
    /// </summary>
    private WidgetCardBase m_forced_card;
    private IntVector2 m_target;

    /// <summary>
    /// Resolves the tile to its transform and places the arrow under the tutorial panel;
    /// press_delay is passed straight through.
    /// </summary>
    public void show_arrow(IntVector2 board_position, float press_delay = 0f)
    {
        var position = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(board_position);
        MonoBehaviourSingleton<TutorialManager>.Instance.show_arrow(m_transform_panel, position,
                                                                    press_delay);
    }

    /// <summary>
    /// Anchors the arrow on one tile and drags it towards another, both resolved to tile transforms
    /// first.
    /// </summary>
    public void show_arrow(IntVector2 anchor_board_position, IntVector2 drag_board_position)
    {
        var position_a = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(
            anchor_board_position);
        var position_b = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(
            drag_board_position);
        MonoBehaviourSingleton<TutorialManager>.Instance.show_arrow(m_transform_panel, position_a,
                                                                    position_b);
    }

    /// <summary>
    /// Used with only an anchor by the card, mana coin, mulligan and end-turn paths, where the
    /// arrow points at a UI element rather than a tile.
    /// </summary>
    public void show_arrow(Transform anchor, IntVector2 drag_board_position = null)
    {
        var position_b = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(
            drag_board_position);
        MonoBehaviourSingleton<TutorialManager>.Instance.show_arrow(m_transform_panel, anchor,
                                                                    position_b);
    }

    /// <summary>
    /// Board-to-board trails are drawn by BoardManager, which is why the clearing sequences dismiss
    /// the BoardManager trail as well as the TutorialManager one.
    /// </summary>
    public void show_trail(IntVector2 start_board_position, IntVector2 end_board_position)
    {
        MonoBehaviourSingleton<BoardManager>.Instance.show_trail(start_board_position,
                                                                 end_board_position);
    }

    /// <summary>
    /// Transform-to-tile trails are drawn by TutorialManager; Update calls this every frame so the
    /// trail follows the moving card.
    /// </summary>
    public void show_trail(Transform start_transform, IntVector2 end_board_position)
    {
        var end_transform = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(
            end_board_position);
        MonoBehaviourSingleton<TutorialManager>.Instance.show_trail(start_transform,
                                                                    end_transform);
    }

    /// <summary>
    /// Every subscription here has a matching removal in remove_listeners; the events are static,
    /// so a handler that is added without being removed keeps this instance reacting after it is
    /// gone.
    /// </summary>
    protected override void add_listeners()
    {
        base.add_listeners();

        Battle.on_battle_over_event += on_battle_over_listener;
        Battle.on_battle_quit_event += on_battle_quit_listener;
        BattleTutorial.on_battle_tutorial_character_dismiss_event +=
            on_battle_tutorial_character_dismiss_listener;
        BattleTutorial.on_battle_tutorial_character_show_event +=
            on_battle_tutorial_character_show_listener;
        BattleTutorial.on_battle_tutorial_force_move_event += on_battle_tutorial_force_move_listener;
        BattleTutorial.on_battle_tutorial_step_dismiss_event +=
            on_battle_tutorial_step_dismiss_listener;
        BattleTutorial.on_battle_tutorial_step_show_event += on_battle_tutorial_step_show_listener;
        ScreenBattle.on_card_deselect_event += on_card_deselect_listener;
        ScreenBattle.on_card_select_event += on_card_select_listener;
        ScreenBattle.on_round_counter_click_event += on_round_counter_click_listener;
        ScreenBattle.on_turn_tweens_complete_event += on_turn_tweens_complete_listener;
        ScreenBattle.on_unit_select_event += on_unit_select_listener;
        TutorialManager.on_tutorial_skip_event += on_tutorial_skip_listener;
        // Any UI press routes to on_ui_press_listener, which wakes the battle from sleep.
        UICamera.onPress += on_ui_press_listener;
        WidgetBattlePlayerMana.on_widget_battle_player_mana_click_event +=
            on_widget_battle_player_mana_click_listener;
        WidgetCardBase.on_card_scale_change_begin_event += on_card_scale_change_begin_listener;
        WidgetCardBase.on_card_scale_change_end_event += on_card_scale_change_end_listener;
        WidgetMulligan.on_mulligan_card_select_event += on_mulligan_card_select_listener;
        WidgetMulligan.on_mulligan_show_event += on_mulligan_show_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();

        Battle.on_battle_over_event -= on_battle_over_listener;
        Battle.on_battle_quit_event -= on_battle_quit_listener;
        BattleTutorial.on_battle_tutorial_character_dismiss_event -=
            on_battle_tutorial_character_dismiss_listener;
        BattleTutorial.on_battle_tutorial_character_show_event -=
            on_battle_tutorial_character_show_listener;
        BattleTutorial.on_battle_tutorial_force_move_event -= on_battle_tutorial_force_move_listener;
        BattleTutorial.on_battle_tutorial_step_dismiss_event -=
            on_battle_tutorial_step_dismiss_listener;
        BattleTutorial.on_battle_tutorial_step_show_event -= on_battle_tutorial_step_show_listener;
        ScreenBattle.on_card_deselect_event -= on_card_deselect_listener;
        ScreenBattle.on_card_select_event -= on_card_select_listener;
        ScreenBattle.on_round_counter_click_event -= on_round_counter_click_listener;
        ScreenBattle.on_turn_tweens_complete_event -= on_turn_tweens_complete_listener;
        ScreenBattle.on_unit_select_event -= on_unit_select_listener;
        TutorialManager.on_tutorial_skip_event -= on_tutorial_skip_listener;
        UICamera.onPress -= on_ui_press_listener;
        WidgetBattlePlayerMana.on_widget_battle_player_mana_click_event -=
            on_widget_battle_player_mana_click_listener;
        WidgetCardBase.on_card_scale_change_begin_event -= on_card_scale_change_begin_listener;
        WidgetCardBase.on_card_scale_change_end_event -= on_card_scale_change_end_listener;
        WidgetMulligan.on_mulligan_card_select_event -= on_mulligan_card_select_listener;
        WidgetMulligan.on_mulligan_show_event -= on_mulligan_show_listener;
    }

    /// <summary>
    /// In sandbox it returns early, leaving m_battle and m_screen_battle null. If the current
    /// battle is not a BattleTutorial, it dismisses, yet m_screen_battle is still assigned
    /// afterwards.
    /// </summary>
    protected override void on_show_start()
    {
        base.on_show_start();

        if (Bootstrapper.IsSandbox)
        {
            return;
        }

        m_battle = Main.BattleManager.Battle as BattleTutorial;
        if (m_battle == null)
        {
            dismiss();
        }

        m_screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
    }

    /// <summary>
    /// Releases overlays, the arrow, both kinds of trail and the prompt before touching the battle,
    /// then clears the forced-card state so Update stops drawing.
    /// </summary>
    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();

        foreach (var kv in m_overlays)
        {
            kv.Value.return_to_pool();
        }

        m_overlays.Clear();
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
        MonoBehaviourSingleton<BoardManager>.Instance.dismiss_trail();
        cancel_prompt();

        // Battle states are compared by order; only a battle still below BattleOver is quit as
        // BattleAborted, so a dismiss that follows a finished battle does not quit it again.
        if (m_battle != null && m_battle.BattleState < BattleState.BattleOver)
        {
            m_battle.quit_battle(BattleQuitSource.BattleAborted);
        }

        m_battle = null;
        m_forced_card = null;
        m_target = null;
    }

    /// <summary>
    /// Returns false here, so no card gets an overlay unless a subclass opts it in.
    /// </summary>
    protected virtual bool should_show_overlay(WidgetCardBase widget_card)
    {
        return false;
    }

    /// <summary>
    /// Looks the step up by name and forwards its index to the base advance; an unknown name is
    /// ignored without any effect.
    /// </summary>
    protected void advance(string next_step)
    {
        var index = -1;
        if (m_step_indices.TryGetValue(next_step, out index))
        {
            advance(index);
        }
    }

    protected void show_tower_card()
    {
        show_tower_card(true);
    }

    /// <summary>
    /// Fetches the battle screen from ScreenManager on each call rather than using m_screen_battle,
    /// then toggles the tower card in the player's hand.
    /// </summary>
    protected void show_tower_card(bool show)
    {
        var battle_screen = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
        var hand = battle_screen.PlayerHand;
        hand.show_tower_card(show);
    }

    /// <summary>
    /// Works in two stages. If the selected card is still expanding, shrinking, expanded or
    /// playing, nothing is drawn, and a later selection or scale-end event redraws. If the forced
    /// card is selected, the arrow and prompt go to the target tile and the card and target are
    /// stored for Update's trail. Otherwise the arrow and a Select prompt go to that card in the
    /// hand.
    /// </summary>
    private void show_arrow_card_play(CardReferenceBase card, IntVector2 target)
    {
        var card_expanded = m_screen_battle.SelectedCard as WidgetCardExternalBase;
        if (card_expanded != null)
        {
            if (card_expanded.IsExpanded || card_expanded.IsExpanding || card_expanded.IsShrinking ||
                card_expanded.IsPlaying)
            {
                return;
            }
        }

        // For example, a forced Spell card with a null Target: while it is selected the prompt
        // becomes Cast over DEFAULT_SPELL_TARGET, and while nothing is selected a Select prompt
        // sits over the card in the hand.
        if (card_expanded != null && card_expanded.CardReference == card)
        {
            m_forced_card = card_expanded;
            m_target = target;
            show_arrow(target);
            schedule_prompt(transpose(card.CardType),
                            MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(target),
                            TutorialManager.BattlePromptOffsetTile);
        }
        else
        {
            var hand = m_screen_battle.PlayerHand;
            var widget_card = hand.get_widget_card(card);
            // If the forced card is no longer in the hand, the step cannot be performed, so the
            // tutorial is dismissed.
            if (widget_card == null)
            {
                dismiss();
                return;
            }

            if (widget_card != null)
            {
                if (widget_card.IsExpanded || widget_card.IsExpanding || widget_card.IsShrinking ||
                    widget_card.IsPlaying)
                {
                    return;
                }
            }

            schedule_prompt(TutorialPromptType.Select, widget_card.Transform,
                            TutorialManager.BattlePromptOffsetCard);
            show_arrow(widget_card.Transform);
        }
    }

    /// <summary>
    /// Mirrors show_arrow_card_play, but any selected mana coin counts as the forced one, and the
    /// prompt on the tile is always Cast.
    /// </summary>
    private void show_arrow_mana_coin(IntVector2 target)
    {
        var card_expanded = m_screen_battle.SelectedCard as WidgetCardManaCoin;
        if (card_expanded != null)
        {
            if (card_expanded.IsExpanded || card_expanded.IsExpanding || card_expanded.IsShrinking)
            {
                return;
            }
        }

        if (card_expanded != null)
        {
            m_forced_card = card_expanded;
            m_target = target;
            show_arrow(target);
            schedule_prompt(TutorialPromptType.Cast,
                            MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(target),
                            TutorialManager.BattlePromptOffsetTile);
        }
        else
        {
            var hand = m_screen_battle.PlayerHand;
            var mana_anchor = hand.ManaCardAnchor;
            // Without a mana card anchor in the hand there is nothing to point at, so the tutorial
            // is dismissed.
            if (mana_anchor == null)
            {
                dismiss();
                return;
            }

            schedule_prompt(TutorialPromptType.Select, mana_anchor,
                            TutorialManager.BattlePromptOffsetManaCoin);
            show_arrow(mana_anchor);
        }
    }

    /// <summary>
    /// The confirm button is shown only when exactly one card is selected. With none selected, the
    /// arrow points at the forced card's mulligan anchor; otherwise it points at the confirm
    /// button.
    /// </summary>
    private void show_arrow_mulligan(CardReferenceBase forced_mulligan_card)
    {
        var num_cards_selected = m_screen_battle.Mulligan.NumCardsSelected;
        m_screen_battle.Mulligan.show_confirm_button(num_cards_selected == 1);

        if (num_cards_selected == 0)
        {
            var mulligan_anchor =
                m_screen_battle.Mulligan.get_card_anchor(forced_mulligan_card);
            show_arrow(mulligan_anchor);
        }
        else
        {
            show_arrow(m_screen_battle.Mulligan.TransformButtonConfirm);
        }
    }

    /// <summary>
    /// Maps Unit to Spawn, Spell to Cast and Tower to Use; any other card type gives Invalid, which
    /// schedule_prompt ignores, so no prompt appears.
    /// </summary>
    private TutorialPromptType transpose(CardType card_type)
    {
        switch (card_type)
        {
            case CardType.Unit:
                return TutorialPromptType.Spawn;
            case CardType.Spell:
                return TutorialPromptType.Cast;
            case CardType.Tower:
                return TutorialPromptType.Use;
            default:
                return TutorialPromptType.Invalid;
        }
    }

    /// <summary>
    /// Until the forced unit is the selected unit, the arrow and a Select prompt sit on the unit's
    /// own tile. Once it is selected, they move to the target, with a trail when the indicator is
    /// ArrowWithTrail. The prompt type comes from m_battle.ForcedMove at that moment: Attack or
    /// Move.
    /// </summary>
    private void show_arrow_unit_attack_or_move(UnitBase unit, IntVector2 target)
    {
        if (m_screen_battle.SelectedUnit == null || m_screen_battle.SelectedUnit.Unit != unit)
        {
            show_arrow(unit.BoardPosition);
            schedule_prompt(TutorialPromptType.Select,
                            MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(
                                unit.BoardPosition), TutorialManager.BattlePromptOffsetTile);
        }
        else
        {
            show_arrow(target);
            if (m_indicator_type == TutorialIndicatorType.ArrowWithTrail)
            {
                show_trail(unit.BoardPosition, target);
            }

            var forced_move = m_battle.ForcedMove;
            if (forced_move != null)
            {
                if (forced_move.MoveType == ForcedMoveType.UnitAttack)
                {
                    schedule_prompt(TutorialPromptType.Attack,
                                    MonoBehaviourSingleton<BoardManager>.Instance.
                                        get_tile_transform(target),
                                    TutorialManager.BattlePromptOffsetTile);
                }
                else if (forced_move.MoveType == ForcedMoveType.UnitMove)
                {
                    schedule_prompt(TutorialPromptType.Move,
                                    MonoBehaviourSingleton<BoardManager>.Instance.
                                        get_tile_transform(target),
                                    TutorialManager.BattlePromptOffsetTile);
                }
            }
        }
    }

    /// <summary>
    /// A second click closes an open tooltip instead of reopening it; 6f is passed to show_tooltip
    /// as its third argument.
    /// </summary>
    protected void toggle_tooltip(TooltipPlacement placement, string text)
    {
        if (MonoBehaviourSingleton<TooltipManager>.Instance.is_active(placement))
        {
            MonoBehaviourSingleton<TooltipManager>.Instance.dismiss_tooltip(placement);
        }
        else
        {
            MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(placement, text, 6f);
        }
    }

    /// <summary>
    /// Only a human winner completes the tutorial; a null winner or any other winner dismisses it.
    /// </summary>
    private void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
    {
        if (winner != null && winner.BattlePlayerType == BattlePlayerType.Human)
        {
            complete();
        }
        else
        {
            dismiss();
        }
    }

    /// <summary>
    /// Acts only while the tutorial is showing, so a quit event raised while it is not showing has
    /// no effect here.
    /// </summary>
    private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
    {
        if (IsShowing)
        {
            dismiss();
        }
    }

    /// <summary>
    /// The character event carries a localization key, which is resolved to text here before the
    /// character is shown.
    /// </summary>
    private void on_battle_tutorial_character_show_listener(
        TutorialCharacterVariant character_variant, TutorialCharacterPosition side,
        TutorialCharacterTextPosition text_position, string text_key, bool slide_in)
    {
        show_character(character_variant, side, text_position, Localization.Get(text_key),
                       slide_in);
    }

    private void on_battle_tutorial_character_dismiss_listener()
    {
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_character();
    }

    /// <summary>
    /// Always clears the previous move's arrow, trails, prompt and stored card first, so the old
    /// indicators disappear even when the new move is null or has indicator None. Then it
    /// dispatches on move type. Card play and mana coin fall back to DEFAULT_SPELL_TARGET, unit
    /// moves pass Target as it is, and move types not listed draw nothing.
    /// </summary>
    private void on_battle_tutorial_force_move_listener(ForcedMove forced_move,
                                                        TutorialIndicatorType indicator_type)
    {
        m_forced_card = null;
        m_target = null;
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
        MonoBehaviourSingleton<BoardManager>.Instance.dismiss_trail();
        cancel_prompt();

        // A null forced move is treated as None, which also keeps the switch below from reading a
        // null move.
        m_indicator_type = forced_move != null ? indicator_type : TutorialIndicatorType.None;
        if (m_indicator_type == TutorialIndicatorType.None)
        {
            return;
        }

        switch (forced_move.MoveType)
        {
            case ForcedMoveType.CardPlay:
                show_arrow_card_play(forced_move.Card, forced_move.Target ?? DEFAULT_SPELL_TARGET);
                break;
            case ForcedMoveType.EndTurn:
                show_arrow(m_screen_battle.TransformEndTurnReady);
                break;
            case ForcedMoveType.ManaCoin:
                show_arrow_mana_coin(forced_move.Target ?? DEFAULT_SPELL_TARGET);
                break;
            case ForcedMoveType.Mulligan:
                show_arrow_mulligan(forced_move.Card);
                break;
            case ForcedMoveType.UnitAttack:
            case ForcedMoveType.UnitMove:
                show_arrow_unit_attack_or_move(forced_move.Unit, forced_move.Target);
                break;
        }
    }

    /// <summary>
    /// Schedules a prompt only when TUTORIAL_IMPROVEMENTS is on, the battle is a BattleTutorial and
    /// the type is valid. It cancels any pending or visible prompt first, so only the latest
    /// request is ever shown.
    /// </summary>
    private void schedule_prompt(TutorialPromptType prompt_type, Transform anchor,
        Vector2 offset = default(Vector2))
    {
        var should_schedule = ABVariables.TUTORIAL_IMPROVEMENTS.Value &&
                              m_battle is BattleTutorial &&
                              prompt_type != TutorialPromptType.Invalid;

        if (!should_schedule)
        {
            return;
        }

        cancel_prompt();

        m_coroutine_prompt = StartCoroutine(prompt_coroutine(prompt_type, anchor, offset));
    }

    private void cancel_prompt()
    {
        if (m_coroutine_prompt != null)
        {
            StopCoroutine(m_coroutine_prompt);
            m_coroutine_prompt = null;
        }

        if (m_prompt != null)
        {
            m_prompt.return_to_pool();
            m_prompt = null;
        }
    }

    /// <summary>
    /// Waits the shared delay, then creates the widget matching the prompt type under the tutorial
    /// panel, activates it, and places it once at the anchor's screen position plus offset; it does
    /// not follow the anchor afterwards. Types without a case leave m_prompt null.
    /// </summary>
    private IEnumerator prompt_coroutine(TutorialPromptType prompt_type, Transform anchor,
        Vector2 offset)
    {
        yield return m_prompt_wait;

        if (m_prompt != null)
        {
            m_prompt.return_to_pool();
            m_prompt = null;
        }

        switch (prompt_type)
        {
            case TutorialPromptType.Select:
                m_prompt = UIPrefabReferences.instantiate<WidgetTutorialSelect>(m_transform_panel);
                break;
            case TutorialPromptType.Spawn:
                m_prompt = UIPrefabReferences.instantiate<WidgetTutorialSpawn>(m_transform_panel);
                break;
            case TutorialPromptType.Move:
                m_prompt = UIPrefabReferences.instantiate<WidgetTutorialMove>(m_transform_panel);
                break;
            case TutorialPromptType.Attack:
                m_prompt = UIPrefabReferences.instantiate<WidgetTutorialAttack>(m_transform_panel);
                break;
            case TutorialPromptType.Use:
                m_prompt = UIPrefabReferences.instantiate<WidgetTutorialUse>(m_transform_panel);
                break;
            case TutorialPromptType.Cast:
                m_prompt = UIPrefabReferences.instantiate<WidgetTutorialCast>(m_transform_panel);
                break;
        }

        if (m_prompt != null)
        {
            NGUITools.SetActive(m_prompt, true);
            m_prompt.transform.position = GameHelperVelrerio.screen_position(anchor) + offset;
        }

        // Clearing the handle at the end means cancel_prompt will not try to stop a coroutine that
        // has already finished.
        m_coroutine_prompt = null;
    }

    /// <summary>
    /// Only the step that is current, showing and named exactly step_name is dismissed; anything
    /// else is ignored.
    /// </summary>
    private void on_battle_tutorial_step_dismiss_listener(string step_name)
    {
        if (CurrentStep == null || !CurrentStep.IsShowing)
        {
            return;
        }

        if (CurrentStep.name != step_name)
        {
            return;
        }

        CurrentStep.dismiss();
    }

    /// <summary>
    /// Dismisses the showing step first, then looks the new one up by name straight into
    /// m_current_step. Because out assigns a default on a miss, an unknown name still sets
    /// m_current_step to 0, but nothing is shown.
    /// </summary>
    private void on_battle_tutorial_step_show_listener(string step_name, IntVector2 board_position)
    {
        if (CurrentStep != null && CurrentStep.IsShowing)
        {
            CurrentStep.dismiss();
        }

        if (m_step_indices.TryGetValue(step_name, out m_current_step) &&
            m_steps.is_index_valid(m_current_step))
        {
            show_current_step();

            var step = CurrentStep as TutorialStepBattleBase;
            // A null board position leaves the step where it is; otherwise it is snapped onto that
            // tile.
            if (step != null && board_position != null)
            {
                step.snap_to_tile(board_position);
            }
        }
    }

    /// <summary>
    /// Acts only when a card starts expanding and the subclass accepts it; the overlay is stored so
    /// the matching shrink can release it.
    /// </summary>
    private void on_card_scale_change_begin_listener(WidgetCardBase widget_card, bool is_expanding,
        CardExpandSource source)
    {
        if (!is_expanding)
        {
            return;
        }

        if (!should_show_overlay(widget_card))
        {
            return;
        }

        var overlay = MonoBehaviourSingleton<TutorialManager>.Instance.show_card_overlay(widget_card,
                                                                                         source);
        if (overlay != null)
        {
            m_overlays[widget_card] = overlay;
        }
    }

    /// <summary>
    /// Acts only when a shrink finishes. A long-press shrink of the forced card, or of any card
    /// during a mana coin move, is followed by a redraw through GameHelper.wait_to_call. The card's
    /// overlay is then released.
    /// </summary>
    private void on_card_scale_change_end_listener(WidgetCardBase widget_card, bool is_expanding,
        CardExpandSource source)
    {
        if (is_expanding)
        {
            return;
        }

        // The pattern captures ForcedMove and matches only when it is non-null.
        if (m_battle.ForcedMove is var forced_move and { })
        {
            if (source is CardExpandSource.LongPressCard or CardExpandSource.LongPressUnit)
            {
                var card = widget_card as WidgetCardExternalBase;
                if ((forced_move.MoveType == ForcedMoveType.CardPlay &&
                     card != null && card.CardReference == forced_move.Card) ||
                    forced_move.MoveType == ForcedMoveType.ManaCoin)
                {
                    GameHelper.wait_to_call(this, on_card_selection_changed);
                }
            }
        }

        if (m_overlays.TryGetValue(widget_card, out var overlay))
        {
            overlay.return_to_pool();
            m_overlays.Remove(widget_card);
        }
    }

    /// <summary>
    /// Ignored unless the forced move is a mulligan. The tooltip is shown on the chosen card, and
    /// the arrow is redrawn after m_tooltip_mulligan_card_delay, reading ForcedMove again at that
    /// later time.
    /// </summary>
    private void on_mulligan_card_select_listener(WidgetCardExternalBase card,
                                                  bool is_selected)
    {
        if (m_battle.ForcedMove == null || m_battle.ForcedMove.MoveType != ForcedMoveType.Mulligan)
        {
            return;
        }

        MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(card.TooltipAnchor,
                                                                     Localization.
                                                                         Get("TOOLTIP_MULLIGAN"),
                                                                     m_tooltip_mulligan_card_delay);

        if (m_indicator_type != TutorialIndicatorType.None)
        {
            GameHelper.wait_to_call(this,
                () =>
                {
                    show_arrow_mulligan(m_battle.ForcedMove.Card);
                }, m_tooltip_mulligan_card_delay);
        }
    }

    /// <summary>
    /// The battle tutorial resumes once the mulligan screen appears.
    /// </summary>
    private void on_mulligan_show_listener()
    {
        m_battle.continue_tutorial();
    }

    private void on_round_counter_click_listener()
    {
        if (!HasTooltipRound)
        {
            return;
        }

        toggle_tooltip(TooltipPlacement.WidgetRoundCounter,
            Localization.Get("TOOLTIP_ROUND_COUNTER"));
    }

    /// <summary>
    /// The battle tutorial also resumes once the turn tweens finish, so its next scripted move
    /// waits for those animations.
    /// </summary>
    private void on_turn_tweens_complete_listener()
    {
        m_battle.continue_tutorial();
    }

    private void on_card_deselect_listener(WidgetCardBase widget_card)
    {
        on_card_selection_changed();
    }

    private void on_card_select_listener(WidgetCardBase widget_card)
    {
        on_card_selection_changed();
    }

    /// <summary>
    /// Reacts only to card-play and mana-coin moves. It clears all indicators and, unless the
    /// indicator type is None, redraws them for the new selection state, using the same fallback
    /// target as the force-move handler.
    /// </summary>
    private void on_card_selection_changed()
    {
        var forced_move = m_battle.ForcedMove;
        if (forced_move == null)
        {
            return;
        }

        if (forced_move.MoveType != ForcedMoveType.CardPlay &&
            forced_move.MoveType != ForcedMoveType.ManaCoin)
        {
            return;
        }

        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
        MonoBehaviourSingleton<BoardManager>.Instance.dismiss_trail();
        cancel_prompt();

        if (m_indicator_type == TutorialIndicatorType.None)
        {
            return;
        }

        var target = forced_move.Target ?? DEFAULT_SPELL_TARGET;
        if (forced_move.MoveType == ForcedMoveType.CardPlay)
        {
            show_arrow_card_play(forced_move.Card, target);
        }
        else
        {
            show_arrow_mana_coin(target);
        }
    }

    /// <summary>
    /// Acts only when the skipped type is exactly this runtime type and the battle is still
    /// running; the battle is then quit with TutorialSkip as the source.
    /// </summary>
    private void on_tutorial_skip_listener(System.Type type)
    {
        if (type == GetType() && m_battle != null && m_battle.BattleState < BattleState.BattleOver)
        {
            m_battle.quit_battle(BattleQuitSource.TutorialSkip);
        }
    }

    /// <summary>
    /// Unit-select counterpart of on_card_selection_changed: for attack or move forced moves it
    /// clears the indicators and redraws them, so the arrow moves from the unit to its target.
    /// </summary>
    private void on_unit_select_listener(WorldObjectUnit world_object_unit)
    {
        var forced_move = m_battle.ForcedMove;
        if (forced_move == null)
        {
            return;
        }

        if (forced_move.MoveType != ForcedMoveType.UnitAttack &&
            forced_move.MoveType != ForcedMoveType.UnitMove)
        {
            return;
        }

        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
        MonoBehaviourSingleton<BoardManager>.Instance.dismiss_trail();
        cancel_prompt();

        if (m_indicator_type == TutorialIndicatorType.None)
        {
            return;
        }

        show_arrow_unit_attack_or_move(forced_move.Unit, forced_move.Target);
    }

    /// <summary>
    /// Only the press-down edge cancels sleep; the release is ignored.
    /// </summary>
    private void on_ui_press_listener(GameObject game_object, bool is_pressed)
    {
        if (!is_pressed)
        {
            return;
        }

        m_battle.cancel_sleep();
    }

    private void on_widget_battle_player_mana_click_listener(WidgetBattlePlayerMana widget)
    {
        if (!HasTooltipMana)
        {
            return;
        }

        toggle_tooltip(TooltipPlacement.WidgetMana, Localization.Get("TOOLTIP_MANA_COUNTER"));
    }

    /// <summary>
    /// Builds the step map: steps named "Intro" and "Play", in that order, give {"Intro": 0,
    /// "Play": 1}, which advance(string) and the step show listener use for lookups.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_prompt_wait = new WaitForSeconds(ABVariables.TUTORIAL_ACTION_PROMPT_TIME_DELAY.Value);

        m_step_indices = new Dictionary<string, int>(m_steps.Length);
        for (var i = 0; i < m_steps.Length; ++i)
        {
            m_step_indices[m_steps[i].name] = i;
        }
    }

    /// <summary>
    /// Runs only with ArrowWithTrail. It hides the TutorialManager trail when there is no stored
    /// forced card or the card is expanded; otherwise it redraws the trail from the card to
    /// m_target every frame.
    /// </summary>
    private void Update()
    {
        if (m_indicator_type != TutorialIndicatorType.ArrowWithTrail)
        {
            return;
        }

        if (m_forced_card == null)
        {
            MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
            return;
        }

        if (m_forced_card.IsExpanded)
        {
            MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
            return;
        }

        show_trail(m_forced_card.Transform, m_target);
    }
}
