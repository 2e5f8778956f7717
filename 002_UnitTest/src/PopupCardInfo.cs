/*
 * Card detail popup: show stores the card, the deck and whether inventory buttons are wanted, and
 * on_show_start fills the card slot and calls refresh. refresh sets labels and toggles each
 * section from the card reference, the player's inventory entry and the deck. The upgrade and use
 * buttons act only when refresh found an inventory entry. Use raises on_use_clicked_event; upgrade
 * raises on_upgrade_clicked_event, then upgrades directly or through a not-enough-currency popup.
 * TutorialLocked blocks closing and using, but not upgrading.
 */
using System;
using System.Linq;
using UnityEngine;

public class PopupCardInfo : PopupBase
{
    public static event Action<CardReferenceBase> on_upgrade_clicked_event;
    public static event Action<CardReferenceBase> on_use_clicked_event;

    [SerializeField] private UnityEngine.Transform m_anchor;
    [SerializeField] private WidgetCardSlotInventory m_card_slot;
    [SerializeField] private GameObject m_display_rarity_banner;
    [SerializeField] private GameObject m_display_rarity_banner_legendary;
    [SerializeField] private UIGrid m_grid_descriptions;
    [SerializeField] private GameObject m_group_unit_stats_ftue;
    [SerializeField] private GameObject m_group_unit_stats;
    [SerializeField] private UILabel m_label_attack_damage;
    [SerializeField] private UILabel m_label_attack_range;
    [SerializeField] private UILabel m_label_display_name;
    [SerializeField] private UILabel[] m_label_description_primary;
    [SerializeField] private UILabel[] m_label_description_secondary;
    [SerializeField] private UILabel m_label_flavor_text;
    [SerializeField] private UILabel m_label_hp;
    [SerializeField] private UILabel m_label_move_range;
    [SerializeField] private UILabel m_label_upgrade_hp;
    [SerializeField] private UILabel m_label_upgrade_attack;
    [SerializeField] private UILabel m_label_upgrade_cost;
    [SerializeField] private UILabel m_label_upgrade_xp;
    [SerializeField] private GameObject m_parent_description_primary;
    [SerializeField] private GameObject m_parent_description_secondary;
    [SerializeField] private GameObject m_parent_flavor_text;
    [SerializeField] private GameObject m_parent_upgraded_hp;
    [SerializeField] private GameObject m_parent_upgraded_attack;
    [SerializeField] private GameObject m_parent_use;
    [SerializeField] private WidgetCardDescription m_widget_card_description_primary;
    [SerializeField] private WidgetCardDescription m_widget_card_description_secondary;
    [SerializeField] private GameObject[] m_upgrade_objects;
    [SerializeField] private GameObject[] m_upgrade_card_count;
    [SerializeField] private GameObject[] m_upgrade_maxed_objects;
    [SerializeField] private GameObject[] m_upgrade_not_maxed_objects;
    [SerializeField] private UIButton m_upgrade_button;

    private CardInventory m_inventory;
    private CardReferenceBase m_card_reference;
    private bool m_show_inventory_buttons;
    private Deck m_current_deck;

    /// <summary>
    /// Reset to false on every show, so a lock has to be set after show is called.
    /// </summary>
    public bool TutorialLocked { get; set; }

    public UnityEngine.Transform Anchor { get { return m_anchor; } }

    public CardReferenceBase CardReference { get { return m_card_reference; } }

    public void show(CardReferenceBase card, bool show_inventory_buttons = false, Deck current_deck = null)
    {
        TutorialLocked = false;
        m_card_reference = card;
        m_show_inventory_buttons = show_inventory_buttons;
        // Without an explicit deck, the active deck decides whether the card counts as already in
        // use.
        m_current_deck = current_deck ?? Main.DeckManager.ActiveDeck;
        // Cleared so an entry from a previous card is never reused; refresh looks it up again only
        // when inventory buttons are requested.
        m_inventory = null;
        show(UIShowSource.Untracked);
    }

    public void on_close_click()
    {
        if (TutorialLocked)
            return;

        dismiss();
    }

    public void on_upgrade_click()
    {
        if (on_upgrade_clicked_event != null && m_inventory != null)
        {
            // Raised before the upgrade check below, and only when an inventory entry was found.
            on_upgrade_clicked_event(m_inventory.Card);
        }

        if (m_inventory != null && m_inventory.CanUpgrade)
        {
            if (!MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(m_inventory.Cost))
            {
                // The callback reads m_inventory when it runs, not when the popup opens, so it
                // upgrades whichever entry this popup holds at that moment.
                MonoBehaviourSingleton<PopupManager>.Instance.@get<PopupNotEnoughCurrency>()
                    .show(m_inventory.Cost, PlayerResourceSource.CardUpgrade, m_card_reference.BaseID, UIShowSource.Untracked, () =>
                    {
                        Main.CardManager.upgrade(m_inventory);
                    });
            }
            else
            {
                Main.CardManager.upgrade(m_inventory);
            }
        }
    }

    public void on_use_click()
    {
        if (TutorialLocked)
            return;

        // Nothing happens without an inventory entry or when the deck already contains the card.
        if (m_inventory == null || m_current_deck.Cards.Contains(m_inventory.Card))
            return;

        if (on_use_clicked_event != null)
        {
            on_use_clicked_event(m_inventory.Card);
        }

        dismiss();
    }

    protected override void on_show_start()
    {
        base.on_show_start();

        // If the slot rejects the card, refresh is skipped and the labels keep their previous
        // contents.
        if (!m_card_slot.set_card(m_card_reference))
        {
            return;
        }

        refresh();
    }

    private void refresh()
    {
        CardReferenceUnit card_reference_unit = m_card_reference as CardReferenceUnit;
        CardReferenceUnit upgraded_card_reference = null;
        bool card_in_deck = m_current_deck.Cards.Contains(m_card_reference);
        bool show_upgraded_attack = false;
        bool show_upgraded_hp = false;
        bool can_upgrade = false;
        bool is_max_level = false;

        m_label_display_name.text = m_card_reference.DisplayNameWithLevel;
        m_label_flavor_text.text = m_card_reference.FlavorText;

        UIHelper.set_text(m_label_description_primary, m_card_reference.DescriptionPrimary);
        UIHelper.set_text(m_label_description_secondary, m_card_reference.DescriptionSecondary);

        if (card_reference_unit != null)
        {
            m_label_attack_damage.text = card_reference_unit.AttackDamageAll.ToString();
            m_label_attack_range.text = card_reference_unit.AttackRange.ToString();

            m_label_move_range.text = card_reference_unit.MoveRange.ToString();
            m_label_hp.text = card_reference_unit.HP.ToString();
        }

        NGUITools.SetActive(m_parent_description_primary, !string.IsNullOrEmpty(m_card_reference.DescriptionPrimary));
        NGUITools.SetActive(m_parent_description_secondary, !string.IsNullOrEmpty(m_card_reference.DescriptionSecondary));

        // TryGetValue writes straight into m_inventory; on a miss it receives the default value
        // and the flag is cleared below.
        if (m_show_inventory_buttons && !Main.CardManager.Inventory.TryGetValue(m_card_reference.BaseID, out m_inventory))
        {
            // A card the player does not own is shown without inventory buttons.
            m_show_inventory_buttons = false;
        }

        if (m_show_inventory_buttons)
        {
            upgraded_card_reference = m_inventory.UpgradedCard as CardReferenceUnit;

            if (upgraded_card_reference != null)
            {
                // Example: HP 100 upgrading to 120 sets show_upgraded_hp and writes "+20"; an
                // unchanged stat keeps its row hidden.
                show_upgraded_attack = card_reference_unit.AttackDamageAll != upgraded_card_reference.AttackDamageAll;
                show_upgraded_hp = card_reference_unit.HP != upgraded_card_reference.HP;

                if (show_upgraded_attack)
                {
                    m_label_upgrade_attack.text = string.Format("+{0}",
                        upgraded_card_reference.AttackDamageAll - card_reference_unit.AttackDamageAll);
                }

                if (show_upgraded_hp)
                {
                    m_label_upgrade_hp.text = string.Format("+{0}",
                        upgraded_card_reference.HP - card_reference_unit.HP);
                }
            }

            can_upgrade = m_inventory.CanUpgrade;
            is_max_level = m_card_reference.IsMaxLevel;

            if (can_upgrade)
            {
                m_label_upgrade_xp.text = StringDefinitions.build_string(m_inventory.Reward.PlayerResourceType, m_inventory.Reward.Amount);
                // Affordability only changes the button's look through IsAvailable, while
                // isEnabled follows can_upgrade, so an unaffordable upgrade is still clickable and
                // leads to the not-enough-currency popup.
                m_upgrade_button.IsAvailable = MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(m_inventory.Cost);
            }

            m_upgrade_button.isEnabled = can_upgrade;

            if (!is_max_level)
            {
                // At max level the cost label keeps its previous text; its visibility is set below
                // from m_show_inventory_buttons.
                m_label_upgrade_cost.text = m_inventory.Cost.Amount.ToString();
            }
        }

        // m_inventory can be null here when inventory buttons were not requested or the card is
        // not owned.
        m_widget_card_description_primary.populate(m_inventory, true);
        m_widget_card_description_secondary.populate(m_inventory, false);

        // toggling objects
        NGUITools.SetActive(m_group_unit_stats, (card_reference_unit != null));
        // The FTUE stats group appears only for unit cards, and only until
        // TutorialUnlockedMultiplayer is completed.
        NGUITools.SetActive(m_group_unit_stats_ftue, (card_reference_unit != null) && !MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>());
        NGUITools.SetActive(m_label_upgrade_cost, m_show_inventory_buttons);
        NGUITools.SetActive(m_parent_flavor_text, !string.IsNullOrEmpty(m_card_reference.FlavorText));
        NGUITools.SetActive(m_parent_upgraded_hp, can_upgrade && upgraded_card_reference != null && show_upgraded_hp);
        // Upgrade deltas show only when an upgrade is possible and that stat actually changes.
        NGUITools.SetActive(m_parent_upgraded_attack, can_upgrade && upgraded_card_reference != null && show_upgraded_attack);
        NGUITools.SetActive(m_parent_use, m_show_inventory_buttons && !card_in_deck);
        NGUITools.SetActive(m_upgrade_objects, can_upgrade);
        // The card count shows when the card is upgradable or at max level, and is hidden
        // otherwise.
        NGUITools.SetActive(m_upgrade_card_count, can_upgrade || is_max_level);
        NGUITools.SetActive(m_upgrade_maxed_objects, is_max_level);
        NGUITools.SetActive(m_upgrade_not_maxed_objects, !is_max_level);
        NGUITools.SetActive(m_upgrade_button, m_show_inventory_buttons);
        // Exactly one of the two rarity banners is active.
        NGUITools.SetActive(m_display_rarity_banner, !(m_card_reference.Rarity == CardRarity.Legendary));
        NGUITools.SetActive(m_display_rarity_banner_legendary, m_card_reference.Rarity == CardRarity.Legendary);

        // The grid is repositioned after every toggle above, deferred through wait_to_call, so its
        // layout uses the descriptions that ended up active.
        GameHelper.wait_to_call(this, () =>
        {
            m_grid_descriptions.Reposition();
        });
    }
}
