/*
 * Runs the card upgrade presentation: the screen opens with input off, waits for CardInventory to
 * raise its upgrading event, then shows the old card and plays a timed sequence that ends on the
 * upgraded card. on_show_start subscribes the listener, and the listener unsubscribes before
 * calling show_upgrade, which fills the labels and starts card_upgrade_coroutine. That coroutine
 * sends an XP flyoff, waits, glows the level label while the progress bar drains, switches to the
 * new level and rarity effect, then ticks up each stat row. animation_skip can jump to the end at
 * any point, using the two sequence flags to know which steps still have to run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

public class ScreenCardUpgrading : ScreenBase
{
    [SerializeField] private Animation m_animation_card;
    [SerializeField] private WidgetProgressBar m_card_count_progress_bar;
    [SerializeField] private CardEffect[] m_card_effects;
    [SerializeField] private CardPlaySound[] m_card_play_sound_upgrade;
    [SerializeField] private CardStatData[] m_card_stat_data;
    [SerializeField] private UIGrid m_grid_stats;
    [SerializeField] private GameObject[] m_loading_displays_show;
    [SerializeField] private GameObject[] m_loading_displays_hide;
    [SerializeField] private UILabel m_label_card_count;
    [SerializeField] private UILabel m_label_level;
    [SerializeField] private UILabel m_label_name;
    [SerializeField] private Transform m_parent_card;
    [SerializeField] private UISprite m_sprite_card_count_icon;
    [SerializeField] private UISprite m_sprite_card_count_progress_bar;
    [SerializeField] private UISprite m_sprite_stats;
    [SerializeField] private UITweener m_tween_reveal_continue;

    /// <summary>
    /// Time in seconds that every card animation state jumps to on a skip.
    /// </summary>
    [SerializeField] private float m_animation_skip_time = 1.19f;
    [SerializeField] private float m_card_animation_delay = 2.6f;
    [SerializeField] private float m_card_upgrade_delay = 0.5f;
    [SerializeField] private float m_loading_show_delay = 0.75f;
    [SerializeField] private string m_progress_bar_icon_sprite_name_max_level = "IconCardCount";
    [SerializeField] private string m_progress_bar_icon_sprite_name_upgrade_ready = "Arrow03";
    /// <summary>
    /// Sprite width used to draw the bar as full once the card is at max level.
    /// </summary>
    [SerializeField] private int m_progress_bar_max_width = 315;
    /// <summary>
    /// Seconds the level label's effect colour takes to ramp from black to white during the glow.
    /// </summary>
    [SerializeField] private float m_progress_bar_sequence_duration = 1.5f;
    [SerializeField] private string m_progress_bar_sprite_name_max_level = "Fill04";
    [SerializeField] private string m_progress_bar_sprite_name_upgrade_ready = "Fill00";

    private CardInventory m_card_inventory = null;
    private CardReferenceBase m_card_new = null;
    private CardReferenceBase m_card_old = null;
    private List<CardUpgradeData> m_card_upgrade_data = null;
    /// <summary>
    /// Set when the glow finishes or on a skip. When true, show_upgraded_card has already run,
    /// since the coroutine calls it right after the glow with no yield in between.
    /// </summary>
    private bool m_card_upgrade_sequence_has_glowed = false;
    /// <summary>
    /// Until this is true, navigate_backwards skips the sequence instead of closing the screen.
    /// </summary>
    private bool m_card_upgrade_sequence_has_shown_stats = false;
    /// <summary>
    /// Built once in Awake from the delay fields, so changing those delays after Awake has no
    /// effect.
    /// </summary>
    private WaitForSeconds m_card_upgrade_wait_for_seconds = null;
    /// <summary>
    /// Captured in Awake and put back after the glow has overwritten the label's effect colour.
    /// </summary>
    private Color m_default_effect_color_level_label = new Color();
    private WaitForSeconds m_loading_show_delay_wait_for_seconds = null;
    private string m_progress_bar_text_format = null;
    private Coroutine m_show_loading_display_coroutine = null;
    private int m_upgrade_requirement = int.MinValue;
    private WidgetCardBase m_widget_card = null;

    /// <summary>
    /// Static and shared by every instance. When true, show_upgrade hides the continue tween and
    /// show_continue_button reveals it, then clears the flag. When false, show_continue_button does
    /// nothing.
    /// </summary>
    public static bool HideContinueButton { get; set; }

    // PUBLIC ------------------------------------------------------------------

    [Conditional("UNITY_EDITOR"), Conditional("DEBUG")]
    public void debug_show(CardInventory card_inventory)
    {
        // Calls to this method are only compiled in when UNITY_EDITOR or DEBUG is defined.
        show(UIShowSource.Untracked);
        GameHelper.wait_to_call(this, () => show_upgrade(card_inventory));
    }

    public override bool navigate_backwards()
    {
        // The first back request before the stats finish skips to the end and keeps the screen
        // open. A later request closes it through the base class.
        if (!m_card_upgrade_sequence_has_shown_stats)
        {
            animation_skip();
            return false;
        }
        return base.navigate_backwards();
    }

    public void on_background_click()
    {
        navigate_backwards();
    }

    public void on_play_sound_upgrade_receiver()
    {
        // The sound is chosen by the old card's rarity, using the first match. With no match, no
        // sound plays.
        CardPlaySound sound = m_card_play_sound_upgrade.FirstOrDefault(x => x.m_rarity == m_card_old.Rarity);
        if (sound != null)
        {
            MonoBehaviourSingleton<SoundManager>.Instance.play_sound(sound.m_play_sound_data);
        }
    }

    // MonoBehaviour -----------------------------------------------------------

    protected override void Awake()
    {
        base.Awake();

        m_card_upgrade_wait_for_seconds = new WaitForSeconds(m_card_upgrade_delay);
        m_default_effect_color_level_label = m_label_level.effectColor;
        m_loading_show_delay_wait_for_seconds = new WaitForSeconds(m_loading_show_delay);
    }

    protected override void on_dismiss_start()
    {
        // Undoes the HUD show and pause done in show_upgrade, and returns the card widget created
        // there to its pool.
        UIManager.HUDTop.unpause_all_widgets();
        UIManager.HUDTop.dismiss();

        if (m_widget_card != null)
        {
            m_widget_card.return_to_pool();
        }

        base.on_dismiss_start();
    }
    
    protected override void on_show_start()
    {
        base.on_show_start();

        // Removed again by on_card_upgrading_listener, so each show handles a single upgrade
        // event.
        CardInventory.on_card_upgrading_event += on_card_upgrading_listener;
        
        // Input stays off until show_upgrade enables it.
        disable_input(this);
        NGUITools.SetActive(m_loading_displays_show, false);
        NGUITools.SetActive(m_loading_displays_hide, false);
        // The loading displays only appear if the upgrade event takes longer than
        // m_loading_show_delay. show_upgrade stops this coroutine and hides them.
        m_show_loading_display_coroutine = StartCoroutine(show_loading_display_coroutine());
    }

    // PRIVATE -----------------------------------------------------------------

    private enum CardEffectType
    {
        Default,
        Common,
        Epic,
        Rare,
        Legendary
    }

    [Serializable]
    private class CardEffect
    {
        public CardEffectType m_type;
        public ParticleSystem m_effect;
    }

    [Serializable]
    private class CardPlaySound
    {
        public PlaySoundData[] m_play_sound_data;
        public CardRarity m_rarity = CardRarity.Invalid;
    }

    [Serializable]
    private class CardStatData
    {
        public UILabel m_label_amount;
        public UILabel m_label_amount_increase;
        public UILabel m_label_name;
        public UISprite m_sprite;
        public TweenController m_tween_controller;
    }

    private void animation_skip()
    {
        bool has_glowed = m_card_upgrade_sequence_has_glowed;
        // has_glowed is read first because the skip below needs the value from before the sequence
        // is stopped. StopAllCoroutines halts the upgrade, glow, stat and loading coroutines that
        // run on this behaviour.
        StopAllCoroutines();

        // Puts each stat row with upgrade data straight into its final state: labels set, tweens
        // reset, and the amount showing the upgraded value.
        for (int i = 0; i < m_card_stat_data.Length; i++)
        {
            if (m_card_upgrade_data.is_index_valid(i))
            {
                set_labels(i);
                m_card_stat_data[i].m_tween_controller.reset(true);
                m_card_stat_data[i].m_label_amount.text = m_card_upgrade_data[i].AmountUpgraded.ToString();
            }
        }

        m_card_count_progress_bar.skip_progress();
        // If the glow never finished, its end steps are applied here: the progress bar result, the
        // new level and the rarity effect. If it had finished, they already ran.
        if (!has_glowed)
        {
            on_card_count_finished();
            show_upgraded_card();
        }
        m_card_upgrade_sequence_has_glowed = true;
        m_card_upgrade_sequence_has_shown_stats = true;

        float duration = m_animation_card.clip.length;
        foreach (AnimationState state in m_animation_card)
        {
            // Converts the state's progress into seconds. For example, a 2 s clip at
            // normalizedTime 0.25 is at 0.5 s; with a skip time of 1.19, events at 0.8 and 1.1 are
            // sent and one at 1.3 is not. Events that the jump passes over still reach their
            // receivers this way.
            float time = duration * state.normalizedTime;
            for (int j = 0; j < m_animation_card.clip.events.Length; j++)
            {
                AnimationEvent anim_event = m_animation_card.clip.events[j];
                if (anim_event.time < time)
                {
                    continue;
                }
                if (anim_event.time > m_animation_skip_time)
                {
                    continue;
                }
                gameObject.SendMessage(anim_event.stringParameter);
            }
            // Moves the state to the skip point after its passed events have been sent.
            state.time = m_animation_skip_time;
        }

        show_continue_button();
    }

    private void show_continue_button()
    {
        if (!HideContinueButton)
        {
            return;
        }
        NGUITools.SetActive(m_tween_reveal_continue, true);
        UIHelper.play_tween(m_tween_reveal_continue, true, true);
        HideContinueButton = false;
    }

    private IEnumerator card_upgrade_coroutine()
    {
        // Input is off for the first m_card_upgrade_delay seconds, while the XP flyoff travels
        // from the progress bar to the card.
        disable_input(this);

        // flyoff xp
        Choreography.Options options = new Choreography.Options();
        options.BezierOptions.Start = m_card_count_progress_bar.transform;
        options.BezierOptions.End = m_widget_card.transform;
        MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoff<FlyoffScreenCardLevelExperience00>(options);

        // wait
        yield return m_card_upgrade_wait_for_seconds;

        // input
        enable_input(this);

        // glow
        yield return card_glow_coroutine();

        show_upgraded_card();

        for (int i = 0; i < m_card_stat_data.Length; i++)
        {
            if (m_card_upgrade_data.is_index_valid(i))
            {
                set_labels(i);
                // Stat rows animate one after another; each waits for the previous row's coroutine
                // to end.
                yield return StartCoroutine(display_stat_coroutine(m_card_stat_data[i], m_card_upgrade_data[i]));
            }
        }

        show_continue_button();
        // From here on, navigate_backwards closes the screen instead of skipping.
        m_card_upgrade_sequence_has_shown_stats = true;
    }

    /// <summary>
    /// The steps after the glow, also taken by a skip that stops the sequence before them.
    /// </summary>
    private void show_upgraded_card()
    {
        // xp flyoff
        UIManager.HUDTop.show_isolated_widget(PlayerResourceType.XP);
        // Flies the inventory's reward amount of XP from the card while the HUD shows only its XP
        // widget.
        MonoBehaviourSingleton<FlyoffManager>.Instance.show_resource_flyoffs<FlyoffScreenXP00>(
            m_card_inventory.Reward.Amount,
            0.0f,
            m_widget_card.Transform,
            true,
            true);

        // sequence
        m_label_level.effectColor = m_default_effect_color_level_label;
        // Called from the sequence after the glow and from animation_skip, so both paths end on
        // the new level text and the new card's rarity effect.
        m_label_level.text = "Level " + m_card_new.Level;
        play_card_effect(m_card_new.CardDefinition);
    }

    /// <summary>
    /// Drains the progress bar to 0, with on_card_count_finished as its completion callback, while
    /// ramping the level label's effect colour.
    /// </summary>
    private IEnumerator card_glow_coroutine()
    {
        float time = 0.0f;
        float progress_bar_time_start = Time.time;
        m_card_count_progress_bar.set_value(0, null, on_card_count_finished);
        while (time < 1.0f)
        {
            // Normalised progress clamped to 1. For example, with a 1.5 s duration, 0.75 s in
            // gives 0.5 and a grey of (0.5, 0.5, 0.5).
            time = Mathf.Min(1.0f, (Time.time - progress_bar_time_start) / (m_progress_bar_sequence_duration));
            m_label_level.effectColor = new Color(time, time, time);
            yield return null;
            // If the flag was set during the frame wait, the bar's end state is applied at once
            // and the ramp stops.
            if (m_card_upgrade_sequence_has_glowed)
            {
                on_card_count_finished();
                yield break;
            }
        }
        m_card_upgrade_sequence_has_glowed = true;
    }

    /// <summary>
    /// Runs as the progress bar's callback and directly from animation_skip. It sets the same
    /// fields to the same values each time, so running it twice leaves the same result.
    /// </summary>
    private void on_card_count_finished()
    {
        m_label_level.effectColor = m_default_effect_color_level_label;
        if (m_card_new.IsMaxLevel)
        {
            m_label_card_count.text = Localization.Get("LABEL_MAX");
            m_sprite_card_count_progress_bar.spriteName = m_progress_bar_sprite_name_max_level;
            m_sprite_card_count_icon.spriteName = m_progress_bar_icon_sprite_name_max_level;
            m_sprite_card_count_progress_bar.width = m_progress_bar_max_width;
        }
        else
        {
            // Below max level, the bar restarts empty against the inventory's current upgrade
            // requirement.
            m_progress_bar_text_format = "{0}/" + m_card_inventory.UpgradeRequirement;
            m_card_count_progress_bar.populate(0, m_card_inventory.UpgradeRequirement, m_progress_bar_text_format);
        }
    }

    private void on_card_upgrading_listener(CardInventory card_inventory)
    {
        // Unsubscribes before handling, so later upgrade events don't restart the sequence.
        CardInventory.on_card_upgrading_event -= on_card_upgrading_listener;
        show_upgrade(card_inventory);
    }

    private IEnumerator display_stat_coroutine(CardStatData stat, CardUpgradeData upgrade_data)
    {
        int amount = upgrade_data.Amount;
        int amount_new = upgrade_data.AmountUpgraded;
        int delta = amount_new - amount;
        float duration = 0.0f;
        // One tween step is played for each unit of change; a delta of 0 plays only the closing
        // tween.
        int num_tweens = Mathf.Abs(delta);
        stat.m_tween_controller.reset(false);

        for (int i = 0; i < num_tweens; i++)
        {
            if (i == 0)
            {
                duration = stat.m_tween_controller.play(0, 1);
            }
            else
            {
                duration = stat.m_tween_controller.play_index(1);
            }
            yield return new WaitForSeconds(duration);
            // delta / num_tweens is +1 or -1, so the label moves one unit per step. For example,
            // going from 10 to 13 shows 11, 12 and then 13.
            stat.m_label_amount.text = (amount + (1 + i) * (delta / num_tweens)).ToString();
        }

        duration = stat.m_tween_controller.play_index(2);
        yield return new WaitForSeconds(duration);
    }

    private CardEffectType get_card_effect_type(CardDefinitionBase definition)
    {
        CardEffectType type = CardEffectType.Default;
        // Definitions that are not CardDefinitionExteneralBase, and rarities not listed below, get
        // the Default effect.
        CardDefinitionExteneralBase external = definition as CardDefinitionExteneralBase;
        if (external != null)
        {
            switch (external.Rarity)
            {
                case CardRarity.Common:
                    type = CardEffectType.Common;
                    break;
                case CardRarity.Rare:
                    type = CardEffectType.Rare;
                    break;
                case CardRarity.Epic:
                    type = CardEffectType.Epic;
                    break;
                case CardRarity.Legendary:
                    type = CardEffectType.Legendary;
                    break;
                default:
                    type = CardEffectType.Default;
                    break;
            }
        }
        return type;
    }

    private void play_card_effect(CardDefinitionBase definition)
    {
        CardEffectType type = get_card_effect_type(definition);
        // Only the first entry with a matching type is activated and played. With no match, no
        // effect plays. show_upgrade turns all the effects off first.
        for (int i = 0; i < m_card_effects.Length; i++)
        {
            CardEffect effect = m_card_effects[i];
            if (effect.m_type == type)
            {
                effect.m_effect.gameObject.SetActive(true);
                effect.m_effect.Play();
                return;
            }
        }
    }

    private void set_labels(int index)
    {
        if (!m_card_upgrade_data.is_index_valid(index))
        {
            return;
        }

        CardStatData stat = m_card_stat_data[index];
        CardUpgradeData upgrade_data = m_card_upgrade_data[index];

        int amount = upgrade_data.Amount;
        int amount_new = upgrade_data.AmountUpgraded;
        int amount_new_increase = amount_new - amount;

        stat.m_label_amount.text = amount.ToString();
        // The custom format gives the signed increase: 3 becomes "+3", -2 becomes "-2", and 0
        // becomes "0".
        stat.m_label_amount_increase.text = amount_new_increase.ToString("+#;-#;0");
        stat.m_label_name.text = upgrade_data.AttributeName;

        MonoBehaviourSingleton<CardHelper>.Instance.set_sprite_name(upgrade_data.StatType, stat.m_sprite);

        // Rows start from their reset tween state, ready for display_stat_coroutine or a skip.
        stat.m_tween_controller.reset(true);
    }

    private IEnumerator show_loading_display_coroutine()
    {
        yield return m_loading_show_delay_wait_for_seconds;
        NGUITools.SetActive(m_loading_displays_show, true);
    }

    private void show_upgrade(CardInventory card_inventory)
    {
        enable_input(this);
        // The upgrade has arrived, so the pending loading display is cancelled and the loaded
        // content is shown.
        StopCoroutine(m_show_loading_display_coroutine);
        NGUITools.SetActive(m_loading_displays_show, false);
        NGUITools.SetActive(m_loading_displays_hide, true);

        if (HideContinueButton)
        {
            NGUITools.SetActive(m_tween_reveal_continue, false);
        }

        m_card_inventory = card_inventory;
        m_sprite_card_count_progress_bar.spriteName = m_progress_bar_sprite_name_upgrade_ready;
        m_sprite_card_count_icon.spriteName = m_progress_bar_icon_sprite_name_upgrade_ready;
        // m_card_new is the card after the upgrade and m_card_old is the card before it. The
        // screen starts with the old name and level and switches at show_upgraded_card.
        m_card_new = m_card_inventory.UpgradedCard;
        m_card_old = m_card_inventory.Card;
        m_upgrade_requirement = m_card_inventory.UpgradeRequirement;
        m_progress_bar_text_format = "{0}/" + m_upgrade_requirement;
        m_label_name.text = m_card_old.DisplayName;
        m_label_level.text = "Level " + m_card_old.Level;
        // The bar starts full (requirement out of requirement), and the glow drains it to 0.
        m_card_count_progress_bar.populate(
            m_upgrade_requirement,
            m_upgrade_requirement,
            m_progress_bar_text_format);

        m_widget_card = WidgetCardExternalBase.create(
            m_card_old, 
            m_parent_card, 
            false, 
            false);

        m_card_upgrade_data = CardUpgradeData.create(m_card_old, m_card_new);
        // Stat rows without upgrade data are deactivated. The grid and background are then re-laid
        // out so the hidden rows leave no gap.
        for (int i = 0; i < m_card_stat_data.Length; i++)
        {
            m_card_stat_data[i].m_tween_controller.GetComponentsInChildren<UITweener>().reset_tweens();
            m_card_stat_data[i].m_tween_controller.gameObject.SetActive(m_card_upgrade_data.is_index_valid(i));
        }
        m_grid_stats.Reposition();
        m_sprite_stats.UpdateAnchors();

        // Effects and both flags are reset so each upgrade plays from the start.
        stop_card_effects();
        m_card_upgrade_sequence_has_glowed = false;
        m_card_upgrade_sequence_has_shown_stats = false;
        StartCoroutine(card_upgrade_coroutine());

        // The card animation starts m_card_animation_delay seconds after the sequence begins.
        GameHelper.wait_to_call(this, () => m_animation_card.Play(), m_card_animation_delay);

        // Shown with no resource type and paused. on_dismiss_start unpauses and dismisses it.
        UIManager.HUDTop.show(PlayerResourceType.Invalid, UIShowSource.Untracked);
        UIManager.HUDTop.pause_all_widgets();
    }

    private void stop_card_effects()
    {
        // Turns off every rarity effect's GameObject, so only the one later played by
        // play_card_effect is visible.
        for (int i = 0; i < m_card_effects.Length; i++)
        {
            m_card_effects[i].m_effect.gameObject.SetActive(false);
        }
    }
}
