/*
 * Shows the end-of-battle result, either from a live Battle and its winner or from a BattleRewards
 * record. Both show overloads fill the player names and the start and end tower HP. on_show_start
 * then picks the draw, win or lose clip, music and skip time, plays the clip and calls
 * update_rewards. Rewards can arrive after the screen opens: until then a loading display shows,
 * and the rewards-available listener fills them in when its token matches the live battle. The
 * home and next-game buttons both go through show_reward_flyoffs, which waits for any chest
 * animation and then dismisses. Dismissal returns pooled reward widgets and quits a live battle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScreenBattleOutro : ScreenWorldBase
{
  /// <summary>
  /// Seconds added after the chest-to-home clip before the screen is dismissed.
  /// </summary>
  [SerializeField] private float m_chest_to_home_additional_delay = 0.5f;
  [SerializeField] private AnimationClip m_anim_clip_draw;
  [SerializeField] private AnimationClip m_anim_clip_lose;
  [SerializeField] private AnimationClip m_anim_clip_win;
  /// <summary>
  /// Clip times that on_skip_animation_click jumps to, one per outcome; on_show_start copies the
  /// matching one into m_anim_skip_time.
  /// </summary>
  [SerializeField] private float m_anim_skip_time_draw;
  [SerializeField] private float m_anim_skip_time_lose;
  [SerializeField] private float m_anim_skip_time_win;
  [SerializeField] private AnimationClip m_chest_idle_animation_clip;
  [SerializeField] private AnimationClip m_chest_to_home_animation_clip;
  [SerializeField] private GameObject m_display_chest_slots_full;
  [SerializeField] private GameObject m_display_chest_glow_large;
  [SerializeField] private GameObject m_display_chest_glow_small;
  [SerializeField] private GameObject m_display_loading;
  [SerializeField] private GameObject m_display_next_game;
  [SerializeField] private GameObject m_display_rewards;
  [SerializeField] private UIGrid m_grid_rewards;
  [SerializeField] private UILabel m_label_chest_type;
  [SerializeField] private UILabel m_label_name_enemy;
  [SerializeField] private UILabel m_label_name_local;
  [SerializeField] private UILabel m_label_outcome_enemy;
  [SerializeField] private UILabel m_label_outcome_local;
  [SerializeField] private PlayMusicData m_play_music_draw;
  [SerializeField] private PlayMusicData m_play_music_draw_post_battle;
  [SerializeField] private PlayMusicData m_play_music_lose;
  [SerializeField] private PlayMusicData m_play_music_lose_post_battle;
  [SerializeField] private PlayMusicData m_play_music_win;
  [SerializeField] private PlayMusicData m_play_music_win_post_battle;
  [SerializeField] private ScreenBattleOutro.RewardSlot[] m_reward_slots;
  [SerializeField] private WidgetProgressBar m_tower_hp_enemy;
  [SerializeField] private WidgetProgressBar m_tower_hp_local;
  [SerializeField] private Transform m_transform_button_home;
  [SerializeField] private WidgetPlayerResourceChangeData[] m_trophy_change;
  [SerializeField] private UITweener m_tween_match_over;
  [SerializeField] private UITweener[] m_tweens_skip;
  private Animation m_animation;
  private AnimationState m_animation_state;
  private float m_anim_skip_time;
  private Battle m_battle;
  private AnimationClip m_clip;
  /// <summary>
  /// A negative fade delay turns off the unit fade in on_show_start; the duration is passed to
  /// fade_units.
  /// </summary>
  [SerializeField] private float m_fade_delay = -1f;
  [SerializeField] private float m_fade_duration = -1f;
  /// <summary>
  /// The bars start at these start values, and anim_event_update_tower_hp later moves them to the
  /// end values.
  /// </summary>
  private int m_tower_hp_enemy_end;
  private int m_tower_hp_enemy_start;
  private int m_tower_hp_local_end;
  private int m_tower_hp_local_start;
  /// <summary>
  /// Invalid is shown as a draw by on_show_start.
  /// </summary>
  private BattlePlayerType m_winner = BattlePlayerType.Invalid;

  public BattleRewards Rewards { get; private set; }

  public override bool navigate_backwards()
  {
    // Back navigation is blocked until the outro clip has finished, meaning normalizedTime reaches
    // 1. After that it leads home, but only if the base class allows it.
    if (this.m_animation_state != null && this.m_animation_state.normalizedTime < 1.0)
      return false;
    if (!base.navigate_backwards())
      return false;
    ScreenManager.Instance.get<ScreenHome>().show(UIShowSource.Untracked);
    return true;
  }

  public void on_home_click()
  {
    this.show_reward_flyoffs(false);
  }

  public void on_next_game_click()
  {
    if (MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull &&
        PopupChestSlotsFull.ShouldShowChestSlotsFullWarning)
      MonoBehaviourSingleton<PopupManager>.Instance.get<PopupChestSlotsFull>().show(
          Localization.Get("PHRASE_CHEST_SLOTS_FULL"),
          Localization.Get("DESCRIPTION_CHEST_SLOTS_FULL"),
          () => this.show_reward_flyoffs(true),
          null,
          UIShowSource.Untracked);
    else
      this.show_reward_flyoffs(true);
  }

  public void on_skip_animation_click()
  {
    // Skipping only moves forward. Nothing happens if no clip state exists or the clip is already
    // past the skip time.
    if (this.m_animation_state == null || this.m_animation_state.time >= this.m_anim_skip_time)
      return;
    this.m_animation_state.time = this.m_anim_skip_time;
    // The jump can pass the animation event, so the final tower HP is applied here, and Sample
    // makes the pose match the new time at once.
    this.anim_event_update_tower_hp();
    this.m_animation.Sample();
    UIHelper.reset_tweens(this.m_tweens_skip, true);
  }

  public void show(Battle battle, BattlePlayer winner)
  {
    this.m_battle = battle;
    if (battle == null)
      return;
    // A null winner is stored as Invalid, so the outcome is shown as a draw.
    this.m_winner = winner != null ? winner.BattlePlayerType : BattlePlayerType.Invalid;
    BattlePlayer enemyPlayer = battle.get_player(BattlePlayerType.Enemy);
    if (enemyPlayer != null)
      this.m_label_name_enemy.text = enemyPlayer.Name;
    BattlePlayer localPlayer = battle.get_player(BattlePlayerType.Local);
    if (localPlayer != null)
      this.m_label_name_local.text = localPlayer.Name;
    UnitBase localTower = this.m_battle.UnitManager.get_tower(BattlePlayerType.Local);
    UnitBase enemyTower = this.m_battle.UnitManager.get_tower(BattlePlayerType.Enemy);
    // Start values are MaxHP, so each bar begins full and later drops to the tower's current HP.
    this.m_tower_hp_enemy_end = enemyTower.CurrentHP;
    this.m_tower_hp_enemy_start = enemyTower.MaxHP;
    this.m_tower_hp_local_end = localTower.CurrentHP;
    this.m_tower_hp_local_start = localTower.MaxHP;
    this.show(UIShowSource.Untracked);
  }

  public void show(BattleRewards rewards)
  {
    // With no live battle, dismissal quits nothing, the rewards listener ignores every event, and
    // the BattleTutorial checks are false.
    this.m_battle = (Battle) null;
    this.Rewards = rewards;
    switch (rewards.Result)
    {
      case BattleResult.Lose:
        this.m_winner = BattlePlayerType.Enemy;
        break;
      case BattleResult.Win:
        this.m_winner = BattlePlayerType.Local;
        break;
      default:
        this.m_winner = BattlePlayerType.Invalid;
        break;
    }
    string opponentName = rewards.OpponentName;
    // The name is cut at its first '#'. For example, "abc#12" becomes "abc". A name with no '#',
    // or with '#' at index 0, stays unchanged because length must be above 0.
    int length = opponentName.IndexOf("#");
    if (length > 0)
      opponentName = opponentName.Substring(0, length);
    this.m_label_name_enemy.text = opponentName;
    this.m_label_name_local.text = Main.PlayerProfileManager.LocalProfile.PlayerName;
    this.m_tower_hp_enemy_end = rewards.TowerHealthEnemyEnd;
    this.m_tower_hp_enemy_start = rewards.TowerHealthEnemyStart;
    this.m_tower_hp_local_end = rewards.TowerHealthLocalEnd;
    this.m_tower_hp_local_start = rewards.TowerHealthLocalStart;
    this.show(UIShowSource.Untracked);
  }

  protected override void add_listeners()
  {
    base.add_listeners();
    BattleManager.on_battle_rewards_available_event += on_battle_rewards_available_listener;
  }

  protected override void remove_listeners()
  {
    base.remove_listeners();
        BattleManager.on_battle_rewards_available_event -= on_battle_rewards_available_listener;
    }

  protected override void on_dismiss_start()
  {
    base.on_dismiss_start();
    // Clearing the rewards and clip state makes the next show start without stale rewards or a
    // finished clip blocking navigation.
    this.Rewards = (BattleRewards) null;
    this.m_animation_state = (AnimationState) null;
    for (int index = 0; index < this.m_reward_slots.Length; ++index)
    {
      if (this.m_reward_slots[index].Widget != null)
      {
        // Pooled widgets go back to the pool and the slot is emptied, so update_rewards on the
        // next show begins with empty slots.
        this.m_reward_slots[index].Widget.return_to_pool();
        this.m_reward_slots[index].Widget = (IPoolResource) null;
      }
    }
    if (this.m_battle != null)
    {
      // A live battle is quit only when the outro closes, using BattleEnded as the source.
      this.m_battle.quit_battle(BattleQuitSource.BattleEnded);
      this.m_battle = (Battle) null;
    }
    // This uses the clip chosen by the last on_show_start.
    UIHelper.reset(this.m_animation, this.m_clip.name);
  }

  protected override void on_show_start()
  {
    base.on_show_start();
    if (this.m_winner == BattlePlayerType.Invalid)
    {
      NGUITools.SetActive(this.m_label_outcome_enemy, true);
      NGUITools.SetActive(this.m_label_outcome_local, true);
      this.m_label_outcome_enemy.text = Localization.Get("LABEL_DRAW");
      this.m_label_outcome_local.text = Localization.Get("LABEL_DRAW");
      this.m_clip = this.m_anim_clip_draw;
      this.m_anim_skip_time = this.m_anim_skip_time_draw;
      SoundManager.Instance.play_music((PlayMusicData) this.m_play_music_draw);
      SoundManager.Instance.play_music((PlayMusicData) this.m_play_music_draw_post_battle);
    }
    else if (this.m_winner == BattlePlayerType.Local)
    {
      NGUITools.SetActive(this.m_label_outcome_enemy, false);
      NGUITools.SetActive(this.m_label_outcome_local, true);
      this.m_label_outcome_local.text = Localization.Get("LABEL_WINNER");
      this.m_clip = this.m_anim_clip_win;
      this.m_anim_skip_time = this.m_anim_skip_time_win;
      SoundManager.Instance.play_music((PlayMusicData) this.m_play_music_win);
      SoundManager.Instance.play_music((PlayMusicData) this.m_play_music_win_post_battle);
    }
    else
    {
      NGUITools.SetActive(this.m_label_outcome_enemy, true);
      NGUITools.SetActive(this.m_label_outcome_local, false);
      this.m_label_outcome_enemy.text = Localization.Get("LABEL_WINNER");
      this.m_clip = this.m_anim_clip_lose;
      this.m_anim_skip_time = this.m_anim_skip_time_lose;
      SoundManager.Instance.play_music((PlayMusicData) this.m_play_music_lose);
      SoundManager.Instance.play_music((PlayMusicData) this.m_play_music_lose_post_battle);
    }
    // The next-game button is hidden in tutorial battles or when the A/B flag is off.
    NGUITools.SetActive(this.m_display_next_game,
        !(this.m_battle is BattleTutorial) && ((ABVariable<bool>)ABVariables.BATTLES_NEXT_GAME_ACTIVE).Value);
    // Both arguments are the start value, so the bar opens full; the end value arrives through
    // anim_event_update_tower_hp.
    this.m_tower_hp_local.populate(this.m_tower_hp_local_start, this.m_tower_hp_local_start);
    this.m_tower_hp_enemy.populate(this.m_tower_hp_enemy_start, this.m_tower_hp_enemy_start);
    // If no clip is assigned, there is no clip state, so neither back navigation nor skipping is
    // held by the animation.
    if (this.m_clip != null)
      this.m_animation_state = this.m_animation[this.m_clip.name];
    if (this.m_clip != null)
      this.m_animation.Play(this.m_clip.name);
    UIHelper.play_tween(this.m_tween_match_over, true, true);
    if (this.m_fade_delay >= 0f)
      GameHelper.wait_to_call(this,
          () => MonoBehaviourSingleton<WorldObjectManager>.Instance.fade_units(this.m_fade_duration),
          this.m_fade_delay, false);

    // Rewards are filled last, after the outcome and m_winner-dependent displays are set.
    this.update_rewards();
  }

  private void anim_event_update_tower_hp()
  {
    this.m_tower_hp_local.set_value(this.m_tower_hp_local_end);
    this.m_tower_hp_enemy.set_value(this.m_tower_hp_enemy_end);
  }

  private void dismiss(bool find_new_match)
  {
    this.dismiss();
    if (find_new_match)
      Main.BattleManager.find_battle(null, false, -1, null, false);
    else
      ScreenManager.Instance.get<ScreenHome>().show(UIShowSource.Untracked);
    }

  private void show_reward_flyoffs(bool find_new_match)
  {
    float delay = 0.0f;
    for (int index = 0; index < this.m_reward_slots.Length; ++index)
    {
      ScreenBattleOutro.RewardSlot rewardSlot = this.m_reward_slots[index];
      // Only the next-game path plays the chest-to-home animation. The home path keeps a delay of
      // 0 and dismisses through wait_to_call.
      if (rewardSlot.Widget != null && find_new_match)
      {
        if (rewardSlot.Widget is WidgetChest && rewardSlot.m_animation != null)
        {
          rewardSlot.m_animation.Play(this.m_chest_to_home_animation_clip.name);
          // Example with one chest, a clip length of 1.2 and an extra delay of 0.5: delay = max(0,
          // 1.2) + 0.5 = 1.7 seconds before dismissing.
          delay = Mathf.Max(delay, this.m_chest_to_home_animation_clip.length) +
              this.m_chest_to_home_additional_delay;
        }
      }
    }

    GameHelper.wait_to_call(this, () => this.dismiss(find_new_match), delay, false);
  }

  private void update_rewards()
  {
    // For a live battle, rewards are looked up by the battle token if no rewards record was given.
    if (this.Rewards == null && this.m_battle != null)
      this.Rewards = Main.BattleManager.get_rewards(this.m_battle.BattleToken);
    // Rewards are not ready yet: the loading display shows and every trophy widget reads zero
    // until the listener calls this again.
    if (this.Rewards == null)
    {
        NGUITools.SetActive(this.m_display_loading, true);
        NGUITools.SetActive(this.m_display_rewards, false);
      for (int index = 0; index < this.m_trophy_change.Length; ++index)
          this.m_trophy_change[index].populate(new PlayerResourceChangeData(PlayerResourceType.Trophy, 0), false);
    }
    else
    {
      // Rewards are consumed by token as soon as they are displayed.
      Main.BattleManager.consume_rewards(this.Rewards.BattleToken);
      for (int index = 0; index < this.m_trophy_change.Length; ++index)
          this.m_trophy_change[index].populate(
              new PlayerResourceChangeData(PlayerResourceType.Trophy, this.Rewards.Trophies), false);
      NGUITools.SetActive(this.m_display_chest_slots_full,
          MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull);
      bool isLargeChest = false;
      if (this.Rewards.Chest != null)
      {
        // A chest always goes into slot 1, so m_reward_slots must hold at least two entries.
        ScreenBattleOutro.RewardSlot rewardSlot = this.m_reward_slots[1];
        ChestType chestType = this.Rewards.Chest.ChestType;
          WidgetChest widgetChest = WidgetChest.create(chestType, rewardSlot.m_anchor);
          if (widgetChest != null)
          {
              rewardSlot.Widget = (IPoolResource)widgetChest;
              if (rewardSlot.m_animation != null)
                  UIHelper.reset(rewardSlot.m_animation, this.m_chest_idle_animation_clip.name);
          }

          // Once a chest is awarded, the slots-full warning is hidden again, overriding the
          // earlier SetActive.
          NGUITools.SetActive(this.m_display_chest_slots_full, false);
          if (this.m_label_chest_type != null)
              this.m_label_chest_type.text = StringDefinitions.DISPLAY_NAMES_CHEST[chestType];
        isLargeChest = this.Rewards.Chest.IsLargeChest;
      }
      else
        this.m_label_chest_type.text = string.Empty;
      bool hasReward = false;
      for (int index = 0; index < this.m_reward_slots.Length; ++index)
      {
        // A plus sign shows after slot i only when slots i and i+1 both hold widgets. For example,
        // with widgets in slots 1 and 2, only slot 1 shows a plus.
        bool active = this.m_reward_slots[index].Widget != null &&
                      ((IList<ScreenBattleOutro.RewardSlot>) this.m_reward_slots).is_index_valid<ScreenBattleOutro.RewardSlot>(
                          index + 1) && this.m_reward_slots[index + 1].Widget != null;
          NGUITools.SetActive(this.m_reward_slots[index].m_display_plus, active);
        hasReward = hasReward || this.m_reward_slots[index].Widget != null;
      }

      this.m_grid_rewards.Reposition();
        NGUITools.SetActive(this.m_display_loading, false);
        // The rewards panel also shows when there is no widget, for a local win outside a
        // tutorial.
        NGUITools.SetActive(this.m_display_rewards,
          hasReward || this.m_winner == BattlePlayerType.Local && !(this.m_battle is BattleTutorial));
        // Exactly one glow shows when a chest exists, chosen by chest size; with no chest, both
        // are hidden.
        NGUITools.SetActive(this.m_display_chest_glow_large, this.Rewards.Chest != null && isLargeChest);
        NGUITools.SetActive(this.m_display_chest_glow_small, this.Rewards.Chest != null && !isLargeChest);
    }
  }

  private void on_battle_rewards_available_listener(BattleRewards rewards)
  {
    // Events for other battles are ignored, and so are all events when the screen was shown from a
    // rewards record with no live battle.
    if (this.m_battle == null || this.m_battle.BattleToken != rewards.BattleToken)
      return;
    this.Rewards = rewards;
    this.update_rewards();
  }

  private void LateUpdate()
  {
    // In tutorial battles, the home button's x is pinned to 0 each frame. LateUpdate runs after
    // Update, so the pin holds over changes made earlier in the frame.
    if (!(this.m_battle is BattleTutorial))
      return;
      Vector3 localPosition = this.m_transform_button_home.localPosition;
      localPosition.x = 0.0f;
      this.m_transform_button_home.localPosition = localPosition;
  }

  protected override void Awake()
  {
    base.Awake();
    this.m_animation = this.GetComponent<Animation>();
    // All six music entries share the same play condition.
    this.m_play_music_draw.Condition = this.can_play_music;
    this.m_play_music_draw_post_battle.Condition = this.can_play_music;
    this.m_play_music_lose.Condition = this.can_play_music;
    this.m_play_music_lose_post_battle.Condition = this.can_play_music;
    this.m_play_music_win.Condition = this.can_play_music;
    this.m_play_music_win_post_battle.Condition = this.can_play_music;
  }

  [Serializable]
  private class RewardSlot
  {
    /// <summary>
    /// Holds the anchor that a chest widget is created under, the plus sign shown after the slot,
    /// and an optional chest animation; Widget holds the pooled widget until on_dismiss_start
    /// returns it.
    /// </summary>
    [SerializeField] internal Transform m_anchor;
    [SerializeField] internal GameObject m_display_plus;
    [SerializeField] internal Animation m_animation;
    public IPoolResource Widget { get; set; }
  }
}
