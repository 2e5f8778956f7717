/*
 * Builds and drives the face of a card that is backed by a card reference. The static create asks
 * the base factory for a widget from the reference's definition, downcasts it, and then applies
 * the reference. populate fills the portrait, name and mana cost from the definition.
 * set_card_reference writes the level-bearing name and sizes one or two description labels. Play
 * and preview both go to the current battle with the stored reference. The mana cost label's
 * colour follows the locked state, and its unlocked colour is captured in Awake.
 */
using UnityEngine;

public abstract class WidgetCardExternalBase : WidgetCardBase
{
    [SerializeField] private UIGrid m_grid_descriptions;
    [SerializeField] private UILabel m_label_description_00;
    [SerializeField] private UILabel m_label_description_01;
    [SerializeField] private UILabel[] m_label_name;
    [SerializeField] private UILabel m_label_mana_cost;
    [SerializeField] private GameObject m_parent_mana_cost;
    [SerializeField] private MeshRenderer m_portrait;

    [SerializeField] private Vector2 m_description_size_single = new Vector2(450, 180);
    [SerializeField] private Vector2 m_description_size_double = new Vector2(450, 90);
    [SerializeField] private Color m_color_card_text_locked;
    private Color m_color_card_text_default;

    public CardDefinitionExteneralBase CardDefinitionExternal { get; private set; }
    public CardReferenceBase CardReference { get; private set; }

    public static WidgetCardExternalBase create(CardReferenceBase card_reference, Transform parent, bool is_detailed, bool enable_clipping = false)
    {
        WidgetCardBase widget = WidgetCardBase.create(card_reference.CardDefinition, parent, is_detailed, enable_clipping);
        // The downcast gives null when the widget built for this definition is not an external
        // card, and the method then returns null, so callers must check the result.
        WidgetCardExternalBase widget_external = widget as WidgetCardExternalBase;
        if (widget_external == null)
        {
            return null;
        }

        // The reference is applied after the base factory returns, so its level-bearing name
        // replaces any name written from the definition alone.
        widget_external.set_card_reference(card_reference);
        return widget_external;
    }

    /// <summary>
    /// Creates the plain (not detailed) card face.
    /// </summary>
    public static WidgetCardExternalBase create(CardReferenceBase card_reference, Transform parent)
    {
        return create(card_reference, parent, false);
    }

    public override void preview_play_card(IntVector2 board_position, bool debug_force = false)
    {
        // With no active battle nothing is played; the call differs from play_card only in passing
        // true as the third argument.
        if (Main.BattleManager.Battle != null)
        {
            Main.BattleManager.Battle.play_card(CardReference, board_position, true, debug_force);
        }
    }

    public override void set_white_fill(float value)
    {
        m_label_mana_cost.effectColor = new Color(value, value, value);
        base.set_white_fill(value);
    }

    public override void set_card_locked(bool active)
    {
        m_label_mana_cost.color = active ? m_color_card_text_locked : m_color_card_text_default;
        base.set_card_locked(active);
    }

    public override PlayerActionError play_card(IntVector2 board_position, bool debug_force = false)
    {
        // Without a battle the result stays Invalid.
        PlayerActionError error = PlayerActionError.Invalid;
        if (Main.BattleManager.Battle != null)
        {
            error = Main.BattleManager.Battle.play_card(CardReference, board_position, false, debug_force);
            // IsPlaying becomes true only when the battle answers None.
            IsPlaying = error == PlayerActionError.None;
        }

        // Whenever the card is not being played, it snaps back to its resting position.
        if (!IsPlaying)
        {
            reset_position(true);
        }

        return error;
    }

    public void set_mana_cost_display_active(bool active)
    {
        m_parent_mana_cost.SetActive(active);
    }

    protected override void populate(CardDefinitionBase card_definition, bool is_detailed, bool enable_clipping)
    {
        // The definition must be a CardDefinitionExteneralBase, because the lines below read
        // DisplayName and ManaCost from it without a null check.
        CardDefinitionExternal = card_definition as CardDefinitionExteneralBase;

        Material portrait = card_definition.AssetInfo.Portrait;
        // When there is no portrait material, the renderer keeps whatever material it already had.
        if (portrait != null)
        {
            m_portrait.sharedMaterial = portrait;
        }

        UIHelper.set_text(m_label_name, CardDefinitionExternal.DisplayName);
        m_label_mana_cost.text = CardDefinitionExternal.ManaCost.ToString();
        base.populate(card_definition, is_detailed, enable_clipping);
    }

    protected override void Awake()
    {
        // The inspector colour is stored before any lock changes it, so set_card_locked(false) can
        // restore it.
        m_color_card_text_default = m_label_mana_cost.color;
        base.Awake();
    }

    protected virtual void set_card_reference(CardReferenceBase card_reference)
    {
        CardReference = card_reference;

        UIHelper.set_text(m_label_name, CardReference.DisplayNameWithLevel);
        m_label_description_00.text = CardReference.DescriptionPrimary;
        m_label_description_01.text = CardReference.DescriptionSecondary;

        // Two descriptions are shown only when the secondary text is non-empty and the reference
        // is not a tower. For example, an empty secondary gives one label of 450x180, while a
        // non-tower with secondary text gives a 450x90 first label plus the second label.
        bool has_description_secondary = !string.IsNullOrEmpty(CardReference.DescriptionSecondary) &&
                                         !(card_reference is CardReferenceTower);

        Vector2 description_size = has_description_secondary ? m_description_size_double : m_description_size_single;
        m_label_description_00.SetDimensions((int) description_size.x, (int) description_size.y);
        m_label_description_01.gameObject.SetActive(has_description_secondary);
        // The grid re-lays out its children so the hidden or shown second label is taken into
        // account.
        m_grid_descriptions.repositionNow = true;

        // The cost display is switched on here; a slot can hide it again through
        // set_mana_cost_display_active.
        set_mana_cost_display_active(true);
    }
}
