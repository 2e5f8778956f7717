/*
 * Models one group of tiered achievements. The group is built from a server dictionary and
 * advanced by progress updates. create reads the group's fields and starts with no tiers and
 * TierCurrent at -1. update then adds or refreshes the tiers whose identifiers start with
 * GroupName and recomputes TierCurrent. claim asks the server to claim the current tier, and its
 * response handler moves TierCurrent forward and grants rewards. Group updates, tier completion
 * and tier claims are reported through static events, so one subscription hears about every group.
 */
using System.Collections.Generic;

[System.Serializable]
public class AchievementGroup : ISortable
{
  public string DisplayName { get; private set; }
  public int GroupID { get; private set; }
  public string GroupName { get; private set; }
  public int TierCurrent { get; private set; }
  public List<AchievementTier> Tiers { get; private set; }

  /// <summary>
  /// This is true once update has found every tier complete and unclaimable, because it then sets
  /// TierCurrent to Tiers.Count. It is false right after create, when TierCurrent is -1.
  /// </summary>
  public bool IsGroupComplete { get { return TierCurrent >= Tiers.Count; } }
  /// <summary>
  /// When TierCurrent is out of range, each per-tier property falls back to false, null, empty or
  /// 0. This covers -1 before the first update and Tiers.Count once the group is finished.
  /// </summary>
  public bool IsTierClaimable { get { return Tiers.is_index_valid(TierCurrent) ? Tiers[TierCurrent].IsClaimable : false; } }
  public bool IsTierComplete { get { return Tiers.is_index_valid(TierCurrent) ? Tiers[TierCurrent].IsComplete : false; } }
  public List<PlayerResourceChangeData> NextRewards { get { return Tiers.is_index_valid(TierCurrent) ? Tiers[TierCurrent].Rewards : null; } }
  public string ObjectName { get { return GroupName; } }
  /// <summary>
  /// Groups sort by their numeric id.
  /// </summary>
  public int SortWeight { get { return GroupID; } }
  public string Sprite { get { return m_sprite; } }
  public string TierDescription { get { return Tiers.is_index_valid(TierCurrent) ? Tiers[TierCurrent].Description : string.Empty; } }
  public int TierProgress { get { return Tiers.is_index_valid(TierCurrent) ? Tiers[TierCurrent].CurrentAmount : 0; } }
  public int TierTarget { get { return Tiers.is_index_valid(TierCurrent) ? Tiers[TierCurrent].TargetAmount : 0; } }

  public const string KEY_GROUP_ID = "group_id";
  /// <summary>
  /// Returns null if any of the four required keys is missing or has the wrong type. levels only
  /// sets the list's initial capacity, because the tiers themselves arrive later through update.
  /// </summary>
  public static AchievementGroup create(Dictionary<string, object> data)
  {
    string display_name;
    if (!DictHelper.try_get_object(data, KEY_DISPLAY_NAME, out display_name, true))
      return null;

    int group_id;
    if (!DictHelper.try_get_int(data, KEY_GROUP_ID, out group_id, true))
      return null;

    string group_name;
    if (!DictHelper.try_get_object(data, KEY_GROUP_NAME, out group_name, true))
      return null;

    int levels;
    if (!DictHelper.try_get_int(data, KEY_LEVELS, out levels, true))
      return null;

    AchievementGroup new_group = new AchievementGroup()
    {
      DisplayName = display_name,
      GroupID = group_id,
      GroupName = group_name,
      TierCurrent = -1,
      Tiers = new List<AchievementTier>(levels)
    };

    return new_group;
  }

  public void claim()
  {
    // The server call goes out only when the current tier exists and is claimable. TierCurrent
    // changes only after the response arrives.
    if (!IsTierClaimable)
      return;

    int current_level = TierCurrent;
    if (current_level >= Tiers.Count)
      return;

    // The request carries only the group id, so the server decides which tier is claimed.
    RESTfulServerCallManager.send(RESTfulActionType.AchievementsClaimAchievement, get_achievement_data(), on_achievements_claim_achievement_listener);
  }

  public void localize_strings()
  {
  }

  public void update(List<AchievementBase> updated_achievements)
  {
    bool achievement_group_changed = false;
    for (int index = 0; index < updated_achievements.Count; ++index)
    {
      AchievementBase achievement = updated_achievements[index];

      // An achievement belongs to this group when its identifier begins with the group name; all
      // others are skipped.
      if (!achievement.Identifier.StartsWith(GroupName))
        continue;

      bool tier_previously_complete = false;
      AchievementTier tier = null;
      int tier_index = Tiers.FindIndex(x => x.Identifier == achievement.Identifier);
      // An unknown identifier becomes a new tier appended at the end, so tier order follows the
      // order in which identifiers first arrive.
      if (tier_index < 0)
      {
        tier = new AchievementTier();
        Tiers.Add(tier);
      }
      else
      {
        tier = Tiers[tier_index];
        // The flag ends up true only for an existing tier that was not complete before this
        // update. The completion event below therefore fires only when a known tier goes from
        // incomplete to complete, and never for a newly added tier.
        tier_previously_complete = !tier.IsComplete;
      }

      tier.update(achievement);
      achievement_group_changed = true;

      if (tier_previously_complete && tier.IsComplete && on_achievement_tier_complete_event != null)
        on_achievement_tier_complete_event(this, tier_index);
    }

    if (!achievement_group_changed)
      return;

    // The current tier is the first one that is still in progress, or complete but unclaimed.
    // Example: tiers that are claimed, claimable and in progress give 1. If all three are complete
    // and claimed, FindIndex returns -1 and the next line sets 3.
    TierCurrent = Tiers.FindIndex(x => !x.IsComplete || x.IsClaimable);
    // With no tiers at all, TierCurrent stays at the -1 returned by FindIndex.
    if (TierCurrent < 0 && Tiers.Count > 0)
      TierCurrent = Tiers.Count;

    if (on_achievement_group_update_event != null)
      on_achievement_group_update_event(this);
  }

  //DEVELOP KEYS
  private const string KEY_AMOUNT = "amount";

  //INTERNAL
  public static event System.Action<AchievementGroup> on_achievement_group_update_event;
  public static event System.Action<AchievementGroup, int> on_achievement_tier_complete_event;
  public static event System.Action<AchievementGroup, int> on_achievement_tier_claimed_event;

  private const string KEY_DISPLAY_NAME = "name";
  private const string KEY_GROUP_NAME = "group_name";
  private const string KEY_LEVELS = "levels";

  /// <summary>
  /// The Conditional attributes remove calls to this method unless DEBUG or UNITY_EDITOR is
  /// defined.
  /// </summary>
  [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
  public void debug_progress_achievement(int amount)
  {
    Dictionary<string, object> data = get_achievement_data();
    data[KEY_AMOUNT] = amount;
    // After the server applies the change, the manager's refresh schedules a delayed poll, which
    // brings the new progress back through update.
    RESTfulServerCallManager.send(RESTfulActionType.DebugAchievementsProgressAchievement, data, x => { Main.AchievementManager.refresh_achievements(); return; });
  }

  [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
  public void debug_reset_achievement()
  {
    RESTfulServerCallManager.send(RESTfulActionType.DebugAchievementsResetAchievement, get_achievement_data(), x => { Main.AchievementManager.refresh_achievements(); return; });
  }

  private Dictionary<string, object> get_achievement_data()
  {
    Dictionary<string, object> data = new Dictionary<string, object>();
    data.Add(KEY_GROUP_ID, GroupID);
    return data;
  }

  private void on_achievements_claim_achievement_listener(GCServerRelay relay)
  {
    RESTfulServerCallBase call = relay as RESTfulServerCallBase;
    // A failed claim changes nothing locally.
    if (!RESTfulServerCallManager.validate_response(call))
    {
      return;
    }

    int current_level = TierCurrent;
    // The tier is advanced locally without waiting for new progress data. The claimed event
    // reports the index that was just claimed.
    TierCurrent++;
    // Rewards in the response are applied only if the resource manager is already set up.
    if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.IsSetup)
      MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(call.ResponseData, PlayerResourceSource.Achievement);

    if (on_achievement_tier_claimed_event != null)
      on_achievement_tier_claimed_event(this, current_level);
  }

  private string m_sprite;
}
