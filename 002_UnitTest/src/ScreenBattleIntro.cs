/*
 * Runs the pre-battle intro. show stores the battle, fills the arena name and level labels, shows
 * the screen and starts its Animation. Update dismisses the screen once that animation stops, and
 * on_dismiss_start then opens ScreenBattle for the stored battle. If the battle is quit first, the
 * quit listener clears the battle before dismissing, so the dismissal opens the home screen
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// ScreenBattleIntro
public class ScreenBattleIntro : ScreenWorldBase
{
  [SerializeField] protected PlayMusicData m_play_music_battle;
  [SerializeField] private UILabel m_label_arena_name;
  [SerializeField] private UILabel m_label_arena_level;
  private Animation m_animation;
  private Battle m_battle;
  public override bool navigate_backwards()
  {
    return false;
  }

  public void show(Battle battle)
  {
    SoundManager.Instance.play_music((PlayMusicData)this.m_play_music_battle);
    this.m_battle = battle;
    // A null battle still starts the music but never shows the screen.
    if (this.m_battle == null)
      return;
    Arena arena = ArenaManager.Instance.Arenas.FirstOrDefault(x => x.ID == this.m_battle.ArenaID);
    if (arena != null)
    {
      this.m_label_arena_name.text = arena.Name;
      // The level label is left empty when it would only repeat the arena name.
      if (arena.Name != arena.DisplayArenaLevel)
        this.m_label_arena_level.text = arena.DisplayArenaLevel;
      else
        this.m_label_arena_level.text = string.Empty;
    }
    this.show(UIShowSource.Untracked);
    this.m_animation.Play();
  }

  protected override void add_listeners()
  {
    base.add_listeners();
        Battle.on_battle_quit_event += on_battle_quit_listener;
    }

  protected override void remove_listeners()
  {
    base.remove_listeners();
        Battle.on_battle_quit_event -= on_battle_quit_listener;
    }

  protected override void on_dismiss_start()
  {
    base.on_dismiss_start();
    if (this.m_battle == null)
      return;
    ScreenManager.Instance.get<ScreenBattle>().show(this.m_battle);
  }

  private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
  {
    // This must be cleared before dismiss, or on_dismiss_start would open the battle screen for a
    // battle that was quit.
    this.m_battle = (Battle) null;
    this.dismiss();
    ScreenManager.Instance.get<ScreenHome>().show(UIShowSource.Untracked);
  }

  protected override void Update()
  {
    base.Update();
    if (this.m_animation.isPlaying)
      return;
    this.dismiss();
  }

  protected override void Awake()
  {
    base.Awake();
    this.m_animation = this.GetComponent<Animation>();
    // Battle music is gated so that it only plays while the battle manager reports being in a
    // battle.
    this.m_play_music_battle.Condition = this.can_play_battle_music;
  }

  private bool can_play_battle_music()
  {
    return Main.BattleManager.IsInBattle;
  }
}
