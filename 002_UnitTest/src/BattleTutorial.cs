/*
 * Runs a tutorial battle that the server scripts through socket events. The handlers registered in
 * add_listeners parse each payload dictionary, turn its strings into enums through the static
 * lookup tables, and raise them again as static C# events for the UI. One shared ForcedMove limits
 * what the player may do: the validation overrides reject any attack, move, card play, mulligan,
 * mana coin or end turn that does not match it. The completion handlers raise a completion event
 * and then clear it. Each time the action queue drains, the client emits a ready event so the
 * server can send the next step, and cancel_sleep asks the server to stop waiting at most once per
 * second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleTutorial : Battle
{
    /// <summary>
    /// Client-to-server names are sent with SocketAdapter.emit. The tutorial_* names below are
    /// server events bound to handlers in add_listeners.
    /// </summary>
    private const string EVENT_CLIENT_TUTORIAL_CANCEL_SLEEP = "tutorialCancelSleep";
    private const string EVENT_CLIENT_TUTORIAL_READY = "tutorialClientReady";
    private const string EVENT_SERVER_TUTORIAL_CHARACTER_DISPLAY = "tutorial_character_display";
    private const string EVENT_SERVER_TUTORIAL_CHARACTER_HIDE = "tutorial_character_hide";
    private const string EVENT_SERVER_TUTORIAL_MOVE_DISPLAY = "tutorial_move_display";
    private const string EVENT_SERVER_TUTORIAL_RESOURCE_DISPLAY = "tutorial_resource_display";
    private const string EVENT_SERVER_TUTORIAL_RESOURCE_HIDE = "tutorial_resource_hide";
    private const string EVENT_SERVER_TUTORIAL_SHOW_CARD = "tutorial_show_card";
    private const string EVENT_SERVER_TUTORIAL_TOOLTIP_DISPLAY = "tutorial_tooltip_display";
    private const string EVENT_SERVER_TUTORIAL_TOOLTIP_HIDE = "tutorial_tooltip_hide";
    // ************ KEYS ************
    private const string KEY_CARD = "card";
    /// <summary>
    /// Keys read from server payload dictionaries. Most are required, and a missing required key
    /// makes its handler return without raising anything.
    /// </summary>
    private const string KEY_CHARACTER = "character";
    private const string KEY_DATA = "data";
    private const string KEY_DURATION = "duration";
    private const string KEY_INDICATOR = "indicator";
    private const string KEY_LVL = "lvl";
    private const string KEY_MOVE_TYPE = "move_type";
    private const string KEY_NEXT_MOVE = "next_move";
    private const string KEY_PLACEMENT = "placement";
    private const string KEY_POSITION_UNIT = "unit_position";
    private const string KEY_POSITION_TARGET = "target_position";
    private const string KEY_RESOURCE = "resource";
    private const string KEY_RESOURCE_POSITION = "resource_position";
    private const string KEY_TIME = "time";
    private const string KEY_TEXT = "text";
    private const string KEY_WIDGET = "widget";
    // ************ EMPTY DICTIONARY ************
    private static readonly Dictionary<object, object> EMPTY_DICTIONARY;
    // ************ LOOKUP TABLES ************
    private static readonly Dictionary<string, TutorialCharacterPosition> CHARACTER_POSITIONS;
    /// <summary>
    /// Each table maps the uppercase strings the server sends to enums. An unknown string makes the
    /// handler stop, except for the indicator, which falls back to None.
    /// </summary>
    private static readonly Dictionary<string, TutorialCharacterTextPosition> CHARACTER_TEXT_POSITIONS;
    private static readonly Dictionary<string, TutorialCharacterVariant> CHARACTER_VARIANTS;
    private static readonly Dictionary<string, ForcedMoveType> FORCED_MOVE_TYPES;
    private static readonly Dictionary<string, TutorialIndicatorType> INDICATOR_TYPES;
    // ************ PRIVATE MEMBERS ************
    private double m_next_cancel_sleep_time;
    /// <summary>
    /// Set from the server's show-card time and cleared to 0 whenever the action queue drains, so a
    /// duration lasts only until the queued actions finish.
    /// </summary>
    private float m_min_card_show_duration;
    // ************ CONSTRUCTOR ************
    public BattleTutorial(string tutorial_id, string battle_token, string player_battle_id,
                          CardManager card_manager, SocketIOAdapterBase socket_adapter = null)
        : base(battle_token, player_battle_id, card_manager, socket_adapter)
    {
        // Only the id is stored here; IsTrainingTutorial is worked out later in on_init from this
        // id.
        TutorialID = tutorial_id;
    }
    // ************ STATIC CONSTRUCTOR ************
    static BattleTutorial()
    {
        // Shared empty payload used as move_data for a NONE forced move, so the Contains checks in
        // on_tutorial_move_display all find nothing.
        EMPTY_DICTIONARY = new Dictionary<object, object>();

        // Keys match the position value of a character display payload.
        CHARACTER_POSITIONS = new Dictionary<string, TutorialCharacterPosition> {
            { "BOTTOM", TutorialCharacterPosition.Bottom },
            { "RIGHT",  TutorialCharacterPosition.Right },
        };

        // Matched against the optional second word of the character value, for example "TOP" in
        // "CRAZED TOP".
        CHARACTER_TEXT_POSITIONS = new Dictionary<string, TutorialCharacterTextPosition> {
            { "LEFT", TutorialCharacterTextPosition.Left },
            { "OK",   TutorialCharacterTextPosition.OK },
            { "TOP",  TutorialCharacterTextPosition.Top },
        };

        // Matched against the first word of the character value.
        CHARACTER_VARIANTS = new Dictionary<string, TutorialCharacterVariant> {
            { "NORMAL",       TutorialCharacterVariant.Normal },
            { "CRAZED",       TutorialCharacterVariant.Crazed },
            { "AWE_INSPIRED", TutorialCharacterVariant.AweInspired },
        };

        // Matched against the id inside next_move in on_tutorial_move_display.
        FORCED_MOVE_TYPES = new Dictionary<string, ForcedMoveType> {
            { "PLAYER_PLAY_CARD",    ForcedMoveType.CardPlay },
            { "PLAYER_END_TURN",     ForcedMoveType.EndTurn },
            { "PLAYER_MANA_COIN",    ForcedMoveType.ManaCoin },
            { "PLAYER_MULLIGAN",     ForcedMoveType.Mulligan },
            { "PLAYER_ATTACK_UNIT",  ForcedMoveType.UnitAttack },
            { "PLAYER_MOVE_UNIT",    ForcedMoveType.UnitMove },
            { "PLAYER_EMOTE",        ForcedMoveType.Emote },
            { "PLAYER_ACTION_INVALID", ForcedMoveType.Invalid },
        };

        // Read from the top-level payload of a move display; a missing or unknown value becomes
        // None.
        INDICATOR_TYPES = new Dictionary<string, TutorialIndicatorType> {
            { "NONE",            TutorialIndicatorType.None },
            { "ARROW",           TutorialIndicatorType.Arrow },
            { "ARROW_WITH_TRAIL", TutorialIndicatorType.ArrowWithTrail },
        };
    }
    // ************ EVENTS ************
    public static event TutorialCharacterShowAction on_battle_tutorial_character_show_event = null;
    /// <summary>
    /// These events are static, so subscribers get them from whichever tutorial battle raises them.
    /// Every raise checks for null, so having no subscriber is allowed.
    /// </summary>
    public static event Action on_battle_tutorial_character_dismiss_event = null;
    /// <summary>
    /// Raised with the new forced move and its indicator, and raised again with indicator None by
    /// reset_requirements after the move is cleared.
    /// </summary>
    public static event Action<ForcedMove, TutorialIndicatorType>
        on_battle_tutorial_force_move_event = null;
    /// <summary>
    /// Raised while the completed ForcedMove still holds its values, just before reset_requirements
    /// clears it.
    /// </summary>
    public static event Action<ForcedMove>
        on_battle_tutorial_force_move_complete_event = null;
    /// <summary>
    /// Carries the resource name and the position read from the resource display payload.
    /// </summary>
    public static event Action<string, IntVector2> on_battle_tutorial_step_show_event = null;
    public static event Action<string> on_battle_tutorial_step_dismiss_event = null;
    /// <summary>
    /// Carries the widget name, the text and the payload duration cast to float.
    /// </summary>
    public static event Action<string, string, float>
        on_battle_tutorial_tooltip_show_event = null;
    public static event Action<string> on_battle_tutorial_tooltip_dismiss_event = null;
    // ************ PUBLIC PROPERTIES ************
    public bool IsTrainingTutorial { get; private set; }

    /// <summary>
    /// Used as the key for the TutorialManager index and id lookups.
    /// </summary>
    public string TutorialID { get; private set; }
    // ************ BATTLE OVERRIDE PROPERTIES ************
    public override bool AllowExit
    {
        get
        {
            // A training replay may always exit, even when the base battle forbids it.
            return (base.AllowExit || IsTrainingTutorial);
        }
    }

    public override bool AllowResign
    {
        get
        {
            // Resigning is never offered in a tutorial or training battle.
            return false;
        }
    }

    public override bool AllowSkip
    {
        get
        {
            // Scans the skip-button flags from 0 up to this tutorial's index, clamped to the last
            // flag. For example, index 5 with 3 flags gives max_index 2, so flags 0..2 are
            // checked. If any flag is set, skip is offered only when exit is not. A negative index
            // skips the loop and gives false.
            int tutorial_battle_index =
                MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_index(
                    TutorialID);
            int max_index = Mathf.Min(tutorial_battle_index,
                                      ABVariables.TUTORIAL_SKIP_BUTTONS.Length - 1);

            for (int index = 0; index <= max_index; ++index)
            {
                if (ABVariables.TUTORIAL_SKIP_BUTTONS[index].Value)
                {
                    return !AllowExit;
                }
            }
            return false;
        }
    }

    public override BattleType BattleType
    {
        get
        {
            // A tutorial that was already completed is reported as Training.
            return ((!IsTrainingTutorial) ? BattleType.Tutorial : BattleType.Training);
        }
    }

    public override float MinCardShowDuration
    {
        get
        {
            // Zero unless a show-card event arrived since the action queue last drained.
            return m_min_card_show_duration;
        }
    }

    public override double TurnSecondsRemaining
    {
        get
        {
            // A constant -1 rather than a countdown, in every state.
            return -1.0;
        }
    }

    // ************ PUBLIC STATIC METHODS ************
    public static bool is_battle_tutorial<T>() where T : TutorialBattleBase
    {
        // Checks the battle currently held by Main.BattleManager.
        return is_battle_tutorial<T>(Main.BattleManager.Battle);
    }

    public static bool is_battle_tutorial<T>(Battle battle) where T : TutorialBattleBase
    {
        // True only when battle is a BattleTutorial whose id equals the id TutorialManager gives
        // for T. A null or non-tutorial battle yields false.
        BattleTutorial tb = battle as BattleTutorial;
        return (tb != null &&
                tb.TutorialID == MonoBehaviourSingleton<TutorialManager>.Instance
                                 .get_tutorial_battle_id<T>());
    }

    // ************ BATTLE OVERRIDE PUBLIC METHODS ************
    public override PlayerActionError attack_unit(UnitBase attacker, UnitBase target,
                                                  bool preview = false)
    {
        // Previews are always refused here. Only real attack requests reach the base method.
        if (preview)
        {
            return PlayerActionError.Invalid;
        }
        else
        {
            return base.attack_unit(attacker, target, preview);
        }
    }

    public override void end_turn()
    {
        // Ending the turn is silently ignored while a forced move of another type is pending. It
        // goes through when there is no forced move.
        if (ForcedMove == null || ForcedMove.MoveType == ForcedMoveType.EndTurn)
        {
            base.end_turn();
        }
    }

    public override float get_damage_intensity(BattlePlayerType player_type, int damage_amount)
    {
        // The 0 / 0.15 / 0.3 bands are split at 3 and 5 damage: 2 gives 0, 4 gives 0.15 and 7
        // gives 0.3. Negative amounts fall in the first band.
        if (damage_amount < 3)
        {
            return 0.0f;
        }
        else if (damage_amount <= 4)
        {
            return 0.15f;
        }
        else
        {
            return 0.3f;
        }
    }

    public override PlayerActionError move_unit(UnitBase unit, IntVector2 board_position,
                                                bool preview = false)
    {
        // As with attacks, a preview move is always refused and only real moves reach the base
        // method.
        if (preview)
        {
            return PlayerActionError.Invalid;
        }
        else
        {
            return base.move_unit(unit, board_position, preview);
        }
    }

    public override void mulligan(List<CardReferenceBase> cards)
    {
        // With a forced move pending, the mulligan is dropped silently unless it is a Mulligan
        // move and the list holds exactly one card equal (by !=) to ForcedMove.Card. Any other
        // list is forwarded only when no forced move exists.
        if (ForcedMove != null)
        {
            if (ForcedMove.MoveType != ForcedMoveType.Mulligan)
            {
                return;
            }
            else if (cards.Count != 1)
            {
                return;
            }
            else if (cards[0] != ForcedMove.Card)
            {
                return;
            }
        }
        base.mulligan(cards);
    }

    public override PlayerActionError play_card(CardReferenceBase card, IntVector2 board_position,
                                                bool preview = false, bool debug_force = false)
    {
        // Card-play previews are refused like attack and move previews.
        if (preview)
        {
            return PlayerActionError.Invalid;
        }
        else
        {
            return base.play_card(card, board_position, preview, debug_force);
        }
    }

    public override PlayerActionError send_emote(EmoteBase emote, bool local_only = false)
    {
        // The caller's local_only is ignored: emotes are always sent with true.
        return base.send_emote(emote, true);
    }

    public override PlayerActionError use_mana_coin()
    {
        // Refused whenever a forced move of another type exists, including NONE. Allowed when no
        // forced move is set.
        if (ForcedMove != null && ForcedMove.MoveType != ForcedMoveType.ManaCoin)
        {
            return PlayerActionError.Invalid;
        }
        else
        {
            return base.use_mana_coin();
        }
    }

    // ************ PUBLIC METHODS ************
    public void cancel_sleep()
    {
        // Three gates come first: the one-second throttle, pending queued actions, and a forced
        // move the player still has to make. Any of them blocks the request.
        if (Main.CurrentTime < m_next_cancel_sleep_time)
        {
            return;
        }
        else if (ActionManager.NumActionsRemaining > 0)
        {
            return;
        }
        else if (ForcedMove != null && ForcedMove.MoveType != ForcedMoveType.NONE)
        {
            return;
        }

        // The throttle is armed only when the request is actually sent.
        m_next_cancel_sleep_time = Main.CurrentTime + 1.0;
        SocketAdapter.emit(EVENT_CLIENT_TUTORIAL_CANCEL_SLEEP, null);
    }

    public void continue_tutorial()
    {
        // Signals the server only while the battle is still running and the action queue, if any,
        // is empty.
        if (BattleState < BattleState.BattleEnded && ActionManager != null &&
            ActionManager.NumActionsRemaining == 0)
        {
            SocketAdapter.emit(EVENT_CLIENT_TUTORIAL_READY, null);
        }
    }

    // ************ BATTLE OVERRIDE PROTECTED METHODS ************
    protected override void add_listeners()
    {
        // Base listeners are added first, then the eight tutorial server events are bound to their
        // handlers.
        base.add_listeners();
        SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_CHARACTER_DISPLAY,
                                        on_tutorial_character_display);
        SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_CHARACTER_HIDE,
                                        on_tutorial_character_hide);
        SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_MOVE_DISPLAY,
                                        on_tutorial_move_display);
        SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_RESOURCE_DISPLAY,
                                        on_tutorial_resource_display);
        SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_RESOURCE_HIDE,
                                        on_tutorial_resource_hide);
        SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_SHOW_CARD, on_tutorial_show_card);
        SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_TOOLTIP_DISPLAY,
                                        on_tutorial_tooltip_display);
        SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_TOOLTIP_HIDE,
                                        on_tutorial_tooltip_hide);
    }

    protected override void on_init()
    {
        int tutorial_battle_index =
            MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_index(
                TutorialID);
        // A tutorial whose battle index is already completed runs as a training replay, which
        // changes BattleType and AllowExit.
        IsTrainingTutorial = MonoBehaviourSingleton<TutorialManager>.Instance
                                 .has_completed_tutorial(tutorial_battle_index);
    }

    protected override void on_battle_action_manager_queue_empty_listener()
    {
        // The base handler runs first, then the show duration is cleared, so it applies only to
        // the batch of actions that just finished.
        base.on_battle_action_manager_queue_empty_listener();
        m_min_card_show_duration = 0.0f;
        // continue_tutorial checks the battle state again, together with the queue count, before
        // it emits.
        if (BattleState < BattleState.BattleEnded)
        {
            continue_tutorial();
        }
    }

    protected override PlayerActionError is_valid_attack(UnitBase attacker, UnitBase target)
    {
        // With a forced move, an attack is valid only for a UnitAttack move whose unit is the
        // attacker, compared by reference through object casts, and only against a non-null target
        // at ForcedMove.Target. All other attacks return Invalid before the base check.
        if (ForcedMove != null)
        {
            if (ForcedMove.MoveType != ForcedMoveType.UnitAttack)
            {
                return PlayerActionError.Invalid;
            }
            else if ((object) ForcedMove.Unit != (object) attacker)
            {
                return PlayerActionError.Invalid;
            }
            else if (target == null || target.BoardPosition != ForcedMove.Target)
            {
                return PlayerActionError.Invalid;
            }
        }

        return base.is_valid_attack(attacker, target);
    }

    protected override PlayerActionError is_valid_move(UnitBase unit, IntVector2 board_position)
    {
        if (ForcedMove != null)
        {
            // A move is valid only for a UnitMove move whose unit is the same reference and whose
            // target equals board_position exactly.
            if (ForcedMove.MoveType != ForcedMoveType.UnitMove)
            {
                return PlayerActionError.Invalid;
            }
            else if ((object) ForcedMove.Unit != (object) unit)
            {
                return PlayerActionError.Invalid;
            }
            else if (ForcedMove.Target != board_position)
            {
                return PlayerActionError.Invalid;
            }
        }

        return base.is_valid_move(unit, board_position);
    }

    protected override PlayerActionError is_valid_play(CardReferenceBase card,
                                                       IntVector2 board_position,
                                                       bool debug_force = false)
    {
        if (ForcedMove != null)
        {
            // A play is valid only for a CardPlay move with the matching card. A null Target
            // accepts any board position.
            if (ForcedMove.MoveType != ForcedMoveType.CardPlay)
            {
                return PlayerActionError.Invalid;
            }
            else if (ForcedMove.Card != card)
            {
                return PlayerActionError.Invalid;
            }
            else if (ForcedMove.Target != null && ForcedMove.Target != board_position)
            {
                return PlayerActionError.Invalid;
            }
        }

        return base.is_valid_play(card, board_position, debug_force);
    }

    protected override void on_card_play_complete(IDictionary data, IDictionary request,
                                                  string triggered_player_id, string event_id)
    {
        // The same order is used in every completion override: raise the completion event with the
        // move still filled in, reset it, which raises the force-move event with None, and then
        // run the base handler.
        if (ForcedMove != null && ForcedMove.MoveType == ForcedMoveType.CardPlay)
        {
            if (on_battle_tutorial_force_move_complete_event != null)
            {
                on_battle_tutorial_force_move_complete_event(ForcedMove);
            }
            reset_requirements();
        }

        base.on_card_play_complete(data, request, triggered_player_id, event_id);
    }

    protected override void on_mana_coin_use_complete(IDictionary data, IDictionary request,
                                                      string triggered_player_id,
                                                      string event_id)
    {
        if (ForcedMove != null && ForcedMove.MoveType == ForcedMoveType.ManaCoin)
        {
            if (on_battle_tutorial_force_move_complete_event != null)
            {
                on_battle_tutorial_force_move_complete_event(ForcedMove);
            }
            reset_requirements();
        }

        base.on_mana_coin_use_complete(data, request, triggered_player_id, event_id);
    }

    protected override void on_mulligan_complete(IDictionary data, IDictionary request,
                                                 string triggered_player_id, string event_id)
    {
        if (ForcedMove != null && ForcedMove.MoveType == ForcedMoveType.Mulligan)
        {
            if (on_battle_tutorial_force_move_complete_event != null)
            {
                on_battle_tutorial_force_move_complete_event(ForcedMove);
            }
            reset_requirements();
        }

        base.on_mulligan_complete(data, request, triggered_player_id, event_id);
    }

    protected override void on_turn_end_complete(IDictionary data, IDictionary request,
                                                 string triggered_player_id, string event_id)
    {
        if (ForcedMove != null && ForcedMove.MoveType == ForcedMoveType.EndTurn)
        {
            if (on_battle_tutorial_force_move_complete_event != null)
            {
                on_battle_tutorial_force_move_complete_event(ForcedMove);
            }
            reset_requirements();
        }

        base.on_turn_end_complete(data, request, triggered_player_id, event_id);
    }

    protected override void on_turn_end_paused(IDictionary data, IDictionary request,
                                               string triggered_player_id, string event_id)
    {
        // A paused turn end counts as completing an EndTurn forced move, just like a finished one.
        if (ForcedMove != null && ForcedMove.MoveType == ForcedMoveType.EndTurn)
        {
            if (on_battle_tutorial_force_move_complete_event != null)
            {
                on_battle_tutorial_force_move_complete_event(ForcedMove);
            }
            reset_requirements();
        }

        base.on_turn_end_paused(data, request, triggered_player_id, event_id);
    }

    // ************ PRIVATE METHODS ************
    // event handlers
    private void on_tutorial_character_display(IDictionary data, IDictionary request,
                                               string triggered_player_id, string event_id)
    {
        // The character, position and text keys are all required, or nothing is shown.
        if (!DictHelper.contains_all_keys(data, KEY_CHARACTER, KEY_POSITION, KEY_TEXT))
        {
            return;
        }

        string character_value = null;
        if (!DictHelper.try_get_object<string>(data, KEY_CHARACTER, out character_value, true))
        {
            return;
        }

        // The character value is split on spaces. The first word picks the variant and the
        // optional second word the text position, which defaults to Left. "NORMAL" gives Normal
        // with Left, "AWE_INSPIRED OK" gives AweInspired with OK, and an unknown second word drops
        // the event.
        string[] character_value_parts = character_value.Split(new char[] { ' ' });
        if (character_value_parts.Length == 0)
        {
            return;
        }

        TutorialCharacterVariant character_variant = TutorialCharacterVariant.None;
        if (!CHARACTER_VARIANTS.TryGetValue(character_value_parts[0], out character_variant))
        {
            return;
        }

        TutorialCharacterTextPosition text_position = TutorialCharacterTextPosition.Left;
        if (character_value_parts.Length > 1 &&
            !CHARACTER_TEXT_POSITIONS.TryGetValue(character_value_parts[1], out text_position))
        {
            return;
        }

        TutorialCharacterPosition character_position;
        if (!DictHelper.try_get_enum<TutorialCharacterPosition>(data, KEY_POSITION,
                                                                CHARACTER_POSITIONS,
                                                                out character_position, true))
        {
            return;
        }

        string text = null;
        if (!DictHelper.try_get_object<string>(data, KEY_TEXT, out text, true))
        {
            return;
        }

        // Fresh dialogue holds off cancel_sleep for one second.
        m_next_cancel_sleep_time = Main.CurrentTime + 1.0;
        string move_type = null;
        // Slide-in is used only when the optional move_type is exactly "SLIDE"; if the key is
        // absent, the character is shown without it.
        bool slide_in = (DictHelper.try_get_object<string>(data, KEY_MOVE_TYPE, out move_type,
                                                           false) &&
                         move_type == "SLIDE");

        if (on_battle_tutorial_character_show_event != null)
        {
            on_battle_tutorial_character_show_event(character_variant, character_position,
                                                    text_position, text, slide_in);
        }
    }

    private void on_tutorial_character_hide(IDictionary data, IDictionary request,
                                            string triggered_player_id, string event_id)
    {
        if (on_battle_tutorial_character_dismiss_event != null)
        {
            on_battle_tutorial_character_dismiss_event();
        }
    }

    private void on_tutorial_move_display(IDictionary data, IDictionary request,
                                          string triggered_player_id, string event_id)
    {
        // The previous forced move is cleared, and the UI told, before parsing starts. So a
        // malformed payload still leaves the old requirement removed.
        reset_requirements();

        IDictionary next_move = null;
        if (!DictHelper.try_get_object<IDictionary>(data, KEY_NEXT_MOVE, out next_move, true))
        {
            return;
        }

        ForcedMoveType move_type = ForcedMoveType.Invalid;
        if (!DictHelper.try_get_enum<ForcedMoveType>(next_move, KEY_ID, FORCED_MOVE_TYPES,
                                                     out move_type, true))
        {
            return;
        }

        IDictionary move_data = null;
        // A NONE move needs no data and uses the shared empty dictionary. Every other type
        // requires a data dictionary.
        if (move_type == ForcedMoveType.NONE)
        {
            move_data = EMPTY_DICTIONARY;
        }
        else if (!DictHelper.try_get_object<IDictionary>(next_move, KEY_DATA, out move_data, true))
        {
            return;
        }

        // One ForcedMove object is reused across steps. Fields not set from this payload keep
        // whatever reset left in them.
        if (ForcedMove == null)
        {
            ForcedMove = new ForcedMove();
        }

        ForcedMove.MoveType = move_type;
        // The position key wins over target_position when both are present.
        if (move_data.Contains(KEY_POSITION))
        {
            ForcedMove.Target = IntVector2.create(move_data[KEY_POSITION]);
        }
        else if (move_data.Contains(KEY_POSITION_TARGET))
        {
            ForcedMove.Target = IntVector2.create(move_data[KEY_POSITION_TARGET]);
        }

        if (move_data.Contains(KEY_POSITION_UNIT))
        {
            IntVector2 board_position = IntVector2.create(move_data[KEY_POSITION_UNIT]);
            // These early returns leave MoveType already updated but skip the indicator parsing
            // and the force-move event.
            if (board_position == null)
            {
                return;
            }
            ForcedMove.Unit = UnitManager.get_unit(board_position);
            if (ForcedMove.Unit == null)
            {
                return;
            }
        }

        IDictionary data_card;
        if (DictHelper.try_get_object<IDictionary>(move_data, KEY_CARD, out data_card, false))
        {
            CardReferenceData card_refererence_data = new CardReferenceData(data_card);
            ForcedMove.Card = CardManager.get_card_reference(card_refererence_data);
            // A tower card forces the local player's tower as the acting unit and replaces any
            // unit set from unit_position.
            if (ForcedMove.Card is CardReferenceTower)
            {
                ForcedMove.Unit = UnitManager.get_tower(BattlePlayerType.Local);
            }
        }

        TutorialIndicatorType indicator_type;
        // The indicator comes from the top-level payload, not from next_move.
        if (!DictHelper.try_get_enum<TutorialIndicatorType>(data, KEY_INDICATOR, INDICATOR_TYPES,
                                                            out indicator_type, false))
        {
            indicator_type = TutorialIndicatorType.None;
        }

        if (on_battle_tutorial_force_move_event != null)
        {
            on_battle_tutorial_force_move_event(ForcedMove, indicator_type);
        }
    }

    private void on_tutorial_resource_display(IDictionary data, IDictionary request,
                                              string triggered_player_id, string event_id)
    {
        string resource_name;
        if (!DictHelper.try_get_object<string>(data, KEY_RESOURCE, out resource_name, true))
        {
            return;
        }

        // The resource name is required. The position is read by direct indexing and passed to the
        // event as created.
        m_next_cancel_sleep_time = Main.CurrentTime + 1.0;
        IntVector2 position = IntVector2.create(data[KEY_RESOURCE_POSITION]);

        if (on_battle_tutorial_step_show_event != null)
        {
            on_battle_tutorial_step_show_event(resource_name, position);
        }
    }

    private void on_tutorial_resource_hide(IDictionary data, IDictionary request,
                                           string triggered_player_id, string event_id)
    {
        string resource_name;
        if (!DictHelper.try_get_object<string>(data, KEY_RESOURCE, out resource_name, true))
        {
            return;
        }

        if (on_battle_tutorial_step_dismiss_event != null)
        {
            on_battle_tutorial_step_dismiss_event(resource_name);
        }
    }

    private void on_tutorial_show_card(IDictionary data, IDictionary request,
                                       string triggered_player_id, string event_id)
    {
        int duration = 0;
        // The time value is required; if it is missing, the previous duration stays.
        if (!DictHelper.try_get_int(data, KEY_TIME, out duration, true))
        {
            return;
        }

        // For example, a time of 3 gives a minimum card show duration of 3.0 until the action
        // queue next drains.
        m_min_card_show_duration = (float) duration;
    }

    private void on_tutorial_tooltip_display(IDictionary data, IDictionary request,
                                             string triggered_player_id, string event_id)
    {
        string widget;
        // The widget and text keys are required; the duration is optional.
        if (!DictHelper.try_get_object<string>(data, KEY_WIDGET, out widget, true))
        {
            return;
        }

        string text;
        if (!DictHelper.try_get_object<string>(data, KEY_TEXT, out text, true))
        {
            return;
        }

        m_next_cancel_sleep_time = Main.CurrentTime + 1.0;
        double duration;
        // The result of reading the optional duration is not checked; duration holds whatever the
        // out parameter received.
        DictHelper.try_get_double(data, KEY_DURATION, out duration, false);

        if (on_battle_tutorial_tooltip_show_event != null)
        {
            on_battle_tutorial_tooltip_show_event(widget, text, (float) duration);
        }
    }

    private void on_tutorial_tooltip_hide(IDictionary data, IDictionary request,
                                          string triggered_player_id, string event_id)
    {
        string widget;
        // Only the widget name is required to dismiss a tooltip.
        if (!DictHelper.try_get_object<string>(data, KEY_WIDGET, out widget, true))
        {
            return;
        }

        if (on_battle_tutorial_tooltip_dismiss_event != null)
        {
            on_battle_tutorial_tooltip_dismiss_event(widget);
        }
    }

    protected override void on_unit_attack_complete(IDictionary data, IDictionary request,
                                                    string triggered_player_id, string event_id)
    {
        // Completes a UnitAttack forced move in the same order as the other completion handlers.
        if (ForcedMove != null && ForcedMove.MoveType == ForcedMoveType.UnitAttack)
        {
            if (on_battle_tutorial_force_move_complete_event != null)
            {
                on_battle_tutorial_force_move_complete_event(ForcedMove);
            }
            reset_requirements();
        }

        base.on_unit_attack_complete(data, request, triggered_player_id, event_id);
    }

    protected override void on_unit_move_complete(IDictionary data, IDictionary request,
                                                  string triggered_player_id, string event_id)
    {
        // Completes a UnitMove forced move in the same order.
        if (ForcedMove != null && ForcedMove.MoveType == ForcedMoveType.UnitMove)
        {
            if (on_battle_tutorial_force_move_complete_event != null)
            {
                on_battle_tutorial_force_move_complete_event(ForcedMove);
            }
            reset_requirements();
        }

        base.on_unit_move_complete(data, request, triggered_player_id, event_id);
    }

    protected override void on_socket_error_listener(SocketErrorType error_type)
    {
        // SocketErrorType.None is ignored. Every other error quits the battle with BattleError as
        // the source.
        if (error_type == SocketErrorType.None)
        {
            return;
        }
        quit_battle(BattleQuitSource.BattleError);
    }

    // other methods
    private void reset_requirements()
    {
        // Nothing happens without a forced move. Otherwise the move is reset and subscribers get
        // it again with indicator None, so the UI can remove its guidance.
        if (ForcedMove == null)
        {
            return;
        }

        ForcedMove.reset();

        if (on_battle_tutorial_force_move_event != null)
        {
            on_battle_tutorial_force_move_event(ForcedMove, TutorialIndicatorType.None);
        }
    }

    // ************ DELEGATES ************
    public delegate void TutorialCharacterShowAction(TutorialCharacterVariant variant,
                                                     TutorialCharacterPosition position,
                                                     TutorialCharacterTextPosition text_position,
                                                     string text, bool slide_in);
}
