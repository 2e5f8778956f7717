/*
 * Builds the mana coin card face from the ManaCoin definition held by the prefab references. After
 * the base factory creates it, its own populate writes a localized health bonus using coin_hp and
 * then runs the base populate. Playing it ignores where on the board it lands, apart from a null
 * check. It asks the battle to use the mana coin only while the active player is human, and any
 * refusal sends the card back to its slot.
 */
using UnityEngine;

public class WidgetCardManaCoin : WidgetCardBase
{
    [SerializeField] private UILabel m_label_health_bonus;

    public static WidgetCardManaCoin create(int coin_hp, Transform parent, bool is_detailed, bool enable_clipping = false)
    {
        WidgetCardBase widget = create(MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance.ManaCoin, parent, is_detailed, enable_clipping);
        // When the created widget is not a WidgetCardManaCoin, null is returned and the card is
        // not populated.
        WidgetCardManaCoin widget_mana_coin = widget as WidgetCardManaCoin;
        if (widget_mana_coin == null)
        {
            return null;
        }

        widget_mana_coin.populate(coin_hp, is_detailed, enable_clipping);
        return widget_mana_coin;
    }

    /// <summary>
    /// Creates the plain (not detailed) card face.
    /// </summary>
    public static WidgetCardManaCoin create(int coin_hp, Transform parent)
    {
        return create(coin_hp, parent, false);
    }

    private void populate(int coin_hp, bool is_detailed, bool enable_clipping)
    {
        // coin_hp is passed as the format argument of the localized text, so a value of 2 fills
        // that key's placeholder with 2.
        m_label_health_bonus.text = Localization.Format("DESCRIPTION_ADD_HEALTH_TO_TOWER", coin_hp);
        base.populate(MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance.ManaCoin, is_detailed, enable_clipping);
    }

    public override PlayerActionError play_card(IntVector2 board_position, bool debug_force = false)
    {
        // A null position is rejected before the battle is touched.
        if (board_position == null)
        {
            reset_position(true);
            return PlayerActionError.Invalid;
        }

        Battle battle = Main.BattleManager.Battle;
        // The coin can only be used on a human player's turn; otherwise the card returns and
        // Invalid is reported.
        if (battle.PlayerActive.BattlePlayerType != BattlePlayerType.Human)
        {
            reset_position(true);
            return PlayerActionError.Invalid;
        }

        // IsPlaying is set before the result is known; an error clears it and returns the card to
        // its slot.
        IsPlaying = true;
        PlayerActionError error = Main.BattleManager.Battle.use_mana_coin();
        if (error != PlayerActionError.None)
        {
            IsPlaying = false;
            reset_position(true);
        }
        return error;
    }
}
