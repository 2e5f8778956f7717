/*
 * Shows the displayed deck's cards in slots, and sorts every other card definition into four
 * inventory groups: normal, tower, locked and coming soon. A three-state machine (Idle,
 * ReplaceNormalCard, ReplaceTowerCard) controls which widgets accept clicks, shaking and dragging.
 * show_card_replacement enters a replace state from the use button or the info popup. Clicks and
 * drag releases then route to replace_card_coroutine or to an in-deck swap, and both write the
 * deck list and save it. set_deck redraws the deck slots and labels, and refresh_cards rebuilds
 * the groups; both rerun after inventory updates. A one-time scroll animation runs on show,
 * tracked by a saved flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class ScreenCardCollection : ScreenBase
{
    /// <summary>
    /// Save key for the first-time scroll flag. A different key reads as not yet shown, because the
    /// getter defaults to false.
    /// </summary>
    private const string DID_SHOW_FTUE_SCROLL_SAVE_KEY = "ScreenCardCollection::DidShowFTUEScroll";
    /// <summary>
    /// Sprite names that set_deck assigns to the deck tab buttons to mark which deck is displayed.
    /// </summary>
    private const string SPRITE_DECK_BUTTON_SELECTED = "Button27";
    private const string SPRITE_DECK_BUTTON_UNSELECTED = "Button28";

    /// <summary>
    /// Local z given to a card when a drag starts in a replace state; the release handler sets z
    /// back to 0.
    /// </summary>
    [SerializeField]
    private float m_card_drag_z_position = -50.0f;
    [SerializeField]
    private UIGrid m_current_deck_grid;
    [SerializeField]
    private WidgetCardSlotInventory m_current_deck_tower_card;
    [SerializeField]
    private Vector3 m_drag_slot_card_size = new Vector3(0.5f, 0.5f, 0.5f);
    [SerializeField]
    private AnimationCurve m_ftue_scroll_animation_curve;
    [SerializeField]
    private float m_ftue_scroll_duration = 2.0f;
    [SerializeField]
    private GameObject[] m_idle_state_objects;
    [SerializeField]
    private WidgetInventoryGroupComingSoonCards m_inventory_group_coming_soon;
    [SerializeField]
    private WidgetInventoryGroupLockedCards m_inventory_group_locked;
    [SerializeField]
    private WidgetInventoryGroupNormalCards m_inventory_group_normal;
    [SerializeField]
    private WidgetInventoryGroupTowerCards m_inventory_group_tower;
    [SerializeField]
    private UILabel m_label_average_mana_cost;
    [SerializeField]
    private UILabel m_label_normal_cards_found;
    [SerializeField]
    private UILabel m_label_tower_cards_found;
    [SerializeField]
    private UIPanel m_panel;
    [SerializeField]
    private TweenController m_replace_normal_card_tween_controller;
    [SerializeField]
    private GameObject[] m_replace_normal_card_objects;
    [SerializeField]
    private WidgetCardSlot m_replace_normal_card_card_slot;
    [SerializeField]
    private TweenController m_replace_tower_tween_controller;
    [SerializeField]
    private GameObject[] m_replace_tower_card_objects;
    [SerializeField]
    private WidgetCardSlot m_replace_tower_card_card_slot;
    [SerializeField]
    private UIScrollView m_scroll_view;
    /// <summary>
    /// Each entry's array index is used as the deck index in on_show_deck_button_click and compared
    /// with Deck.ID in set_deck, so the order must match the deck list.
    /// </summary>
    [SerializeField]
    private ShowDeckButtonGroup[] m_show_deck_button_groups;
    /// <summary>
    /// Strength handed to SpringPanel when a replace state scrolls the panel back to zero.
    /// </summary>
    [SerializeField]
    private float m_scroll_to_top_strength = 3.0f;
    /// <summary>
    /// Added to the lower and upper scroll clamp limits computed in on_show_start.
    /// </summary>
    [SerializeField]
    private float m_y_min_offset;
    [SerializeField]
    private float m_y_max_offset;

    /// <summary>
    /// Deck being displayed, assigned by set_deck; set_screen_state(Idle) redraws it by passing it
    /// back to set_deck.
    /// </summary>
    private Deck m_current_deck;
    /// <summary>
    /// Non-tower deck slots, collected in Awake from the grid's children including inactive ones.
    /// set_deck fills them in deck order, one per visible non-tower card.
    /// </summary>
    private WidgetCardSlotInventory[] m_current_deck_card_slots;
    /// <summary>
    /// Deck slot currently enlarged under a dragged card, or null when none is.
    /// </summary>
    private WidgetCardSlotInventory m_drag_slot;
    /// <summary>
    /// Set while replace_card_coroutine waits out the retract animation, so a second replace
    /// started meanwhile exits at once.
    /// </summary>
    private bool m_is_busy;
    /// <summary>
    /// Static so it outlives this screen's show and dismiss. An upgrade sets it, set_deck
    /// highlights the matching slot, and it is cleared on a deck change, on a use click, or when a
    /// screen other than the two upgrade screens or this one is shown.
    /// </summary>
    private static CardReferenceBase s_card_selected_on_show = null;
    /// <summary>
    /// Reused hit buffer for RaycastNonAlloc; hits beyond ten are not reported.
    /// </summary>
    private RaycastHit2D[] m_raycast_hit_results = new RaycastHit2D[10];
    /// <summary>
    /// Card waiting to be placed in a replace state. show_card_replacement sets it before changing
    /// state, because set_screen_state puts it into the staging slot.
    /// </summary>
    private CardReferenceBase m_replacement_card;
    private ScreenState m_screen_state;

    public static event Action<ScreenCardCollection> on_ftue_scroll_finished_event;

    public static event Action<Deck, CardReferenceBase, CardReferenceBase> on_card_swap_event;

    /// <summary>
    /// The screen may slide away only while Idle.
    /// </summary>
    public override bool AllowScreenSlide
    {
        get
        {
            return m_screen_state == ScreenState.Idle;
        }
    }

    public bool DidShowFTUEScroll
    {
        get
        {
            return SaveSystem.get_bool(DID_SHOW_FTUE_SCROLL_SAVE_KEY, false);
        }
        set
        {
            SaveSystem.set_bool(DID_SHOW_FTUE_SCROLL_SAVE_KEY, value);
        }
    }

    /// <summary>
    /// Returns true only in Idle. From a replace state it cancels back to Idle and returns false;
    /// it also returns false without any change while input is disabled.
    /// </summary>
    public override bool navigate_backwards()
    {
        if (InputDisabled)
        {
            return false;
        }
        switch (m_screen_state)
        {
            case ScreenState.Idle:
            {
                return true;
            }
            default:
            {
                set_screen_state(ScreenState.Idle);
                break;
            }
        }
        return false;
    }

    public WidgetCardSlotInventory get_current_deck_slot(CardReferenceBase card)
    {
        return get_current_deck_slot(card.CardDefinition);
    }

    /// <summary>
    /// Matches by definition rather than by reference, so any reference to the same definition
    /// finds the slot. Normal slots are searched before the tower slot, and empty slots are
    /// skipped. Returns null when the shown deck does not hold the card.
    /// </summary>
    private WidgetCardSlotInventory get_current_deck_slot(CardDefinitionBase card)
    {
        for (int i = 0; i < m_current_deck_card_slots.Length; i++)
        {
            if (m_current_deck_card_slots[i].CardReference == null)
            {
                continue;
            }
            if (m_current_deck_card_slots[i].CardReference.CardDefinition != card)
            {
                continue;
            }
            return m_current_deck_card_slots[i];
        }
        if (m_current_deck_tower_card.CardReference != null && m_current_deck_tower_card.CardReference.CardDefinition == card)
        {
            return m_current_deck_tower_card;
        }
        return null;
    }

    /// <summary>
    /// Ignored during a replace. The clicked object's index among the tab groups picks the deck; an
    /// index with no deck does nothing. refresh_cards must follow, because the inventory groups
    /// exclude whatever the shown deck holds.
    /// </summary>
    public void on_show_deck_button_click(GameObject button)
    {
        if (m_screen_state == ScreenState.ReplaceNormalCard || m_screen_state == ScreenState.ReplaceTowerCard)
        {
            return;
        }
        for (int i = 0; i < m_show_deck_button_groups.Length; i++)
        {
            if (m_show_deck_button_groups[i].m_button == button)
            {
                if (!Main.DeckManager.Decks.is_index_valid(i))
                {
                    return;
                }
                set_deck(Main.DeckManager.Decks[i]);
                refresh_cards();
                return;
            }
        }
    }

    /// <summary>
    /// Tapping outside the cards cancels a pending replace.
    /// </summary>
    public void on_background_click()
    {
        if (m_screen_state == ScreenState.ReplaceNormalCard || m_screen_state == ScreenState.ReplaceTowerCard)
        {
            set_screen_state(ScreenState.Idle);
        }
    }

    /// <summary>
    /// ContextMenu lets the animation be triggered from the component's inspector menu in the Unity
    /// editor.
    /// </summary>
    [ContextMenu("FTUE Scroll")]
    public void ftue_scroll()
    {
        StartCoroutine(ftue_scroll_coroutine());
    }

    protected override void on_show_start()
    {
        // The deck is filled and the groups populated before the clamp is computed, so the bounds
        // are read with the content in place.
        set_deck(Main.DeckManager.ActiveDeck);
        refresh_cards();
        // The clamp runs from the min offset up to the content height minus half the panel height
        // plus the max offset. With bounds 2000 high, a panel 800 high and zero offsets, that
        // gives 0 to 1600.
        m_scroll_view.set_y_clamp(0.0f + m_y_min_offset, m_scroll_view.bounds.size.y - 0.5f * m_panel.height + m_y_max_offset);

        if (!DidShowFTUEScroll)
        {
            ftue_scroll();
        }

        base.on_show_start();
    }

    protected override void on_dismiss_start()
    {
        // Dismissing drops any replace in progress and redraws the deck in its Idle layout.
        set_screen_state(ScreenState.Idle);

        base.on_dismiss_start();
    }

    /// <summary>
    /// Registers the ten instance handlers that remove_listeners unregisters; the static
    /// screen-show handler is registered in Awake instead.
    /// </summary>
    protected override void add_listeners()
    {
        base.add_listeners();
        CardInventory.on_card_upgrading_event += on_card_upgrading_listener;
        CardManager.on_card_inventory_update_finished_event += on_card_inventory_update_finished_listener;
        PopupCardInfo.on_use_clicked_event += on_popup_card_info_use_clicked_listener;
        WidgetCardBase.on_card_click_event += on_card_click_listener;
        WidgetCardBase.on_card_drag_event += on_card_drag_listener;
        WidgetCardBase.on_card_drag_start_event += on_card_drag_start_listener;
        WidgetCardBase.on_card_drag_release_event += on_card_drag_release_listener;
        WidgetCardSlot.on_card_slot_clicked_event += on_card_slot_clicked_listener;
        WidgetCardSlotInventory.on_use_button_clicked_event += on_use_button_clicked_listener;
        WidgetCardSlotInventory.on_card_info_clicked_event += on_card_info_clicked_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        CardInventory.on_card_upgrading_event -= on_card_upgrading_listener;
        CardManager.on_card_inventory_update_finished_event -= on_card_inventory_update_finished_listener;
        PopupCardInfo.on_use_clicked_event -= on_popup_card_info_use_clicked_listener;
        WidgetCardBase.on_card_click_event -= on_card_click_listener;
        WidgetCardBase.on_card_drag_event -= on_card_drag_listener;
        WidgetCardBase.on_card_drag_start_event -= on_card_drag_start_listener;
        WidgetCardBase.on_card_drag_release_event -= on_card_drag_release_listener;
        WidgetCardSlot.on_card_slot_clicked_event -= on_card_slot_clicked_listener;
        WidgetCardSlotInventory.on_use_button_clicked_event -= on_use_button_clicked_listener;
        WidgetCardSlotInventory.on_card_info_clicked_event -= on_card_info_clicked_listener;
    }

    /// <summary>
    /// Static, so it keeps clearing the remembered upgrade card even while this screen is hidden.
    /// Showing either upgrade screen, or this one, keeps the highlight.
    /// </summary>
    private static void on_screen_show_listener(ScreenBase screen)
    {
        if (s_card_selected_on_show != null && !(screen is ScreenCardUpgrading) && !(screen is ScreenPlayerUpgrading) && !(screen is ScreenCardCollection))
        {
            s_card_selected_on_show = null;
        }
    }

    /// <summary>
    /// Springs the panel's local position back to zero, the top of the list.
    /// </summary>
    private void scroll_to_top()
    {
        SpringPanel.Begin(m_panel.cachedGameObject, MathHelper.VECTOR3_ZERO, m_scroll_to_top_strength);
    }

    /// <summary>
    /// Calls activate_deck and clears the highlight only when the deck actually changes, so a
    /// redraw of the same deck keeps both. Cards whose inventory entry hides them from the
    /// inventory are skipped entirely.
    /// </summary>
    private void set_deck(Deck deck)
    {
        if (m_current_deck != deck)
        {
            deck.activate_deck();
            s_card_selected_on_show = null;
        }
        m_current_deck = deck;

        // slot_index advances only for non-tower cards; every tower card goes to the single tower
        // slot.
        int slot_index = 0;
        float total_mana_cost = 0.0f;
        foreach (CardReferenceBase current in m_current_deck.Cards)
        {
            if (!Main.CardManager.Inventory[current.BaseID].ShowInInventory)
            {
                continue;
            }
            WidgetCardSlotInventory slot = null;
            if (current.CardType == CardType.Tower)
            {
                slot = m_current_deck_tower_card;
            }
            else
            {
                slot = m_current_deck_card_slots[slot_index++];
            }
            slot.set_card(current);
            // The mana total sums only the cards shown above, but the average below divides by the
            // full card count. For example, 8 cards totalling 28 mana format as "3.5".
            total_mana_cost += current.ManaCost;
            // Highlighted only when a remembered upgrade card exists and this slot's reference is
            // == to it.
            slot.set_selected(s_card_selected_on_show != null && slot.CardReference == s_card_selected_on_show);
        }

        // Tab j gets the selected sprite and its indicator turned on exactly when j equals the
        // deck's ID; every other tab is set to unselected.
        for (int j = 0; j < m_show_deck_button_groups.Length; j++)
        {
            if (j == m_current_deck.ID)
            {
                m_show_deck_button_groups[j].m_sprite.normalSprite = SPRITE_DECK_BUTTON_SELECTED;
                m_show_deck_button_groups[j].m_indicator.SetActive(true);
            }
            else
            {
                m_show_deck_button_groups[j].m_sprite.normalSprite = SPRITE_DECK_BUTTON_UNSELECTED;
                m_show_deck_button_groups[j].m_indicator.SetActive(false);
            }
        }

        // Skipped for an empty deck, which avoids dividing by zero and leaves the label's previous
        // text.
        if (m_current_deck.Cards.Count > 0)
        {
            m_label_average_mana_cost.text = Localization.Format("LABEL_AVERAGE_MANA_COST", (total_mana_cost / m_current_deck.Cards.Count).ToString("0.0"));
        }
        // Re-lays out the grid after the slots receive their cards.
        m_current_deck_grid.Reposition();
    }

    /// <summary>
    /// Refills the inventory groups: owned cards that the shown deck does not hold go to the normal
    /// or tower group, unowned cards that an arena unlocks are locked, the rest are coming soon.
    /// </summary>
    private void refresh_cards()
    {
        List<CardReferenceBase> normal_cards = new List<CardReferenceBase>();
        List<CardReferenceBase> tower_cards = new List<CardReferenceBase>();
        List<CardReferenceBase> locked_cards = new List<CardReferenceBase>();
        List<CardReferenceBase> coming_soon_cards = new List<CardReferenceBase>();
        // Walks every external definition once; each one that passes the ShowInInventory check
        // lands in at most one list.
        foreach (KeyValuePair<string, CardDefinitionExteneralBase> current in Main.CardManager.DefinitionsExternal)
        {
            string base_id = current.Value.BaseID;
            CardInventory inventory = null;
            if (!current.Value.ShowInInventory)
            {
                continue;
            }
            if (Main.CardManager.Inventory.TryGetValue(base_id, out inventory))
            {
                // Owned cards already in the shown deck are matched by base ID and left out, so
                // they appear only in the deck slots.
                if (!m_current_deck.Cards.Any((CardReferenceBase x) => x.BaseID == base_id))
                {
                    (current.Value.CardType == CardType.Tower ? tower_cards : normal_cards).Add(inventory.Card);
                }
            }
            else if (MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.Any((Arena x) => x.ArenaCards.ContainsKey(base_id)))
            {
                // Not owned but listed in some arena's card table: shown as a level-1 reference in
                // the locked group. Owned cards never reach this branch.
                locked_cards.Add(Main.CardManager.get_card_reference(base_id, 1));
            }
            else
            {
                coming_soon_cards.Add(Main.CardManager.get_card_reference(base_id, 1));
            }
        }
        m_inventory_group_normal.populate(normal_cards);
        m_inventory_group_tower.populate(tower_cards);
        m_inventory_group_locked.populate(locked_cards);
        m_inventory_group_coming_soon.populate(coming_soon_cards);
        // The counts are refreshed together with the groups.
        refresh_card_counts();
    }

    /// <summary>
    /// Counts per type over definitions shown in the inventory, deck membership aside. With 40
    /// shown normal definitions, 25 of them owned, the normal label formats 25 and 40.
    /// </summary>
    private void refresh_card_counts()
    {
        int normal_total = 0;
        int tower_total = 0;
        int normal_found = 0;
        int tower_found = 0;
        foreach (KeyValuePair<string, CardDefinitionExteneralBase> current in Main.CardManager.DefinitionsExternal)
        {
            if (!current.Value.ShowInInventory)
            {
                continue;
            }

            if (current.Value.CardType == CardType.Tower)
            {
                tower_total++;
            }
            else
            {
                normal_total++;
            }

            if (Main.CardManager.Inventory.ContainsKey(current.Value.BaseID))
            {
                if (current.Value.CardType == CardType.Tower)
                {
                    tower_found++;
                }
                else
                {
                    normal_found++;
                }
            }
        }
        m_label_normal_cards_found.text = Localization.Format("PHRASE_CARDS_FOUND", normal_found, normal_total);
        m_label_tower_cards_found.text = Localization.Format("PHRASE_CARDS_FOUND", tower_found, tower_total);
    }

    /// <summary>
    /// Restores the hovered slot's size and forgets it; does nothing when no slot is hovered.
    /// </summary>
    private void reset_drag_slot()
    {
        if (m_drag_slot != null)
        {
            m_drag_slot.reset_size();
            m_drag_slot = null;
        }
    }

    /// <summary>
    /// Applies visibility first, then the per-state actions, then the input flags of every widget,
    /// so every call leaves all flags consistent with the new state.
    /// </summary>
    private void set_screen_state(ScreenState state)
    {
        m_screen_state = state;
        NGUITools.SetActive(m_replace_normal_card_objects, m_screen_state == ScreenState.ReplaceNormalCard);
        NGUITools.SetActive(m_replace_tower_card_objects, m_screen_state == ScreenState.ReplaceTowerCard);
        switch (m_screen_state)
        {
            case ScreenState.Idle:
            {
                NGUITools.SetActive(m_idle_state_objects, true);
                m_replace_normal_card_tween_controller.reset(false);
                // Returning to Idle redraws the deck through set_deck, putting back slot contents
                // that a drag or replace may have moved.
                set_deck(m_current_deck);
                m_drag_slot = null;
                break;
            }
            default:
            {
                // Entering either replace state scrolls back to the top and shows the replacement
                // card in that state's staging slot.
                scroll_to_top();
                if (m_screen_state == ScreenState.ReplaceNormalCard)
                {
                    m_replace_normal_card_tween_controller.play(0);
                    m_replace_normal_card_card_slot.set_card(m_replacement_card);
                }
                else if (m_screen_state == ScreenState.ReplaceTowerCard)
                {
                    m_replace_tower_tween_controller.play(0);
                    m_replace_tower_card_card_slot.set_card(m_replacement_card);
                }
                break;
            }
        }
        // Deck slots take taps only in Idle, and shake and accept drags only in ReplaceNormalCard.
        // The tower slot and the inventory groups follow the same pattern below for their own card
        // type.
        foreach (WidgetCardSlotInventory slot in m_current_deck_card_slots)
        {
            slot.IsControllerEnabled = m_screen_state == ScreenState.Idle;
            slot.IsCardShakeEnabled = m_screen_state == ScreenState.ReplaceNormalCard;
            slot.IsDragEnabled = m_screen_state == ScreenState.ReplaceNormalCard;
        }
        // The scroll view is off outside Idle, so a drag moves cards rather than the list.
        m_scroll_view.enabled = m_screen_state == ScreenState.Idle;
        m_replace_normal_card_card_slot.IsDragEnabled = m_screen_state == ScreenState.ReplaceNormalCard;
        m_replace_tower_card_card_slot.IsDragEnabled = m_screen_state == ScreenState.ReplaceTowerCard;
        m_current_deck_tower_card.IsControllerEnabled = m_screen_state == ScreenState.Idle;
        m_current_deck_tower_card.IsCardShakeEnabled = m_screen_state == ScreenState.ReplaceTowerCard;
        m_current_deck_tower_card.IsDragEnabled = m_screen_state == ScreenState.ReplaceTowerCard;
        m_inventory_group_normal.IsControllersEnabled = m_screen_state == ScreenState.Idle;
        m_inventory_group_normal.IsCardShakeEnabled = m_screen_state == ScreenState.ReplaceNormalCard;
        m_inventory_group_tower.IsControllersEnabled = m_screen_state == ScreenState.Idle;
        m_inventory_group_tower.IsCardShakeEnabled = m_screen_state == ScreenState.ReplaceTowerCard;
        m_inventory_group_coming_soon.IsControllersEnabled = m_screen_state == ScreenState.Idle;
        m_inventory_group_locked.IsControllersEnabled = m_screen_state == ScreenState.Idle;
    }

    /// <summary>
    /// The card's type alone picks the replace state; m_replacement_card is assigned first because
    /// set_screen_state reads it.
    /// </summary>
    private void show_card_replacement(CardReferenceBase card)
    {
        m_replacement_card = card;
        if (card.CardType == CardType.Tower)
        {
            set_screen_state(ScreenState.ReplaceTowerCard);
        }
        else
        {
            set_screen_state(ScreenState.ReplaceNormalCard);
        }
    }

    /// <summary>
    /// Reacts only in Idle and only to slots of the locked group. It shows the locked description
    /// of the first arena whose card table holds the slot's base ID, and does nothing when no arena
    /// has it.
    /// </summary>
    private void on_card_slot_clicked_listener(WidgetCardSlot slot)
    {
        if (m_screen_state != ScreenState.Idle)
        {
            return;
        }
        if (!m_inventory_group_locked.m_widget_card_slots.Contains(slot as WidgetCardSlotLocked))
        {
            return;
        }
        Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault((Arena x) => x.ArenaCards.ContainsKey(slot.CardReference.BaseID));
        if (arena == null)
        {
            return;
        }
        Choreography.Options options = new Choreography.Options();
        options.Text = arena.DescriptionCardLocked;
        MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffTextUpCardLocked>(options);
    }

    /// <summary>
    /// slot names the deck card to be replaced; its deck index is found by reference. In the normal
    /// state the target slot is found by that same reference, while in the tower state the tower
    /// slot is always used. Exits early when busy, when the card is not in the deck, or when no
    /// target is found.
    /// </summary>
    private IEnumerator replace_card_coroutine(WidgetCardSlot slot)
    {
        if (m_is_busy)
        {
            yield break;
        }
        int index = m_current_deck.Cards.IndexOf(slot.CardReference);
        if (index < 0)
        {
            yield break;
        }
        WidgetCardSlot target_slot = null;
        WidgetCardSlot replace_slot = null;
        if (m_screen_state == ScreenState.ReplaceNormalCard)
        {
            target_slot = m_current_deck_card_slots.FirstOrDefault((WidgetCardSlotInventory x) => x.CardReference == m_current_deck.Cards[index]);
            replace_slot = m_replace_normal_card_card_slot;
        }
        else if (m_screen_state == ScreenState.ReplaceTowerCard)
        {
            target_slot = m_current_deck_tower_card;
            replace_slot = m_replace_tower_card_card_slot;
        }
        if (target_slot == null || replace_slot == null)
        {
            yield break;
        }
        // The old widget goes back to its pool and the staged replacement widget moves into the
        // deck slot; retract_card returns the animation length to wait.
        WidgetCardExternalBase replaced_card = target_slot.detach_card();
        replaced_card.return_to_pool();
        target_slot.attach_card(replace_slot.detach_card());
        float duration = target_slot.retract_card();
        m_is_busy = true;
        yield return new WaitForSeconds(duration);
        // The list entry and the save happen only after the wait. set_screen_state(Idle) then
        // redraws the deck from the list, and refresh_cards puts the replaced card back into the
        // inventory.
        m_current_deck.Cards[index] = m_replacement_card;
        m_current_deck.save();
        set_screen_state(ScreenState.Idle);
        refresh_cards();
        m_is_busy = false;

        // Raised after the save with the deck, the card that left and the card that entered.
        if (on_card_swap_event != null)
        {
            on_card_swap_event(m_current_deck, replaced_card.CardReference, m_replacement_card);
        }
    }

    /// <summary>
    /// Jumps the panel so the locked group's last card is in view, then animates it back to zero.
    /// It ends early, leaving the saved flag unset, when the locked group has no children.
    /// </summary>
    private IEnumerator ftue_scroll_coroutine()
    {
        Transform transform_start = m_inventory_group_locked.LastChild;
        if (transform_start == null)
        {
            yield break;
        }

        Vector4 clip_region_original = m_panel.baseClipRegion;
        Vector4 clip_region_temporary = m_panel.baseClipRegion;
        // w is the clip height; while the panel moves it is raised to 10000 so cards along the
        // path stay inside the clip region.
        clip_region_temporary.w = 10000f;
        m_panel.baseClipRegion = clip_region_temporary;

        Vector3 start_position = m_panel.transform.InverseTransformPoint(m_inventory_group_locked.LastChild.position);
        // The child's y in panel space is negated, and x and z are set to zero, so the panel is
        // shifted by the opposite of that offset.
        start_position.Set(0f, -start_position.y, 0f);
        m_panel.transform.localPosition = start_position;
        // The clip offset is recomputed from the panel's new local y, as it is again after every
        // move inside the loop.
        m_panel.clipOffset = new Vector2(m_panel.clipOffset.x, m_panel.transform.localPosition.y - m_panel.baseClipRegion.y);
        // Waits one frame, then waits until the screen transition finishes before animating.
        yield return null;
        yield return new WaitWhile(() => MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning);

        disable_input(this);
        float time_start = Time.time;
        float t = 0f;
        // Input stays disabled for the whole animation. The last pass runs with t just above 1;
        // Vector3.Lerp clamps its fraction to [0,1], so the final position cannot go past zero.
        while (t <= 1f)
        {
            t = (Time.time - time_start) / m_ftue_scroll_duration;
            m_panel.baseClipRegion = clip_region_temporary;
            m_panel.transform.localPosition = Vector3.Lerp(start_position, MathHelper.VECTOR3_ZERO, m_ftue_scroll_animation_curve.Evaluate(t));
            m_panel.clipOffset = new Vector2(m_panel.clipOffset.x, m_panel.transform.localPosition.y - m_panel.baseClipRegion.y);
            yield return null;
        }
        enable_input(this);

        // Only the height is restored; the rest of the current clip region is kept.
        clip_region_temporary = m_panel.baseClipRegion;
        clip_region_temporary.w = clip_region_original.w;
        m_panel.baseClipRegion = clip_region_temporary;
        // Set only after a completed run, so the animation plays again on a later show if it did
        // not finish.
        DidShowFTUEScroll = true;

        if (on_ftue_scroll_finished_event != null)
        {
            on_ftue_scroll_finished_event(this);
        }
    }

    private void on_card_click_listener(WidgetCardBase card)
    {
        // Only handled in a replace state. Tapping the staged replacement card itself cancels back
        // to Idle.
        if (m_screen_state != ScreenState.ReplaceNormalCard && m_screen_state != ScreenState.ReplaceTowerCard)
        {
            return;
        }
        if (card.CardDefinition == m_replacement_card.CardDefinition)
        {
            card.reset_position(false);
            set_screen_state(ScreenState.Idle);
        }
        else
        {
            WidgetCardSlotInventory slot = get_current_deck_slot(card.CardDefinition);
            // The slot's kind must match the state. For example, the tower slot in
            // ReplaceTowerCard gives true == true and the replace starts, while a normal slot in
            // that state gives false == true and the tap is ignored.
            if (slot != null && (slot == m_current_deck_tower_card) == (m_screen_state == ScreenState.ReplaceTowerCard))
            {
                StartCoroutine(replace_card_coroutine(slot));
            }
        }
    }

    private void on_card_drag_listener(WidgetCardBase card)
    {
        if (m_screen_state != ScreenState.ReplaceNormalCard && m_screen_state != ScreenState.ReplaceTowerCard)
        {
            return;
        }
        // The first hit carrying an inventory slot decides the result: the same hovered slot
        // leaves everything as is, and a new destination slot becomes the enlarged one. If no slot
        // is hit at all, the hover is cleared.
        int hit_count = Physics2D.RaycastNonAlloc(UICamera.currentRay.origin, UICamera.currentRay.direction, m_raycast_hit_results);
        RaycastHit2D[] hit_results = m_raycast_hit_results;
        for (int i = 0; i < hit_count; i++)
        {
            RaycastHit2D hit = hit_results[i];
            if (hit.collider == null)
            {
                continue;
            }
            WidgetCardSlotInventory slot = hit.collider.GetComponent<WidgetCardSlotInventory>();
            if (slot == null)
            {
                continue;
            }
            if (slot == m_drag_slot)
            {
                return;
            }
            reset_drag_slot();
            if (!slot.IsCardDragDestination)
            {
                return;
            }
            m_drag_slot = slot;
            slot.resize(m_drag_slot_card_size);
            return;
        }
        reset_drag_slot();
    }

    /// <summary>
    /// Only in a replace state: moves the dragged card to the configured z and stops the shaking of
    /// its own deck slot, if it has one.
    /// </summary>
    private void on_card_drag_start_listener(WidgetCardBase card)
    {
        if (m_screen_state != ScreenState.ReplaceNormalCard && m_screen_state != ScreenState.ReplaceTowerCard)
        {
            return;
        }
        Vector3 localPosition = card.LocalPosition;
        localPosition.z = m_card_drag_z_position;
        card.LocalPosition = localPosition;
        WidgetCardSlotInventory slot = get_current_deck_slot(card.CardDefinition);
        if (slot != null)
        {
            slot.IsCardShakeEnabled = false;
        }
    }

    private void on_card_drag_release_listener(WidgetCardBase card)
    {
        // z is reset on every release, even outside the replace states.
        Vector3 localPosition = card.LocalPosition;
        localPosition.z = 0.0f;
        card.LocalPosition = localPosition;
        if (m_screen_state != ScreenState.ReplaceNormalCard && m_screen_state != ScreenState.ReplaceTowerCard)
        {
            return;
        }
        int hit_count = Physics2D.RaycastNonAlloc(UICamera.currentRay.origin, UICamera.currentRay.direction, m_raycast_hit_results);
        // Null when the dragged card is the staged replacement and its definition is not in the
        // deck.
        WidgetCardSlotInventory dragged_slot = get_current_deck_slot(card.CardDefinition);
        RaycastHit2D[] hit_results = m_raycast_hit_results;
        for (int i = 0; i < hit_count; i++)
        {
            RaycastHit2D hit = hit_results[i];
            if (hit.collider == null)
            {
                continue;
            }
            WidgetCardSlotInventory target_slot = hit.collider.GetComponent<WidgetCardSlotInventory>();
            if (target_slot == null)
            {
                continue;
            }
            // Dropping onto a slot that does not accept dragged cards cancels the replace
            // entirely.
            if (!target_slot.IsCardDragDestination)
            {
                set_screen_state(ScreenState.Idle);
                return;
            }
            // A deck card was dragged. Dropped on its own slot, the slot is restored. Dropped on a
            // slot holding the replacement's definition, the dragged card's slot is replaced.
            // Dropped on any other slot, the two cards swap places.
            if (card.CardDefinition != m_replacement_card.CardDefinition)
            {
                if (card.CardDefinition == target_slot.CardReference.CardDefinition)
                {
                    target_slot.IsCardShakeEnabled = true;
                    target_slot.reset_size();
                    target_slot.retract_card();
                }
                else if (target_slot.CardReference.CardDefinition == m_replacement_card.CardDefinition)
                {
                    StartCoroutine(replace_card_coroutine(dragged_slot));
                }
                else
                {
                    dragged_slot.IsCardShakeEnabled = true;
                    // Swap example: with the dragged card at index 2 and the target at index 5,
                    // the widgets are exchanged, then list[2] becomes the target card and list[5]
                    // the dragged card, and the deck is saved. The state stays in replace.
                    int dragged_index = m_current_deck.Cards.IndexOf(dragged_slot.CardReference);
                    int target_index = m_current_deck.Cards.IndexOf(target_slot.CardReference);
                    WidgetCardExternalBase target_card = target_slot.detach_card();
                    WidgetCardExternalBase dragged_card = dragged_slot.detach_card();
                    target_slot.attach_card(dragged_card);
                    target_slot.reset_size();
                    target_slot.retract_card();
                    target_slot.set_card(dragged_card.CardReference);
                    dragged_slot.attach_card(target_card);
                    dragged_slot.reset_size();
                    dragged_slot.retract_card();
                    dragged_slot.set_card(target_card.CardReference);
                    m_current_deck.Cards[dragged_index] = target_card.CardReference;
                    m_current_deck.Cards[target_index] = dragged_card.CardReference;
                    m_current_deck.save();
                }
                return;
            }
            // The replacement itself was dropped: onto a slot of the same definition it cancels,
            // otherwise that slot's card is replaced.
            if (target_slot.CardReference.CardDefinition == m_replacement_card.CardDefinition)
            {
                set_screen_state(ScreenState.Idle);
            }
            else
            {
                StartCoroutine(replace_card_coroutine(target_slot));
            }
            return;
        }
        // Released over no slot: the replacement cancels back to Idle, while a deck card snaps
        // back and resumes shaking.
        if (card.CardDefinition == m_replacement_card.CardDefinition)
        {
            set_screen_state(ScreenState.Idle);
        }
        else
        {
            dragged_slot.IsCardShakeEnabled = true;
            card.reset_position(false);
        }
    }

    /// <summary>
    /// Opens the card info popup for the slot's card, passing true and the displayed deck.
    /// </summary>
    private void on_card_info_clicked_listener(WidgetCardSlotInventory slot)
    {
        PopupCardInfo popupCardInfo = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>();
        popupCardInfo.show(slot.CardReference, true, m_current_deck);
    }

    /// <summary>
    /// Clears the upgrade highlight before entering the replace state for that slot's card.
    /// </summary>
    private void on_use_button_clicked_listener(WidgetCardSlotInventory slot)
    {
        s_card_selected_on_show = null;
        slot.set_selected(false);
        show_card_replacement(slot.CardReference);
    }

    /// <summary>
    /// Remembers the upgraded card so set_deck can highlight it when this screen shows again.
    /// </summary>
    private void on_card_upgrading_listener(CardInventory inventory)
    {
        s_card_selected_on_show = inventory.UpgradedCard;
    }

    private void on_popup_card_info_use_clicked_listener(CardReferenceBase card)
    {
        show_card_replacement(card);
    }

    /// <summary>
    /// Redraws the deck and rebuilds the groups, since ownership and visibility may have changed.
    /// </summary>
    private void on_card_inventory_update_finished_listener(int num_new_cards)
    {
        set_deck(m_current_deck);
        refresh_cards();
    }

    /// <summary>
    /// Only the normal and tower groups are re-sorted.
    /// </summary>
    public void on_toggle_sort_method_clicked_listener()
    {
        m_inventory_group_normal.toggle_sort_method();
        m_inventory_group_tower.toggle_sort_method();
    }

    protected override void Awake()
    {
        // includeInactive is true, so slots that are currently hidden are collected as well.
        m_current_deck_card_slots = m_current_deck_grid.GetComponentsInChildren<WidgetCardSlotInventory>(true);
        m_inventory_group_coming_soon.init();
        m_inventory_group_locked.init();
        m_inventory_group_normal.init();
        m_inventory_group_tower.init();
        // The static show handler is registered here, outside add_listeners, so it is not removed
        // along with the instance handlers.
        ScreenBase.on_screen_show_event += on_screen_show_listener;
        base.Awake();
    }

    /// <summary>
    /// m_button is compared against the clicked object, m_sprite receives the tab sprite name, and
    /// m_indicator is toggled to mark the selected deck.
    /// </summary>
    [Serializable]
    private class ShowDeckButtonGroup
    {
        public GameObject m_button;
        public UIButton m_sprite;
        public GameObject m_indicator;
    }

    /// <summary>
    /// Concrete non-generic subclasses bind each group to its slot type so Unity's serializer can
    /// store these fields.
    /// </summary>
    [Serializable]
    private class WidgetInventoryGroupComingSoonCards : WidgetInventoryGroup<WidgetCardSlotComingSoon>
    {
    }

    [Serializable]
    private class WidgetInventoryGroupLockedCards : WidgetInventoryGroup<WidgetCardSlotLocked>
    {
    }

    [Serializable]
    private class WidgetInventoryGroupNormalCards : WidgetInventoryGroup<WidgetCardSlotNormal>
    {
    }

    [Serializable]
    private class WidgetInventoryGroupTowerCards : WidgetInventoryGroup<WidgetCardSlotTower>
    {
    }

    /// <summary>
    /// Idle is the default value, so a new instance starts idle before any call to
    /// set_screen_state.
    /// </summary>
    private enum ScreenState
    {
        Idle,
        ReplaceNormalCard,
        ReplaceTowerCard
    }
}
