/*
 * Owns the list of achievement groups, loads it from the server and keeps it in step with progress
 * from the achievements module. setup subscribes the listeners and must run before load. load
 * requests the grouped definitions, and its handler builds the groups and applies any cached
 * progress through setup_achievements. When no cached progress exists, setup finishes later in
 * on_achievement_progress_received_listener. Game events such as a battle ending or an inventory
 * change call refresh_achievements, which batches them into one delayed poll of the module.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AchievementManager : IServerDataManager
{
  public event Action<IServerDataManager, bool> on_loaded_event;
  public event Action on_num_unclaimed_achievements_updated_event;

  public List<AchievementGroup> AchievementGroups { get; private set; }
  public bool IsSetup { get; private set; }
  public int NumUnclaimedAchievements { get; private set; }

  public bool IsReadyToLoad
  {
    get
    {
      return true;
    }
  }

  public void load()
  {
    // A manager that is already set up does not request again. A logout resets IsSetup to false,
    // so load can run again afterwards.
    if (IsSetup || !IsReadyToLoad)
      return;

    RESTfulServerCallManager.send(RESTfulActionType.AchievementsGetAchievementsGrouped, on_get_achievements_grouped_listener);
  }

  public void setup()
  {
    if (IsSetup)
      return;

    add_listeners();
    IsSetup = false;
    AchievementGroups = new List<AchievementGroup>();
    // The static flag makes the achievements module initialize once per process, even across
    // shutdown and setup, and never during unit tests.
    if (!s_is_module_initialized && !Main.IsRunningUnitTests)
    {
      Singleton<AchievementsManager>.Instance.initialize("GCAchievementsAdapter");
      s_is_module_initialized = true;
    }
  }

  public void shutdown()
  {
    remove_listeners();

    IsSetup = false;
    // After shutdown the group list is null, so setup must run again before any method that walks
    // AchievementGroups.
    AchievementGroups = null;
    NumUnclaimedAchievements = 0;
    Singleton<AchievementsManager>.Instance.clear_achievements();

    if (m_is_polling)
    {
      // Stopping the coroutine here keeps a pending poll from firing after shutdown.
      CoroutineManager.Instance.stop_coroutine(this, POLL_COROUTINE_NAME);
      m_is_polling = false;
    }
  }

  public void localize_strings()
  {
    for (int i = 0, imax = AchievementGroups.Count; i < imax; ++i)
    {
      AchievementGroups[i].localize_strings();
    }
  }

  public void refresh_achievements()
  {
    // Each call moves the poll deadline to POLL_DELAY past the current time, so a burst of calls
    // collapses into one poll. Calls at 10 and 12 give a poll no earlier than 15. m_is_polling
    // ensures only one coroutine runs at a time.
    m_next_poll_time = Main.CurrentTime + POLL_DELAY;
    if (!m_is_polling && !Main.IsRunningUnitTests)
    {
      m_is_polling = CoroutineManager.Instance.start_coroutine(this, POLL_COROUTINE_NAME, poll_coroutine());
    }
  }

  [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
  public void debug_reset_achievements()
  {
    RESTfulServerCallManager.send(RESTfulActionType.DebugAchievementsResetAchievement, x => { refresh_achievements(); return; });
  }

  private static bool s_is_module_initialized = false;

  private const string POLL_COROUTINE_NAME = "poll_coroutine";
  private const float POLL_DELAY = 3.0f;
  private bool m_is_polling;
  private double m_next_poll_time;

  private void check_unclaimed_achievements()
  {
    NumUnclaimedAchievements = 0;
    for (int index = 0, count = AchievementGroups.Count; index < count; ++index)
    {
      // Each group adds at most one, for its current tier only.
      if (AchievementGroups[index].IsTierClaimable)
        NumUnclaimedAchievements++;
    }

    if (on_num_unclaimed_achievements_updated_event != null)
      on_num_unclaimed_achievements_updated_event();
  }

  private void add_listeners()
  {
    AchievementGroup.on_achievement_tier_claimed_event += on_achievement_tier_claimed_listener;
    AchievementsManager.on_achievement_progress_received_event += on_achievement_progress_received_listener;
    Battle.on_battle_quit_event += on_battle_quit_listener;
    CardInventory.on_inventory_updated_event += on_inventory_updated_listener;
    CardManager.on_card_inventory_update_finished_event += on_card_inventory_update_finished_listener;
    MetaGamePlayer.on_player_logout_event += on_player_logout_listener;
  }

  private void remove_listeners()
  {
    AchievementGroup.on_achievement_tier_claimed_event -= on_achievement_tier_claimed_listener;
    AchievementsManager.on_achievement_progress_received_event -= on_achievement_progress_received_listener;
    Battle.on_battle_quit_event -= on_battle_quit_listener;
    CardInventory.on_inventory_updated_event -= on_inventory_updated_listener;
    CardManager.on_card_inventory_update_finished_event -= on_card_inventory_update_finished_listener;
    MetaGamePlayer.on_player_logout_event -= on_player_logout_listener;
  }

  private void setup_achievements()
  {
    if (!Main.IsRunningUnitTests)
    {
      List<AchievementBase> updated_achievements = Singleton<AchievementsManager>.Instance.current_achievement_status;
      // With no cached status the method returns before marking setup done. Setup is completed
      // later by on_achievement_progress_received_listener.
      if (updated_achievements == null || updated_achievements.Count == 0)
      {
        refresh_achievements();
        return;
      }

      for (int index = 0; index < AchievementGroups.Count; ++index)
      {
        AchievementGroups[index].update(updated_achievements);
      }
    }

    // Under unit tests the groups are left as loaded and setup completes immediately.
    check_unclaimed_achievements();

    IsSetup = true;
    refresh_achievements();

    if (on_loaded_event != null)
      on_loaded_event(this, true);
  }

  private IEnumerator poll_coroutine()
  {
    // The poll waits while a battle is running and until the latest deadline, which later refresh
    // calls may keep pushing forward.
    yield return new WaitWhile(delegate
    {
      return Main.BattleManager.IsInBattle || m_next_poll_time > Main.CurrentTime;
    });

    Singleton<AchievementsManager>.Instance.refresh_data();
    // Clearing the flag after the request lets the next refresh_achievements start a new poll.
    m_is_polling = false;
  }

  private void on_achievement_tier_claimed_listener(AchievementGroup achievement, int tier)
  {
    check_unclaimed_achievements();
    refresh_achievements();
  }

  private void on_achievement_progress_received_listener(string adapter_name, List<AchievementBase> changed_achievements)
  {
    for (int index = 0; index < AchievementGroups.Count; ++index)
    {
      AchievementGroups[index].update(changed_achievements);
    }

    check_unclaimed_achievements();
    // After a load that found no cached status, the first progress report marks the manager set up
    // and raises the loaded event.
    if (!IsSetup)
    {
      IsSetup = true;
      if (on_loaded_event != null)
        on_loaded_event(this, true);
    }
  }

  public const string KEY_ACHIEVEMENTS = "achievements";
  private void on_get_achievements_grouped_listener(object obj)
  {
    if (!RESTfulServerCallManager.validate_response(obj as RESTfulServerCallBase))
    {
      if (on_loaded_event != null)
        on_loaded_event(this, false);
      return;
    }

    RESTfulServerCallBase call = obj as RESTfulServerCallBase;
    List<object> achievements_array = null;
    // A missing or wrongly typed achievements array reports a failed load.
    if (!DictHelper.try_get_object(call.ResponseData, KEY_ACHIEVEMENTS, out achievements_array, true))
    {
      if (on_loaded_event != null)
        on_loaded_event(this, false);
      return;
    }

    for (int index = 0; index < achievements_array.Count; ++index)
    {
      Dictionary<string, object> entry = achievements_array[index] as Dictionary<string, object>;
      // A non-dictionary entry aborts the load as a failure, but groups added before it stay in
      // the list.
      if (entry == null)
      {
        if (on_loaded_event != null)
          on_loaded_event(this, false);
        return;
      }

      // Entries that create rejects are skipped without failing the load.
      AchievementGroup new_group = AchievementGroup.create(entry);
      if (new_group != null)
        AchievementGroups.Add(new_group);
    }

    setup_achievements();
  }

  /// <summary>
  /// Each of these game events only schedules the batched poll.
  /// </summary>
  private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
  {
    refresh_achievements();
  }

  private void on_card_inventory_update_finished_listener(int num_new_cards)
  {
    refresh_achievements();
  }

  private void on_inventory_updated_listener(CardInventory card)
  {
    refresh_achievements();
  }

  private void on_player_logout_listener(string service_type, bool success)
  {
    // Only a successful logout from this service type resets state. The list is emptied rather
    // than set to null, and the listeners stay subscribed, so load can rebuild it.
    if (service_type == "GCSocialAccount" && success)
    {
      Singleton<AchievementsManager>.Instance.clear_achievements();
      AchievementGroups.Clear();
      IsSetup = false;
    }
  }
}
