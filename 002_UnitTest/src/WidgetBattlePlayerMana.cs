/*
 * Draws a battle player's mana as a row of orb widgets plus current and max labels, and keeps them
 * in step with static battle and card-selection events. OnEnable subscribes, resets every orb and
 * repaints through refresh(0). Mana-change events go through refresh into update_mana_count, which
 * repaints, removes orbs from the top, or starts a coroutine that lights gained orbs one at a
 * time. Selecting a card for the local player marks orbs as Using to preview its cost.
 */
using System;
using System.Collections;
using UnityEngine;

public class WidgetBattlePlayerMana : MonoBehaviour
{
    [SerializeField] private BattlePlayerType m_player_type = BattlePlayerType.Invalid;
    [SerializeField] private GameObject[] m_display_normal;
    [SerializeField] private GameObject[] m_display_glow;
    [SerializeField] private ParticleSystem m_effect_glow;
    [SerializeField] private UILabel m_label_mana_current;
    [SerializeField] private UILabel m_label_mana_max;
    [SerializeField] private WidgetManaStatus[] m_mana_status;
    [SerializeField] private UITweener m_tween_enlarge;
    [SerializeField] private UITweener[] m_tweens_activate;
    [SerializeField] private Transform m_tooltip_anchor;
    [SerializeField] private float m_delay_activate;
    [SerializeField] private PlaySoundData m_play_sound_mana_bonus;
    [SerializeField] private float m_delay_mana_bonus;

    public static event System.Action<WidgetBattlePlayerMana> on_widget_battle_player_mana_click_event = null;

    public Transform TooltipAnchor
    {
        get { return m_tooltip_anchor; }
    }

    public bool IsEnlarged
    {
        // True only when the tutorial improvements flag is on and the running tutorial is a
        // TutorialBattle02. OnEnable reads it to choose the enlarged glow display.
        get { return ABVariables.TUTORIAL_IMPROVEMENTS.Value && MonoBehaviourSingleton<TutorialManager>.Instance.CurrentTutorial is TutorialBattle02; }
    }

    public void on_click()
    {
        if (on_widget_battle_player_mana_click_event != null)
        {
            on_widget_battle_player_mana_click_event(this);
        }
    }

    /// <summary>
    /// Built once in Awake from m_delay_mana_bonus and reused as the wait before each bonus
    /// animation.
    /// </summary>
    private WaitForSeconds m_wait_for_seconds_mana_bonus;

    private void refresh(int delta)
    {
        if (Main.BattleManager == null || !Main.BattleManager.IsInBattle)
        {
            return;
        }

        Battle battle = Main.BattleManager.Battle;
        BattlePlayer battle_player = battle.get_player(m_player_type);
        if (battle_player == null)
        {
            return;
        }

        UIHelper.play_tweens(m_tweens_activate, battle.PlayerActive == battle_player, false);

        if (m_label_mana_max != null)
        {
            // At least 1 is shown, so a ManaMax of 0 displays as 1.
            m_label_mana_max.text = Mathf.Max(battle_player.ManaMax, 1).ToString();
        }

        update_mana_count(battle_player, delta);
    }

    private void update_mana_count(BattlePlayer player, int delta)
    {
        // Gains are animated later by the coroutine, which also sets the current label, so nothing
        // is painted here.
        if (delta > 0)
        {
            StartCoroutine(mana_bonus_coroutine(player, delta));
            return;
        }

        if (m_label_mana_current != null)
        {
            m_label_mana_current.text = player.ManaCurrent.ToString();
        }

        // Orbs at or past this index are bonus mana. For example, ManaCurrent 5 with ManaBonus 2
        // gives 3, so orbs 0-2 are normal and orbs 3-4 are bonus.
        int mana_bonus_at = player.ManaCurrent - player.ManaBonus;

        if (delta == 0)
        {
            // Lights the first ManaCurrent orbs and skips indexes with no orb. Orbs above
            // ManaCurrent are left as they are.
            for (int i = 0; i < player.ManaCurrent; ++i)
            {
                bool is_bonus = i >= mana_bonus_at;
                if (m_mana_status.is_index_valid(i))
                {
                    m_mana_status[i].set_status(ManaStatus.Active, is_bonus);
                }
            }
            return;
        }

        // only the mana that was shown by the orbs can be taken from them
        int mana_prev = player.ManaCurrent - delta;
        // When the previous amount exceeded the orb count, only the shown part can be removed. For
        // example, with 10 orbs, ManaCurrent 7 and delta -5, mana_prev is 12, so delta becomes -3
        // and three orbs go out.
        if (mana_prev > m_mana_status.Length)
        {
            delta = player.ManaCurrent - m_mana_status.Length;
        }

        // Walks down from the top orb, switching off orbs with status at or above Active until
        // delta reaches 0.
        for (int i = m_mana_status.Length - 1; i >= 0 && delta < 0; --i)
        {
            if (m_mana_status[i].Status >= ManaStatus.Active)
            {
                m_mana_status[i].set_status(ManaStatus.Inactive);
                delta += 1;
            }
        }
    }

    private IEnumerator mana_bonus_coroutine(BattlePlayer player, int delta)
    {
        // Player values are read after this wait, so the animation uses the mana as it is then,
        // not as it was when the event fired.
        yield return m_wait_for_seconds_mana_bonus;

        int mana_prev = player.ManaCurrent - delta;
        int mana_normal = player.ManaCurrent - player.ManaBonus;
        
        // Starts one below the previous count, so the last orb already shown is lit again. For
        // example, with ManaCurrent 4, delta 2 and ManaBonus 1, i runs from 1 to 3, the label
        // counts 2, 3, 4, and orb 3 is bonus.
        for (int i = mana_prev - 1; i < player.ManaCurrent; ++i)
        {
            bool is_bonus = i >= mana_normal;
            if (m_label_mana_current != null)
            {
                m_label_mana_current.text = (i + 1).ToString();
            }

            // When mana_prev is 0, the first pass has i = -1, so the label shows 0 but no orb is
            // touched.
            if (i < 0)
            {
                continue;
            }

            int index = i;
            if (!m_mana_status.is_index_valid(i))
            {
                // Indexes past the orb array wrap around; with 10 orbs, i = 12 lights orb 2.
                index = i % m_mana_status.Length;
            }

            m_mana_status[index].set_status(ManaStatus.Active, is_bonus);
            MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_mana_bonus);
            yield return new WaitForSeconds(m_delay_activate);
        }
    }

    #region Message Listeners

    private void on_battle_turn_begin_listener(Battle battle)
    {

        BattlePlayer battle_player = battle.get_player(m_player_type);
        if (battle_player == null)
        {
            return;
        }

        UIHelper.play_tweens(m_tweens_activate, battle.PlayerActive == battle_player, false);
    }

    private void on_battle_player_mana_changed_listener(BattlePlayer player, int delta)
    {
        // Events arrive for both players, and only this widget's player is handled.
        if (player.BattlePlayerType != m_player_type)
        {
            return;
        }
        // Spending mana drops the enlarged glow display back to the normal orbs.
        if (delta < 0)
        {
            NGUITools.SetActive(m_display_normal, true);
            NGUITools.SetActive(m_display_glow, false);
            m_effect_glow.Stop();
        }

        refresh(delta);
    }

    private void on_card_select_listener(WidgetCardBase card)
    {
        // we only want to do a visual pre-emptive mana cost reduction here
        if (m_player_type != BattlePlayerType.Local)
        {
            return;
        }

        if (Main.BattleManager == null || !Main.BattleManager.IsInBattle)
        {
            return;
        }

        BattlePlayer battle_player = Main.BattleManager.Battle.get_player(m_player_type);
        if (battle_player == null)
        {
            return;
        }

        WidgetCardExternalBase card_base = card as WidgetCardExternalBase;
        if (card_base == null)
        {
            return;
        }

        // we don't want to reduce below 0
        int mana_cost = card_base.CardReference.ManaCost;
        // Marks up to ManaCost orbs as Using, from the top down, skipping orbs below Active. A
        // cost larger than the lit orbs simply marks all of them.
        for (int i = m_mana_status.Length - 1; i >= 0 && mana_cost > 0; --i)
        {
            if (m_mana_status[i].Status < ManaStatus.Active)
            {
                continue;
            }

            m_mana_status[i].set_status(ManaStatus.Using);
            mana_cost -= 1;
        }
    }

    private void on_card_deselect_listener(WidgetCardBase card)
    {
        if (m_player_type != BattlePlayerType.Local)
        {
            return;
        }
        // Every Using orb goes back to Active, which undoes the preview made by
        // on_card_select_listener.
        for (int i = 0; i < m_mana_status.Length; ++i)
        {
            if (m_mana_status[i].Status == ManaStatus.Using)
            {
                m_mana_status[i].set_status(ManaStatus.Active);
            }
        }
    }

    #endregion

    #region Mono Behaviors

    private void OnEnable()
    {
        // These are static events, so each += here is paired with a -= in OnDisable and a disabled
        // widget gets no callbacks.
        Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
        BattlePlayer.on_battle_player_mana_changed_event += on_battle_player_mana_changed_listener;
        ScreenBattle.on_card_select_event += on_card_select_listener;
        ScreenBattle.on_card_deselect_event += on_card_deselect_listener;
        for (int i = 0; i < m_mana_status.Length; ++i)
        {
            m_mana_status[i].reset();
        }

        if (IsEnlarged)
        {
            // enlarge the mana orbs if tutorial requested it
            NGUITools.SetActive(m_display_normal, false);
            NGUITools.SetActive(m_display_glow, true);
            UIHelper.play_tween(m_tween_enlarge, true, false);
            m_effect_glow.Play();
        }
        else
        {
            // resize the mana orbs back to original size
            m_effect_glow.Stop();
            UIHelper.reset_tween(m_tween_enlarge, false);
            NGUITools.SetActive(m_display_normal, true);
            NGUITools.SetActive(m_display_glow, false);
        }

        refresh(0);
    }

    private void OnDisable()
    {
        Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
        BattlePlayer.on_battle_player_mana_changed_event -= on_battle_player_mana_changed_listener;
        ScreenBattle.on_card_select_event -= on_card_select_listener;
        ScreenBattle.on_card_deselect_event -= on_card_deselect_listener;
    }

    private void Awake()
    {
        m_wait_for_seconds_mana_bonus = new WaitForSeconds(m_delay_mana_bonus);
    }

    #endregion
}
