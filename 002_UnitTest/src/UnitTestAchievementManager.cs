using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

/// <summary>
/// Tests the achievements data manager.
/// </summary>
public class UnitTestAchievementManager : UnitTest.TestCase
{
    //*************************************************************************
    // TestCase Overrides
    //*************************************************************************
    public override void setup()
    {
        // Set up before the manager so the manager's calls land in the fake call list that the
        // tests read.
        RESTfulServerCallManager.setup(true);

        // Create the achievements manager.
        m_achievement_manager = new AchievementManager();
        m_achievement_manager.setup();
    }

    //*************************************************************************
    public override void shutdown()
    {
        RESTfulServerCallManager.shutdown();

        // The call manager is shut down first and the manager after it; the load status is reset
        // so no result carries into the next test.
        m_achievement_manager.shutdown();
        m_achievement_manager = null;

        m_load_status = null;
    }

    //*************************************************************************
    #region Unit Test Methods

    [UnitTest.UnitTestMethod]
    public void test_load()
    {
        // Register for loading events.
        m_achievement_manager.on_loaded_event += on_achievement_manager_load_listener;

        // Should be ready to load but not setup.
        UnitTest.Assert.isTrue(m_achievement_manager.IsReadyToLoad);
        // A fresh manager reports ready to load but not set up until a reply has been handled.
        UnitTest.Assert.isFalse(m_achievement_manager.IsSetup);

        // Load up the achievements manager.
        m_achievement_manager.load();

        // Get get achievements call is the first one.
        RESTfulServerCallFake fake_call = RESTfulServerCallManager.FakeCallList.first();

        // Check type of call..
        UnitTest.Assert.isNotNull(fake_call);
        // The fake call list is read from its first entry, which this test treats as the most
        // recent call.
        UnitTest.Assert.isEqual((int)RESTfulActionType.AchievementsGetAchievements, (int)fake_call.ActionType);

        // Reply to an achievement call with no data.
        const string NO_DATA_JSON = @"{
    ""success"": true,
    ""data"": {},
    ""server_time"": ""2017-10-02T19:51:15+00:00""
  }";
        // A reply with an empty "data" object must report a failed load through the loaded event.
        Dictionary<string, object> no_data_dict = NO_DATA_JSON.dictionary_from_json();
        fake_call.reply(no_data_dict);

        // Check the data setup failed.
        UnitTest.Assert.isTrue(m_load_status.HasValue && !(bool)m_load_status);

        // Reset the status.
        m_load_status = null;

        /// Reply to an achievement call with data.
        m_achievement_manager.load();
        // The call is fetched again because load() sends a new request after the failed reply.
        fake_call = RESTfulServerCallManager.FakeCallList.first();
        Dictionary<string, object> achievements_dict = GET_ACHIEVEMNTS_GROUPED_JSON.dictionary_from_json();
        fake_call.reply(achievements_dict);

        // Check the data setup worked and manager is done.
        UnitTest.Assert.isTrue(m_load_status.HasValue && (bool)m_load_status);
        UnitTest.Assert.isTrue(m_achievement_manager.IsSetup);

        // Check the groups.
        UnitTest.Assert.isEqual(2, m_achievement_manager.AchievementGroups.Count);
        AchievementGroup group = m_achievement_manager.AchievementGroups.first();
        UnitTest.Assert.isEqual("achievement_1", group.GroupName);
        UnitTest.Assert.isEqual("Achievement 1", group.DisplayName);
        UnitTest.Assert.isEqual(1, group.GroupID);
        // Capacity is checked rather than Count, so this confirms the tier list was sized from
        // "levels" (3).
        UnitTest.Assert.isEqual(3, group.Tiers.Capacity);

        // De-register from loading events.
        m_achievement_manager.on_loaded_event -= on_achievement_manager_load_listener;
    }

    //*************************************************************************
    [UnitTest.UnitTestMethod]
    public void test_achievement_claim()
    {
        // Register for events.
        AchievementGroup.on_achievement_tier_complete_event += on_achievement_tier_completed_listener;
        AchievementGroup.on_achievement_tier_claimed_event += on_achievement_tier_claimed_listener;
        AchievementGroup.on_achievement_group_update_event += on_achievement_group_update_listener;

        // Load up the achievements manager.
        m_achievement_manager.load();

        // Get get achievements call is the first one.
        RESTfulServerCallFake fake_call = RESTfulServerCallManager.FakeCallList.first();

        // Reply to an achievement call with data.
        Dictionary<string, object> achievements_dict = GET_ACHIEVEMNTS_GROUPED_JSON.dictionary_from_json();
        fake_call.reply(achievements_dict);
        // The grouped reply holds only group headers, so the tiers for each group are supplied
        // from the mock lists.
        update_achievement_groups(achievements_dict);

        // Check that the update worked.
        UnitTest.Assert.isTrue(m_group_update_listener_called);
        // After the update with every tier at 0 of 1, the completed event must not have fired.
        UnitTest.Assert.isFalse(m_tier_completed_listener_called);

        // Check that the first group has 0 progress in tier 0 and is not yet completble.
        AchievementGroup group = m_achievement_manager.AchievementGroups.first();
        UnitTest.Assert.isEqual(0, group.TierCurrent);
        UnitTest.Assert.isEqual(0, group.TierProgress);
        UnitTest.Assert.isFalse(group.IsTierComplete);
        UnitTest.Assert.isFalse(group.IsTierClaimable);

        // Update the data to trigger a completion.
        group.update(ACHIEVEMENT_1_TIERS_1_COMPLETE);
        UnitTest.Assert.isTrue(m_tier_completed_listener_called);
        UnitTest.Assert.isEqual(1, group.TierProgress);
        UnitTest.Assert.isTrue(group.IsTierComplete);
        UnitTest.Assert.isTrue(group.IsTierClaimable);

        // Claim the completed achievement.
        group.claim();
        fake_call = RESTfulServerCallManager.FakeCallList.first();

        // Check the call type and data in particular the group ID.
        UnitTest.Assert.isNotNull(fake_call);
        UnitTest.Assert.isEqual((int)RESTfulActionType.AchievementsClaim, (int)fake_call.ActionType);
        UnitTest.Assert.isTrue(fake_call.Data.ContainsKey("group_id"));
        // The claim request must carry the numeric group id 1 from the grouped reply.
        UnitTest.Assert.isEqual(1, (int)fake_call.Data["group_id"]);

        // Reply.
        achievements_dict = CLAIM_JSON.dictionary_from_json();
        fake_call.reply(achievements_dict);

        // Check that the completion worked.
        UnitTest.Assert.isEqual(0, m_tier_claimed);
        UnitTest.Assert.isEqual(1, group.TierCurrent);
        UnitTest.Assert.isFalse(group.IsGroupComplete);
        UnitTest.Assert.isFalse(group.IsTierClaimable);

        // Trigger a completion of all tiers.
        group.update(ACHIEVEMENT_1_TIERS_3_COMPLETE);
        UnitTest.Assert.isEqual(2, group.TierCurrent);
        UnitTest.Assert.isTrue(group.IsTierClaimable);

        // Claim the completed achievement.
        group.claim();
        fake_call = RESTfulServerCallManager.FakeCallList.first();

        // Reply.
        fake_call.reply(achievements_dict);

        // Check that the completion worked.
        UnitTest.Assert.isEqual(2, m_tier_claimed);
        UnitTest.Assert.isEqual(3, group.TierCurrent);
        UnitTest.Assert.isTrue(group.IsGroupComplete);

        // De-register from events.
        AchievementGroup.on_achievement_tier_claimed_event -= on_achievement_tier_claimed_listener;
        AchievementGroup.on_achievement_group_update_event -= on_achievement_group_update_listener;
        AchievementGroup.on_achievement_tier_complete_event -= on_achievement_tier_completed_listener;
    }

    #endregion

    //*************************************************************************
    #region Test Implementation

    // Helper function to update achievement groups.
    private void update_achievement_groups(Dictionary<string, object> data)
    {
        // Strip to achievements data.
        data = data["data"] as Dictionary<string, object>;
        // Groups are matched to the mock tier lists by position, so the order of the reply and of
        // AchievementsIncomplete must line up.
        List<object> achievement_groups = data[AchievementManager.KEY_ACHIEVEMENTS] as List<object>;

        // Update all the groups.
        for (int group_index=0; group_index<achievement_groups.Count; group_index++)
        {
            AchievementGroup achievement_group = m_achievement_manager.AchievementGroups[group_index];
            // One list per group; the indexer throws if the reply holds more groups than the
            // manager built.
            achievement_group.update(AchievementsIncomplete[group_index]);
        }
    }

    #endregion

    #region Callbacks

    // Called when the achievement manager setup process is complete.
    private void on_achievement_manager_load_listener(IServerDataManager manager, bool success)
    {
        m_load_status = success;
    }

    // Called when an achievement tier has been claimed.
    private void on_achievement_tier_claimed_listener(AchievementGroup achievement_group, int tier)
    {
        m_tier_claimed = tier;
    }

    // Called when an achievement tier has been completed.
    private void on_achievement_tier_completed_listener(AchievementGroup achievement_group, int tier)
    {
        m_tier_completed_listener_called = true;
    }

    // Called when an achievement group has been updated.
    private void on_achievement_group_update_listener(AchievementGroup achievement_group)
    {
        m_group_update_listener_called = true;
    }

    #endregion

    //*************************************************************************
    #region Instance Data

    // Local mock achievements for making this test not rely on actually getting
    // data from the server.
    private class AchievementMock : AchievementBase
    {
        /// <summary>
        /// HasCompleted is not assigned here, so completion comes from how AchievementBase derives
        /// it from the amounts.
        /// </summary>
        public AchievementMock(string id,
                               string display_name,
                               string description,
                               float current,
                               float target,
                               bool claimed)
        {
            Identifier = id;
            DisplayName = display_name;
            Description = description;
            CurrentAmount = current;
            TargetAmount = target;
            HasClaimed = claimed;
            AdditionalData = "{\"reward\": \"{\"xp\":5,\"gems\":5}";
        }
    }

    // Mock response to the grouped achievements call.
    private const string GET_ACHIEVEMNTS_GROUPED_JSON = @"{
    ""success"": true,
    ""data"": {
        ""achievements"": [
            {
                ""name"": ""Achievement 1"",
                ""group_name"": ""achievement_1"",
                ""group_id"": ""1"",
                ""levels"": ""3"",
                ""reward"": ""{\""xp\"":5,\""gems\"":5}"",
                ""achievement_completed"": false
            },
            {
                ""name"": ""Achievement 2"",
                ""group_name"": ""achievement_2"",
                ""group_id"": ""2"",
                ""levels"": ""3"",
                ""reward"": ""{\""xp\"":5,\""gems\"":5}"",
                ""achievement_completed"": false
            }
        ]
    },
    ""server_time"": ""2017-10-02T19:51:15+00:00""
  }";

    // Achievement for achievement claim response additional data check.
    private const string CLAIM_JSON = @"{
    ""success"": true,
    ""data"": {
        ""leveling"": {
            ""level"": 1,
            ""xp"": 3,
            ""next_level_xp"": 20,
            ""incremental_xp"": 3,
            ""for_next_level_xp"": 20,
            ""tower_hp"": 15,
            ""level_up_data"": [
                
            ]
        },
        ""currencies"": {
            ""soft"": 232,
            ""gems"": 13
        },
        ""rewarded"": {
            ""xp"": 3,
            ""gems"": 3
        }
    },
    ""server_time"": ""2017-10-02T23:57:01+00:00""
  }";

    /// <summary>
    /// A new outer list is built on each read, but the inner tier lists are the same shared
    /// instances every time.
    /// </summary>
    private List<List<AchievementBase>> AchievementsIncomplete
    {
        get 
        {
            List<List<AchievementBase>> achievement_list = new List<List<AchievementBase>>();
            achievement_list.Add(ACHIEVEMENT_1_TIERS_INCOMPLETE);
            achievement_list.Add(ACHIEVEMENT_2_TIERS);

            return achievement_list;
        }
    }

    // Three achievements in an achievement group each unclaimed and incomplete.
    private readonly List<AchievementBase> ACHIEVEMENT_1_TIERS_INCOMPLETE = new List<AchievementBase>()
        {
            new AchievementMock("achievement_1_1", "Achievement 1", "Description 1-1", 0, 1, false),
            new AchievementMock("achievement_1_2", "Achievement 1", "Description 1-2", 0, 1, false),
            new AchievementMock("achievement_1_3", "Achievement 1", "Description 1-3", 0, 1, false),
        };

    // Three achievements in an achievement group but one of them is completed unclaimed.
    private readonly List<AchievementBase> ACHIEVEMENT_1_TIERS_1_COMPLETE = new List<AchievementBase>()
        {
            new AchievementMock("achievement_1_1", "Achievement 1", "Description 1-1", 1, 1, false),
            new AchievementMock("achievement_1_2", "Achievement 1", "Description 1-2", 0, 1, false),
            new AchievementMock("achievement_1_3", "Achievement 1", "Description 1-3", 0, 1, false),
        };

    // Three achievements in an achievement group all completed, the first two claimed but not the last.
    private readonly List<AchievementBase> ACHIEVEMENT_1_TIERS_3_COMPLETE = new List<AchievementBase>()
        {
            new AchievementMock("achievement_1_1", "Achievement 1", "Description 1-1", 1, 1, true),
            new AchievementMock("achievement_1_2", "Achievement 1", "Description 1-2", 1, 1, true),
            new AchievementMock("achievement_1_3", "Achievement 1", "Description 1-3", 1, 1, false),
        };

    // Will have three achievements in an achievement group all unclaimed and incomplete.
    private readonly List<AchievementBase> ACHIEVEMENT_2_TIERS = new List<AchievementBase>()
        {
            new AchievementMock("achievement_2_1", "Achievement 2", "Description 2-1", 0, 1, false),
            new AchievementMock("achievement_2_2", "Achievement 2", "Description 2-2", 0, 1, false),
            new AchievementMock("achievement_2_3", "Achievement 2", "Description 2-3", 0, 1, false),
        };

    // Achievement manager to unit test.
    private AchievementManager m_achievement_manager;

    // Status flag for manager being setup.
    private bool? m_load_status;

    /// <summary>
    /// Starts at -1 so that a claim of tier 0 can be told apart from no claim at all.
    /// </summary>
    private int m_tier_claimed = -1;

    private bool m_tier_completed_listener_called = false;
    private bool m_group_update_listener_called = false;

    #endregion
}
