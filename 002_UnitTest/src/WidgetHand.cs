/*
 * Drives the local player's battle hand: the hand cards, the tower card and the mana coin, each
 * held in a `CardAnchor` slot built in `Awake`. `setup` subscribes to battle, player, tutorial,
 * screen, unit and card events, and `shutdown` removes the same fourteen handlers. `populate`
 * pools any existing widgets, fills the slots and applies glow and drag rules through
 * `refresh_cards`. From then on the listeners react to battle events: they re-evaluate playability
 * when mana or turn state changes, draw new cards with animation when the opponent's turn begins,
 * and pool everything when the battle ends. When `ShowOnlyForcedCard` holds, only one hand card is
 * shown, placed after the first `Hand.Count` anchors.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WidgetHand : MonoBehaviour {

    #region Nested Classes
    /// <summary>
    /// Pairs a slot transform and its hide and show particle effects with the widget currently
    /// placed there, or null when the slot is empty.
    /// </summary>
    class CardAnchor {
        WidgetCardBase m_card = null;
        public WidgetCardBase Card {
            get {
                return m_card;
            }
            set {
                m_card = value;
                // Caches the external-card cast on every assignment. `CardExternal` is null
                // whenever the card is null or is not a `WidgetCardExternalBase`.
                m_card_external = (value as WidgetCardExternalBase);
            }
        }

        WidgetCardExternalBase m_card_external = null;
        public WidgetCardExternalBase CardExternal {
            get {
                return m_card_external;
            }
        }

        public Transform Anchor { get; set; }
        public ParticleSystem EffectHideCard { get; set; }
        public ParticleSystem EffectShowCard { get; set; }
    }

    #endregion // Nested Classes

    #region Constants
    
    /// <summary>
    /// Hashed once so the animator is not given a string on every lock change.
    /// </summary>
    static readonly int ANIM_PARAM_IS_LOCKED = Animator.StringToHash("is_locked");

    #endregion // Constants

    #region Public Properties
    public Transform TutorialAnchor {
        get {
            return m_anchor_tutorial;
        }
    }

    public Transform ManaCardAnchor {
        get {
            return m_mana_coin_anchor;
        }
    }
    public WidgetCardManaCoin ManaCard {
        get {
            return (m_mana_card.Card as WidgetCardManaCoin);
        }
    }
    public WidgetCardTower TowerCard {
        get {
            return (m_tower_card.Card as WidgetCardTower);
        }
    }
    public Transform TowerCardAnchor {
        get {
            return m_tower_card_anchor;
        }
    }

    /// <summary>
    /// True only in the first tutorial battle with the tutorial-improvements flag on. In that case
    /// `get_hand_size` returns 1 and `get_anchor_offset` pushes the single card past the regular
    /// anchors.
    /// </summary>
    static bool ShowOnlyForcedCard {
        get {
            return ABVariables.TUTORIAL_IMPROVEMENTS.Value && BattleTutorial.is_battle_tutorial<TutorialBattle01>();
        }
    }

    #endregion // Public Properties

    #region Member Variables

    [SerializeField] Transform m_anchor_tutorial = null;
    [SerializeField] GameObject m_display_tower_card = null;
    [SerializeField] Transform m_mana_coin_flyoff_target = null;

    // Config
    [SerializeField] UIGrid m_grid = null;
    [SerializeField] Transform m_mana_coin_anchor = null;
    [SerializeField] Transform m_tower_card_anchor = null;
    [SerializeField] Transform m_tower_card_anchor_parent = null;
    [SerializeField] float m_card_drag_z_offset = -50.0f;
    [SerializeField] Vector3 m_selected_tween_position_mana_coin_delta = MathHelper.VECTOR3_ZERO;
    [SerializeField] Vector3 m_selected_tween_position_delta = MathHelper.VECTOR3_ZERO;
    [SerializeField] float m_selected_tween_position_duration = 0.1f;

    /// <summary>
    /// Parallel to `m_cards` by index. A draw animation per anchor and a cached wait of that clip's
    /// length, both filled in `Awake`.
    /// </summary>
    Animation[] m_animations_draw = null;
    WaitForSeconds[] m_animations_draw_wait = null;

    // Runtime
    BattlePlayer m_player = null;

    /// <summary>
    /// Hand slots: the grid's direct children in order, followed by the tutorial anchor as the last
    /// element.
    /// </summary>
    CardAnchor[] m_cards = null;
    CardAnchor m_mana_card = null;
    /// <summary>
    /// Count of filled hand slots. `draw_cards_coroutine` compares it with
    /// `get_valid_card_anchor_count` to stop drawing.
    /// </summary>
    int m_num_cards = 0;

    Animator m_tower_animator = null;
    CardAnchor m_tower_card = null;

    #endregion // Member Variables

    #region Public Methods

    /// <summary>
    /// Must be paired with `shutdown`, because the events are static and would otherwise keep
    /// calling into this instance.
    /// </summary>
    public void setup() {
        Battle.on_battle_debug_set_deck_event += this.on_battle_debug_set_deck_listener;
        Battle.on_battle_debug_shuffle_cards_event += this.on_battle_debug_shuffle_cards_listener;
        Battle.on_battle_over_event += this.on_battle_over_listener;
        Battle.on_battle_quit_event += this.on_battle_quit_listener;
        Battle.on_battle_turn_begin_event += this.on_battle_turn_begin_listener;
        Battle.on_battle_turn_end_event += this.on_battle_turn_end_listener;
        BattlePlayer.on_battle_player_mana_changed_event += this.on_player_mana_changed_listener;
        BattlePlayer.on_battle_player_mana_coin_used_event += this.on_battle_player_mana_coin_used_listener;
        BattleTutorial.on_battle_tutorial_force_move_event += this.on_battle_tutorial_force_move_listener;
        ScreenBattle.on_card_deselect_event += this.on_card_deselect_listener;
        ScreenBattle.on_card_select_event += this.on_card_select_listener;
        UnitActionBase.on_unit_action_begin_event += this.on_unit_action_begin_listener;
        UnitBase.on_unit_spawn_event += this.on_unit_spawn_listener;
        WidgetCardBase.on_card_play_event += this.on_card_play_listener;
    }

    public void shutdown() {
        Battle.on_battle_debug_set_deck_event -= this.on_battle_debug_set_deck_listener;
        Battle.on_battle_debug_shuffle_cards_event -= this.on_battle_debug_shuffle_cards_listener;
        Battle.on_battle_over_event -= this.on_battle_over_listener;
        Battle.on_battle_quit_event -= this.on_battle_quit_listener;
        Battle.on_battle_turn_begin_event -= this.on_battle_turn_begin_listener;
        Battle.on_battle_turn_end_event -= this.on_battle_turn_end_listener;
        BattlePlayer.on_battle_player_mana_changed_event -= this.on_player_mana_changed_listener;
        BattlePlayer.on_battle_player_mana_coin_used_event -= this.on_battle_player_mana_coin_used_listener;
        BattleTutorial.on_battle_tutorial_force_move_event -= this.on_battle_tutorial_force_move_listener;
        ScreenBattle.on_card_deselect_event -= this.on_card_deselect_listener;
        ScreenBattle.on_card_select_event -= this.on_card_select_listener;
        UnitActionBase.on_unit_action_begin_event -= this.on_unit_action_begin_listener;
        UnitBase.on_unit_spawn_event -= this.on_unit_spawn_listener;
        WidgetCardBase.on_card_play_event -= this.on_card_play_listener;
    }

    public WidgetCardBase get_widget_card(CardReferenceBase card) {
        // Check tower card first
        if (card == this.TowerCard.CardReference) {
            return this.TowerCard;
        }

        CardAnchor anchor = System.Array.Find<CardAnchor>(m_cards, x => x.Card != null && x.CardExternal.CardReference == card);
        return (anchor != null ? anchor.Card : null);
    }

    /// <summary>
    /// Builds one entry per displayed hand position so that entry i lands on anchor `anchor_offset
    /// + i` in the overload below. Empty hand positions become null entries, which keeps later
    /// cards in their own slots.
    /// </summary>
    public void populate(Battle battle) {
        List<WidgetCardExternalBase> cards = new List<WidgetCardExternalBase>();
        BattlePlayer local_player = battle.get_player(BattlePlayerType.Local);
        int hand_size = WidgetHand.get_hand_size(local_player);
        int anchor_offset = WidgetHand.get_anchor_offset(local_player);
        // In normal play both offsets are 0 and every hand position is shown. In tutorial mode one
        // card is shown, taken from the hand index chosen by `get_next_card_offset`.
        int next_card_offset = WidgetHand.get_next_card_offset(battle, local_player);

        for (int i = 0; i < hand_size; ++i) {
            CardReferenceBase card = local_player.Hand[i + next_card_offset];
            if (card == null) {
                // Account for hand positions
                cards.Add(null);
            } else {
                Transform widget_anchor = m_cards[anchor_offset + i].Anchor;
                WidgetCardExternalBase widget_card = WidgetCardExternalBase.create(card, widget_anchor, false, false);
                widget_card.IsBattleCard = true;
                cards.Add(widget_card);
            }
        }

        WidgetCardBase mana_card = null;
        if (local_player.HasManaCoin) {
            mana_card = WidgetCardManaCoin.create(Main.PlayerProfileManager.LocalProfile.CoinHP, m_mana_coin_anchor, false, false);
            mana_card .IsBattleCard = true;
        }

        populate(cards, mana_card, local_player);
    }

    /// <summary>
    /// Returns without pooling anything when `player` is null, and `m_player` is still cleared.
    /// Otherwise it pools all current widgets first, so replaced widgets are returned before the
    /// new ones are assigned.
    /// </summary>
    public void populate(List<WidgetCardExternalBase> cards, WidgetCardBase card_mana_coin, BattlePlayer player) {
        m_player = player;

        if (m_player == null) {
            return;
        }

        int anchor_offset = WidgetHand.get_anchor_offset(player);

        pool_all_cards();

        for (int i = 0; i < cards.Count; ++i) {
            // Populate with card references
            CardAnchor anchor = m_cards[anchor_offset + i];
            anchor.Card = cards[i];
            if (anchor != null && anchor.Card != null) {
                // `m_num_cards` was zeroed by `pool_all_cards`, so it ends up equal to the number
                // of non-null entries.
                m_num_cards++;
                anchor.Card.ColliderEnabled = true;
                anchor.Card.IsBattleCard = true;
            }
        }
        
        // Add Tower card
        m_tower_card.Card = WidgetCardExternalBase.create(m_player.TowerCard, m_tower_card.Anchor, false, false);
        m_tower_card.Card.IsBattleCard = true;

        // Add Mana Coin
        m_mana_card.Card = card_mana_coin;
        if (m_mana_card.Card != null) {
            m_mana_card.Card.ColliderEnabled = true;
            m_mana_card.Card.IsBattleCard = true;
        }

        // Cards glow and can be dragged only while a battle is running and this hand's player is
        // the active one.
        bool is_active_player = Main.BattleManager != null && Main.BattleManager.IsInBattle && Main.BattleManager.Battle.PlayerActive == m_player;
        refresh_cards(is_active_player);
    }

    /// <summary>
    /// Plays the hide effect of the first slot holding `card`, checking the hand slots, then the
    /// tower slot, then the mana slot. Does nothing when no slot matches.
    /// </summary>
    public void show_effect_hide(WidgetCardBase card) {
        int i;
        for (i = 0; i < m_cards.Length; ++i) {
            CardAnchor anchor = m_cards[i];

            if (anchor.Card == card) {
                anchor.EffectHideCard.Play();
                return;
            }
        }

        if (m_tower_card.Card == card) {
            m_tower_card.EffectHideCard.Play();
            return;
        }

        if (m_mana_card.Card == card) {
            m_mana_card.EffectHideCard.Play();
            return;
        }
    }

    /// <summary>
    /// Same search order as `show_effect_hide`, but it plays the show effect.
    /// </summary>
    public void show_effect_show(WidgetCardBase card) {
        int i;
        for (i = 0; i < m_cards.Length; ++i) {
            CardAnchor anchor = m_cards[i];

            if (anchor.Card == card) {
                anchor.EffectShowCard.Play();
                return;
            }
        }

        if (m_tower_card.Card == card) {
            m_tower_card.EffectShowCard.Play();
            return;
        }

        if (m_mana_card.Card == card) {
            m_mana_card.EffectShowCard.Play();
            return;
        }
    }

    /// <summary>
    /// The lock state is re-applied after activating the display, because `lock_tower_card` ignores
    /// calls while the display is hidden.
    /// </summary>
    public void show_tower_card(bool show) {
        NGUITools.SetActive(m_display_tower_card, show);
        if (show) {
            bool is_active_player = (Main.BattleManager != null && Main.BattleManager.IsInBattle && Main.BattleManager.Battle.PlayerActive == m_player);
            // Locked when it is not this player's turn or the player cannot play the tower card
            // now.
            lock_tower_card(!is_active_player || !m_player.CanPlayTowerCard);
        }
    }

    void lock_tower_card(bool is_locked) {
        // Skipped while the tower display is inactive; callers that show the display set the lock
        // afterwards.
        if (m_display_tower_card.gameObject.activeSelf) {
            m_tower_animator.SetBool(ANIM_PARAM_IS_LOCKED, is_locked);
        }
    }

    #endregion // Public Methods

    #region Private Methods

    /// <summary>
    /// Returns every widget to its pool, clears every slot and resets the card count. It is used
    /// before repopulating and when a battle ends or is quit.
    /// </summary>
    void pool_all_cards() {
        m_num_cards = 0;

        if (m_mana_card.Card != null) {
            m_mana_card.Card.return_to_pool();
            m_mana_card.Card = null;
        }

        if (m_tower_card.Card != null) {
            m_tower_card.Card.return_to_pool();
            m_tower_card.Card = null;
        }

        for (int i = 0; i < m_cards.Length; i++) {
            if (m_cards[i].Card != null) {
                m_cards[i].Card.return_to_pool();
                m_cards[i].Card = null;
            }
        }
    }

    /// <summary>
    /// One flag drives both glow and dragging: it is set only on the active player's turn, when the
    /// cast check returns `CanPlay` and the card has a valid play location. Null cards are skipped.
    /// </summary>
    void refresh_card(WidgetCardExternalBase card, bool is_active_player) {
        if (card != null) {
            bool enable_card_glow = is_active_player && m_player.can_cast_card(card.CardReference) == CardCastResult.CanPlay && card.CardReference.HasValidCardPlayLocations;
            card.IsDragEnabled = enable_card_glow;
            card.set_glow(enable_card_glow);
        }
    }

    /// <summary>
    /// Re-applies glow and drag state to the mana coin, the tower card and every hand slot. It does
    /// nothing once `m_player` has been cleared at battle end.
    /// </summary>
    void refresh_cards(bool is_active_player) {
        if (m_player == null) {
            return;
        }

        if (m_mana_card.Card != null) {
            bool enable_card_glow = is_active_player;
            Battle battle = Main.BattleManager.Battle;
            // During a tutorial forced move the coin stays interactive only if that move is the
            // mana coin; otherwise it follows the active-turn flag alone.
            if (enable_card_glow && battle != null && battle.ForcedMove != null) {
                enable_card_glow = battle.ForcedMove.MoveType == ForcedMoveType.ManaCoin;
            }
            m_mana_card.Card.IsDragEnabled = enable_card_glow;
            m_mana_card.Card.set_glow(enable_card_glow);
        }
        if (m_tower_card.Card != null) {
            // The tower card uses the same rule as `refresh_card`, applied through the slot's
            // cached external cast.
            bool enable_card_glow = is_active_player && m_player.can_cast_card(m_tower_card.CardExternal.CardReference) == CardCastResult.CanPlay && m_tower_card.CardExternal.CardReference.HasValidCardPlayLocations;
            m_tower_card.Card.IsDragEnabled = enable_card_glow;
            m_tower_card.Card.set_glow(enable_card_glow);
        }

        for (int i = 0; i < m_cards.Length; i++) {
            WidgetCardExternalBase card = m_cards[i].CardExternal;
            refresh_card(card, is_active_player);
        }
    }

    /// <summary>
    /// Drops the matching slot's anchor back to z = 0 and lets the card reset itself. The tower
    /// slot moves the anchor's parent rather than the anchor itself. In the hand loop only the
    /// first match is reset.
    /// </summary>
    void reset_position(WidgetCardBase card) {
        if (m_mana_card.Card == card) {
            Vector3 position = m_mana_coin_anchor.localPosition;
            position.z = 0.0f;
            m_mana_coin_anchor.localPosition = position;

            m_mana_card.Card.reset_position(false);
        }

        if (m_tower_card.Card == card) {
            Vector3 position = m_tower_card_anchor_parent.localPosition;
            position.z = 0.0f;
            m_tower_card_anchor_parent.localPosition = position;

            m_tower_card.Card.reset_position(false);
        }

        for (int i = 0; i < m_cards.Length; i++) {
            if (m_cards[i].Card == card) {
                Vector3 position = m_cards[i].Anchor.transform.localPosition;
                position.z = 0.0f;
                m_cards[i].Anchor.transform.localPosition = position;

                m_cards[i].Card.reset_position(false);
                break;
            }
        }
    }

    /// <summary>
    /// Mirror of `reset_position` for a selected card. The slot is pushed to `m_card_drag_z_offset`
    /// (default -50) and the card is tweened to the anchor's world position plus a delta over
    /// `m_selected_tween_position_duration` (default 0.1 s). The mana coin uses its own delta.
    /// </summary>
    void reset_to_selected_position(WidgetCardBase card) {
        if (m_mana_card.Card == card) {
            Vector3 position = m_mana_coin_anchor.localPosition;
            position.z = m_card_drag_z_offset;
            m_mana_coin_anchor.localPosition = position;

            m_mana_card.Card.move(m_mana_coin_anchor.position + m_selected_tween_position_mana_coin_delta, m_selected_tween_position_duration);
        }

        if (m_tower_card.Card == card) {
            Vector3 position = m_tower_card_anchor_parent.localPosition;
            position.z = m_card_drag_z_offset;
            m_tower_card_anchor_parent.localPosition = position;

            m_tower_card.Card.move(m_tower_card_anchor.position + m_selected_tween_position_delta, m_selected_tween_position_duration);
        }

        for (int i = 0; i < m_cards.Length; i++) {
            if (m_cards[i].Card == card) {
                Vector3 position = m_cards[i].Anchor.transform.localPosition;
                position.z = m_card_drag_z_offset;
                m_cards[i].Anchor.transform.localPosition = position;

                m_cards[i].Card.move(m_cards[i].Anchor.position + m_selected_tween_position_delta, m_selected_tween_position_duration);
                break;
            }
        }
    }

    /// <summary>
    /// Fills empty hand slots with hand cards that are not yet displayed, one at a time, playing
    /// each slot's draw animation when it has one.
    /// </summary>
    IEnumerator draw_cards_coroutine(Battle battle) {
        int hand_size = WidgetHand.get_hand_size(m_player);
        int anchor_offset = WidgetHand.get_anchor_offset(m_player);
        int valid_card_anchor_count = get_valid_card_anchor_count(m_player);
        int next_card_offset = WidgetHand.get_next_card_offset(battle, m_player);

        for (int i = 0; i < hand_size; ++i) {
            // Stops once the filled slots reach the usable anchor count, for example 4 with a
            // four-card hand and five anchors.
            if (m_num_cards >= valid_card_anchor_count) {
                break;
            }

            CardReferenceBase card = m_player.Hand[i + next_card_offset];
            // Skips empty hand positions and cards that some slot already shows, so cards kept
            // from earlier turns are not duplicated.
            if (card == null || System.Array.Find<CardAnchor>(m_cards, x => x.Card != null && x.CardExternal.CardReference == card) != null) {
                continue;
            }

            // Find empty anchor
            int anchor_index = System.Array.FindIndex<CardAnchor>(m_cards, anchor_offset, hand_size, x => x.Card == null);
            if (!m_cards.is_index_valid(anchor_index)) {
                break;
            }

            CardAnchor empty_anchor = m_cards[anchor_index];
            m_num_cards++;

            if (!m_animations_draw.is_index_valid(anchor_index) || m_animations_draw[anchor_index] == null) {
                // Draw card cards instantly
                empty_anchor.Card = WidgetCardExternalBase.create(card, empty_anchor.Anchor, false, false);
                empty_anchor.Card.IsBattleCard = true;

            } else {
                // Animate the drawing of cards
                Animation animation = m_animations_draw[anchor_index];
                animation.Play();

                // Skip a frame, so that card data of old card doesn't render
                yield return null;

                empty_anchor.Card = WidgetCardExternalBase.create(card, empty_anchor.Anchor, false, false);
                empty_anchor.Card.IsBattleCard = true;

                // Waits the full clip length cached in `Awake` for this slot.
                yield return m_animations_draw_wait[anchor_index];

                // The slot may have been emptied during the wait, for example by battle end
                // pooling or by the card being played. In that case the whole coroutine ends
                // rather than continuing to draw.
                if (empty_anchor.Card == null) {
                    yield break;
                }

                // Card may have moved since animation has finished
                // Refresh card data
                bool is_active_player = (battle.PlayerActive == m_player);
                refresh_card(empty_anchor.CardExternal, is_active_player);
                empty_anchor.Card.reset_position(false);
            }
        }
    }

    static int get_hand_size(BattlePlayer player) {
        return (WidgetHand.ShowOnlyForcedCard ? 1 : player.Hand.Count);
    }

    static int get_anchor_offset(BattlePlayer player) {
        return (WidgetHand.ShowOnlyForcedCard ? player.Hand.Count : 0);
    }

    /// <summary>
    /// Smallest of the shown hand size and the anchors left after the offset. In tutorial mode with
    /// a four-card hand and five anchors: min(1, 5 - 4) = 1.
    /// </summary>
    int get_valid_card_anchor_count(BattlePlayer player) {
        return Mathf.Min(WidgetHand.get_hand_size(player), m_cards.Length - WidgetHand.get_anchor_offset(player));
    }

    /// <summary>
    /// Picks which hand index the tutorial shows by cycling through four positions per round. Round
    /// 2 on the opponent's turn becomes 3, so `Hand[3]` is shown; a negative round counts as 0.
    /// </summary>
    static int get_next_card_offset(Battle battle, BattlePlayer local_player) {
        if (!WidgetHand.ShowOnlyForcedCard) {
            return 0;
        }

        bool is_active_player = (battle.PlayerActive == local_player);
        int round = Mathf.Max(0, battle.Round);
        if (!is_active_player) {
            ++round;
        }
        return round % 4;
    }

    /// <summary>
    /// Rebuilds widgets for the local player's hand in order, for the debug shuffle. Tower card
    /// references are skipped, and each card takes the next slot, at or after the last one used,
    /// that does not hold a tower widget.
    /// </summary>
    void redraw_hand(Battle battle) {
        if (m_player == null || m_player.BattlePlayerType != BattlePlayerType.Local) {
            return;
        }

        m_num_cards = 0;
        int anchor_offset = get_anchor_offset(m_player);
        int hand_size = WidgetHand.get_hand_size(m_player);
        int next_card_offset = WidgetHand.get_next_card_offset(battle, m_player);

        for (int i = 0; i < hand_size; ++i) {
            CardReferenceBase card = m_player.Hand[i + next_card_offset];
            if (card is CardReferenceTower) {
                continue;
            }

            // Find a new anchor spot to redraw
            int anchor_index = System.Array.FindIndex<CardAnchor>(m_cards, anchor_offset, x => !(x.Card is WidgetCardTower));
            // Advancing the start index past the slot just used sends the next card to a later
            // slot. When no slot is found the index is -1, and the loop stops at the check that
            // follows.
            anchor_offset = anchor_index + 1;
            if (!m_cards.is_index_valid(anchor_index)) {
                break;
            }

            CardAnchor new_anchor = m_cards[anchor_index];

            m_num_cards++;
            // Any widget already in the slot is pooled before it is replaced.
            if (new_anchor.Card != null) {
                new_anchor.Card.return_to_pool();
            }

            new_anchor.Card = WidgetCardExternalBase.create(card, new_anchor.Anchor, false, false);
            new_anchor.Card.IsBattleCard = true;

            bool is_active_player = battle.PlayerActive == m_player;
            refresh_card(new_anchor.CardExternal, is_active_player);
            new_anchor.Card.reset_position(false);
        }
    }

    #endregion // Private Methods

    #region Event Listeners

    void on_battle_debug_set_deck_listener(Battle battle) {
        populate(battle);
    }

    void on_battle_debug_shuffle_cards_listener(Battle battle) {
        redraw_hand(battle);
    }

    /// <summary>
    /// Clearing `m_player` makes the refresh, turn and redraw paths return early until the next
    /// `populate`.
    /// </summary>
    void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting) {
        pool_all_cards();
        m_player = null;
    }

    void on_battle_quit_listener(Battle battle, BattleQuitSource source) {
        pool_all_cards();
        m_player = null;
    }

    /// <summary>
    /// Only the local player's hand reacts. The tower lock follows the same rule as in
    /// `show_tower_card`.
    /// </summary>
    void on_battle_turn_begin_listener(Battle battle) {
        if (m_player == null || m_player.BattlePlayerType != BattlePlayerType.Local) {
            return;
        }

        bool is_active_player = battle.PlayerActive == m_player;
        lock_tower_card(!is_active_player || !m_player.CanPlayTowerCard);

        // New cards are drawn when the other player's turn begins, after dragging has been
        // disabled.
        if (!is_active_player) {
            // Disable dragging to play cards
            refresh_cards(false);
            // Draw new cards animated
            StartCoroutine(draw_cards_coroutine(battle));

        } else {
            refresh_cards(is_active_player);
        }
    }

    void on_battle_turn_end_listener(Battle battle, bool is_timeout, int local_mana_remaining) {
        if (m_player == null) {
            return;
        }

        // Disable dragging to play cards
        refresh_cards(false);

        // Reset all card z positions, even if they are being dragged
        if (m_mana_card.Card != null) {
            m_mana_card.Card.reset_position(false);
        }
        if (m_tower_card.Card != null) {
            m_tower_card.Card.reset_position(false);
        }

        for (int i = 0; i < m_cards.Length; i++) {
            if (m_cards[i].Card != null) {
                m_cards[i].Card.reset_position(false);
            }
        }
    }

    /// <summary>
    /// The tutorial's forced move is applied by refreshing as the active player, so the mana coin
    /// glows only if the move targets it.
    /// </summary>
    void on_battle_tutorial_force_move_listener(ForcedMove forced_move, TutorialIndicatorType indicator_type) {
        refresh_cards(true);
    }

    void on_card_play_listener(WidgetCardBase widget_card) {

        // Assume player has already played
        if (widget_card == m_tower_card.Card) {
            widget_card.IsDragEnabled = false;
            lock_tower_card(true);
        }

        CardAnchor anchor_slot = System.Array.Find<CardAnchor>(m_cards, x => x.Card == widget_card);
        if (anchor_slot == null) {
            return;
        }

        anchor_slot.Card.return_to_pool();
        anchor_slot.Card = null;
        m_num_cards--;
    }

    /// <summary>
    /// Ignores mana changes of other players and changes that happen outside this player's active
    /// turn.
    /// </summary>
    void on_player_mana_changed_listener(BattlePlayer player, int delta) {
        if (player != m_player) {
            return;
        }

        // Refresh cards when active player's mana changes
        bool is_active_player = (Main.BattleManager != null && Main.BattleManager.IsInBattle && Main.BattleManager.Battle.PlayerActive == m_player);
        if (!is_active_player) {
            return;
        }

        refresh_cards(is_active_player);
    }

    /// <summary>
    /// The coin flies from its own transform to the flyoff target; the bonus text is shown when the
    /// flight finishes. The coin widget is pooled right after the flyoff starts.
    /// </summary>
    void on_battle_player_mana_coin_used_listener(BattlePlayer player, ManaCoinUseData data) {
        if (player.BattlePlayerType != BattlePlayerType.Local || m_mana_card.Card == null) {
            return;
        }

        Choreography.Options mana_coin_flyoff_options = new Choreography.Options();
        mana_coin_flyoff_options.ChoreographyOrigin = m_mana_card.Card.transform;
        mana_coin_flyoff_options.BezierOptions.End = m_mana_coin_flyoff_target;
        mana_coin_flyoff_options.BezierOptions.OnFinishedEvent += this.on_mana_coin_flyoff_finished_listener;

        MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffScreenManaBonus>(mana_coin_flyoff_options);

        m_mana_card.Card.return_to_pool();
        m_mana_card.Card = null;
    }

    void on_mana_coin_flyoff_finished_listener() {
        Choreography.Options flyoff_options = new Choreography.Options();
        flyoff_options.ChoreographyOrigin = m_mana_coin_flyoff_target;
        flyoff_options.Text = "+1";
        MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffScreenMana>(flyoff_options);
    }

    /// <summary>
    /// A card that is being played keeps its position instead of snapping back to its slot.
    /// </summary>
    void on_card_deselect_listener(WidgetCardBase card) {
        if (!card.IsPlaying) {
            reset_position(card);
        }
    }

    void on_card_select_listener(WidgetCardBase card) {
        reset_to_selected_position(card);
    }

    void on_unit_action_begin_listener(UnitActionBase action) {
        bool is_active_player = (Main.BattleManager != null && Main.BattleManager.IsInBattle && Main.BattleManager.Battle.PlayerActive == m_player);
        if (!is_active_player) {
            return;
        }

        // Refresh cards because mana may change if we play cards
        refresh_cards(is_active_player);
    }

    void on_unit_spawn_listener(UnitBase unit) {
        // Unlike the other listeners, this one checks `IsLocalPlayerTurn` rather than comparing
        // the active player with `m_player`.
        bool is_active_player = (Main.BattleManager != null && Main.BattleManager.IsInBattle && Main.BattleManager.Battle.IsLocalPlayerTurn);
        if (!is_active_player) {
            return;
        }

        // Refresh cards because mana may change if we play cards
        refresh_cards(is_active_player);
    }

    #endregion // Event Listeners

    #region MonoBehaviour Methods

    /// <summary>
    /// Builds the slot layout once: the grid's direct children, including inactive ones, followed
    /// by the tutorial anchor. All of them are deactivated in sandbox mode.
    /// </summary>
    void Awake() {
        // Ignore controls for tutorial pool
        Transform grid_transform = m_grid.transform;
        Transform[] card_controls = grid_transform.get_components_in_direct_children<Transform>(true);
        Transform[] all_children = new Transform[card_controls.Length + 1];
        card_controls.CopyTo(all_children, 0);
        all_children[card_controls.Length] = m_anchor_tutorial;
        all_children.set_all_active(!Bootstrapper.IsSandbox);

        // Store card anchors
        ParticleSystem[] widget_card_particles = null;
        m_cards = new CardAnchor[all_children.Length];
        m_animations_draw = new Animation[all_children.Length];
        m_animations_draw_wait = new WaitForSeconds[all_children.Length];

        for (int i = 0; i < m_cards.Length; ++i) {
            Transform anchor = all_children[i];
            // Each anchor is expected to carry at least two particle systems in its children, the
            // first used as the hide effect and the second as the show effect. The tower and mana
            // anchors below follow the same rule.
            widget_card_particles = anchor.GetComponentsInChildren<ParticleSystem>(true);
            m_cards[i] = new CardAnchor {
                Anchor = anchor,
                EffectHideCard = widget_card_particles[0],
                EffectShowCard = widget_card_particles[1]
            };

            Animation anim = anchor.GetComponent<Animation>();
            m_animations_draw[i] = anim;
            // Each hand anchor needs an `Animation` with a clip. Its length is cached so that
            // `draw_cards_coroutine` can reuse one `WaitForSeconds` per slot.
            m_animations_draw_wait[i] = new WaitForSeconds(anim.clip.length);
        }

        widget_card_particles = m_tower_card_anchor.GetComponentsInChildren<ParticleSystem>(true);
        m_tower_card = new CardAnchor {
            Anchor = m_tower_card_anchor,
            EffectHideCard = widget_card_particles[0],
            EffectShowCard = widget_card_particles[1]
        };
        widget_card_particles = m_mana_coin_anchor.GetComponentsInChildren<ParticleSystem>(true);
        m_mana_card = new CardAnchor {
            Anchor = m_mana_coin_anchor,
            EffectHideCard = widget_card_particles[0],
            EffectShowCard = widget_card_particles[1]
        };

        // The lock animator sits on the tower anchor; `lock_tower_card` drives its `is_locked`
        // parameter.
        m_tower_animator = m_tower_card_anchor.GetComponent<Animator>();
    }

    #endregion // MonoBehaviour Methods

}
