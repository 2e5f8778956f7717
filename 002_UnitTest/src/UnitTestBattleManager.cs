/*
 * Tests BattleManager by capturing its server requests as fake calls instead of sending them.
 * setup builds a fresh manager and subscribes this test's listeners to BattleManager's static
 * events, and shutdown removes them. Each test starts a manager action, takes the pending call
 * from RESTfulServerCallManager.FakeCallList, and checks its action type and data. It then replies
 * with canned JSON and asserts on the manager's state and on the values the listeners stored in
 * the private fields.
 */
using System;
using System.Collections.Generic;
using UnitTest;

public class UnitTestBattleManager : TestCase
{
    /// <summary>
    /// Failure reply that the match-making test uses to show this code does not end match making:
    /// no result is reported, and a new MatchMakingRequest is queued instead.
    /// </summary>
    private const string OPPONENT_CANCELLED_JSON = @"{
    ""success"": false,
    ""code"": 1004,
    ""errorstr"": ""Error""
  }";

    /// <summary>
    /// Status reply whose data.rewards is keyed by battle token, so test_load can fetch and consume
    /// the entry for "battle_token_1".
    /// </summary>
    private const string BATTLE_STATUS_JSON = @"{
    ""success"": true,
    ""data"": {
        ""rewards"": {
            ""battle_token_1"": {
                ""ranking"": {
                    ""battles_won"": 1,
                    ""battles_lost"": 2,
                    ""battles_tied"": 0,
                    ""trophies"": 30,
                    ""max_arena_min_trophies"": 0,
                    ""current_arena_min_trophies"": 0,
                    ""trueSkill"": 116,
                    ""winStreak"": -1,
                    ""winStreakLastReset"": 1508776786,
                    ""chest_won"": 0,
                    ""consecutive_wins"": 1
                },
                ""arena_changed"": true,
                ""arena_info"": {
                    ""id"": 1,
                    ""name"": ""Backyard Cottage"",
                    ""arena_preview_resource_name"": ""WidgetArenaBackyardCottagePreview"",
                    ""arena_resource_name"": ""ArenaBackyardCottage"",
                    ""arena_id"": 1,
                    ""arena_state"": 1,
                    ""trophies_start"": 0,
                    ""trophies_end"": 399,
                    ""max_common_cards_per_request"": 10,
                    ""max_rare_cards_per_request"": 1,
                    ""max_common_cards_per_donation"": 1,
                    ""max_rare_cards_per_donation"": 1
                },
                ""trophies"": 30,
                ""opponentName"": ""Player 2"",
                ""battleResults"": 1,
                ""towerHealth"": 34,
                ""towerHealthStart"": 34,
                ""opponentTowerHealth"": 28,
                ""opponentTowerHealthStart"": 28,
                ""chest"": []
            }
        }
    },
  }";

    /// <summary>
    /// History reply with two entries whose ids are strings "2" then "1". test_battle_history
    /// expects BattleInfo IDs 2 and 1 in that order, so the strings become numbers and the server's
    /// order is kept.
    /// </summary>
    private const string BATTLE_HISTORY_JSON = @"{
    ""success"": true,
    ""data"": {
        ""history"": [
            {
                ""id"": ""2"",
                ""battle_token"": ""battle_token_2"",
                ""arena_id"": null,
                ""matched_rule"": ""0"",
                ""debug_used"": ""0"",
                ""result"": ""1"",
                ""tower"": ""34"",
                ""player_name"": ""Player1#TEST1"",
                ""oplayer_level"": ""3"",
                ""clan_name"": """",
                ""clan_icon_id"": ""0"",
                ""trophies"": ""0"",
                ""cards"": ""[]"",
                ""opponent_name"": ""Player2#TEST2"",
                ""opponent_level"": ""1"",
                ""opponent_tower"": ""28"",
                ""opponent_clan_name"": """",
                ""opponent_clan_icon_id"": ""0"",
                ""opponent_trophies"": ""0"",
                ""battle_trophies"": ""30"",
                ""opponent_cards"": ""[]"",
                ""battle_ended"": ""1508272167"",
                ""battle_type"": ""rank"",
                ""replay_data"": """",
                ""true_skill"": ""100.000000000000"",
                ""win_streak"": ""-2""
            },
            {
                ""id"": ""1"",
                ""battle_token"": ""battle_token_1"",
                ""arena_id"": null,
                ""matched_rule"": ""0"",
                ""debug_used"": ""1"",
                ""result"": ""0"",
                ""tower"": ""28"",
                ""player_name"": ""Player1#TEST1"",
                ""oplayer_level"": ""1"",
                ""clan_name"": """",
                ""clan_icon_id"": ""0"",
                ""trophies"": ""0"",
                ""cards"": ""[]"",
                ""opponent_name"": ""Player2#TEST2"",
                ""opponent_level"": ""3"",
                ""opponent_tower"": ""32"",
                ""opponent_clan_name"": ""qwer"",
                ""opponent_clan_icon_id"": ""0"",
                ""opponent_trophies"": ""30"",
                ""battle_trophies"": ""0"",
                ""opponent_cards"": ""[]"",
                ""battle_ended"": ""1508180266"",
                ""battle_type"": ""rank"",
                ""replay_data"": """",
                ""true_skill"": ""100.000000000000"",
                ""win_streak"": ""-1""
            }
        ]
    },
  }";

    public UnitTestBattleManager() { }

    #region BattleAction

    public override void setup()
    {
        //NOTE:把Server call设为true是为了SERVER逻辑不被fake
        RESTfulServerCallManager.setup(true);
        m_battle_manager = new BattleManager();
        m_battle_manager.setup();
        // The events are static, so each handler keeps this test instance referenced until
        // shutdown removes it.
        BattleManager.on_match_making_begin_event += on_match_making_begin_listener;
        BattleManager.on_match_making_end_event += on_match_making_end_listener;
        BattleManager.on_tutorial_server_connect_event += on_tutorial_server_connect_listener;
        BattleManager.on_tutorial_server_connect_failed_event += on_tutorial_server_connect_failed_listener;
    }

    public override void shutdown()
    {
        // Shutting the manager down before the call manager follows the reverse of the setup
        // order.
        m_battle_manager.shutdown();
        m_battle_manager = null;
        RESTfulServerCallManager.shutdown();
        // Without these removals, each later setup would add another handler, and a single event
        // would run every stale listener.
        BattleManager.on_match_making_begin_event -= on_match_making_begin_listener;
        BattleManager.on_match_making_end_event -= on_match_making_end_listener;
        BattleManager.on_tutorial_server_connect_event -= on_tutorial_server_connect_listener;
        BattleManager.on_tutorial_server_connect_failed_event -= on_tutorial_server_connect_failed_listener;
    }

    [UnitTestMethod]
    public void test_load()
    {
        // Only the per-instance loaded event is hooked here; the manager is dropped in shutdown,
        // so no removal is needed.
        m_battle_manager.on_loaded_event += on_battle_manager_load_listener;
        Assert.isTrue(m_battle_manager.IsReadyToLoad);
        Assert.isFalse(m_battle_manager.IsSetup);
        // load only queues a BattleGetStatus call; IsSetup and the loaded event wait for the reply
        // below.
        m_battle_manager.load();
        RESTfulServerCallFake call = RESTfulServerCallManager.FakeCallList.first();
        Assert.isEqual(RESTfulActionType.BattleGetStatus, call.ActionType);
        var json = BATTLE_STATUS_JSON.dictionary_from_json();
        call.reply(json);
        Assert.isTrue(m_battle_manager.IsSetup);
        // m_load_status is nullable, so HasValue separates "event never fired" from "fired with
        // false".
        Assert.isTrue(m_load_status.HasValue && m_load_status.Value);

        const string battle_token = "battle_token_1";
        var rewards = m_battle_manager.get_rewards(battle_token);
        Assert.isNotNull(rewards);
        Assert.isEqual(battle_token, rewards.BattleToken);
        // After consuming, the token no longer resolves, which shows each reward can be taken only
        // once.
        m_battle_manager.consume_rewards(battle_token);
        Assert.isNull(m_battle_manager.get_rewards(battle_token));
    }

    [UnitTestMethod]
    public void test_battle_history()
    {
        // The listener receives the parsed list, or null, once the queued ActivityGetBattleHistory
        // call gets its reply.
        m_battle_manager.get_battle_history(on_battle_history_listener);
        RESTfulServerCallFake call = RESTfulServerCallManager.FakeCallList.first();
        Assert.isEqual(RESTfulActionType.ActivityGetBattleHistory, call.ActionType);

        // A reply without history hands back null.
        m_battle_info = new List<BattleInfo>();
        call.reply(@"{
    ""success"": true,
    ""data"": {},
    ""server_time"": ""2017-10-02T19:51:15+00:00""
  }".dictionary_from_json());
        // m_battle_info was set to an empty list just before the reply, so null here proves the
        // listener ran and passed null, rather than never running.
        Assert.isNull(m_battle_info);

        m_battle_manager.get_battle_history(on_battle_history_listener);
        // first() is expected to give the newly queued history request after the earlier one has
        // had its reply.
        call = RESTfulServerCallManager.FakeCallList.first();
        call.reply(BATTLE_HISTORY_JSON.dictionary_from_json());
        Assert.isNotNull(m_battle_info);
        Assert.isEqual(2, m_battle_info.Count);
        Assert.isEqual(2, m_battle_info[0].ID);
        Assert.isEqual(1, m_battle_info[1].ID);
    }

    [UnitTestMethod]
    public void test_connect_to_tutorial_battle()
    {
        const string tutorial_id = "tutorial_test";
        // The connect event fires with the id as soon as the request is queued, before any reply
        // arrives, as the next assert shows.
        m_battle_manager.connect_to_tutorial_battle(tutorial_id);
        Assert.isEqual(tutorial_id, m_tutorial_id);
        RESTfulServerCallFake call = RESTfulServerCallManager.FakeCallList.first();
        Assert.isEqual(RESTfulActionType.FtueGetTutorialServer, call.ActionType);
        Assert.isEqual(tutorial_id, call.Data["tutorial_battle"]);
        // A successful reply whose data is empty still counts as a failed connection, so only the
        // failed event is expected.
        call.reply(@"{
    ""success"": true,
    ""data"": {},
    ""server_time"": ""2017-10-02T19:51:15+00:00""
  }".dictionary_from_json());
        Assert.isTrue(m_tutorial_connect_failed_listener_called);
    }

    [UnitTestMethod]
    public void test_match_making()
    {
        Assert.isFalse(m_battle_manager.IsMatchMaking);
        Assert.isFalse(m_battle_manager.IsInBattle);
        // These fields are reset by hand so that the asserts below see only what this find_battle
        // call causes.
        m_match_making_begin_listener_called = false;
        m_match_making_result = null;
        // With these arguments, the request data must not contain a "token" key, as asserted
        // below.
        m_battle_manager.find_battle(null, false, -1, null, false);
        Assert.isTrue(m_match_making_begin_listener_called);
        // The begin event fires at once, but the end result stays null until a reply arrives.
        Assert.isNull(m_match_making_result);
        Assert.isTrue(m_battle_manager.IsMatchMaking);
        RESTfulServerCallFake call = RESTfulServerCallManager.FakeCallList.first();
        Assert.isEqual(RESTfulActionType.MatchMakingRequest, call.ActionType);
        Assert.isFalse(call.Data.ContainsKey("token"));

        // A failure with a plain error code ends match making with MatchMakingResult.Error.
        call.reply(@"{
    ""success"": false,
    ""code"": 1,
    ""errorstr"": ""Error""
  }".dictionary_from_json());
        Assert.isEqual(MatchMakingResult.Error, m_match_making_result);

        // Test cancel while matching on clientside.
        m_match_making_result = null;
        m_battle_manager.find_battle(null, false, -1, null, false);
        call = RESTfulServerCallManager.FakeCallList.first();
        // After this reply, no result is recorded, and first() now returns a fresh
        // MatchMakingRequest, so matching continues.
        call.reply(OPPONENT_CANCELLED_JSON.dictionary_from_json());
        Assert.isNull(m_match_making_result);
        call = RESTfulServerCallManager.FakeCallList.first();
        Assert.isEqual(RESTfulActionType.MatchMakingRequest, call.ActionType);
        // Cancelling ends match making on the client at once and reports Cancelled without waiting
        // for the server.
        m_battle_manager.cancel_match_making();
        Assert.isFalse(m_battle_manager.IsMatchMaking);
        Assert.isEqual(MatchMakingResult.Cancelled, m_match_making_result);
        Assert.isFalse(m_battle_manager.IsMatchMaking);
        // Reply is just dummy.
        m_match_making_result = null;
        // This reply goes to the request that was still pending. Because match making was already
        // cancelled, it must not raise a second end event.
        call.reply(@"{
    ""success"": true,
    ""data"": {},
    ""server_time"": ""2017-10-02T19:51:15+00:00""
  }".dictionary_from_json());
        Assert.isNull(m_match_making_result);
        // The cancel request waits in the queue behind the pending request and is sent once that
        // request has its reply, so it is read with last().
        RESTfulServerCallFake cancel_call = RESTfulServerCallManager.FakeCallList.last();
        Assert.isEqual(RESTfulActionType.MatchMakingCancel, cancel_call.ActionType);
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Stores whatever the manager passes, including null, so the tests can tell the two history
    /// outcomes apart.
    /// </summary>
    void on_battle_history_listener(List<BattleInfo> battle_info)
    {
        m_battle_info = battle_info;
    }

    void on_battle_manager_load_listener(IServerDataManager manager, bool success)
    {
        // Only the success flag is kept; the manager argument is ignored.
        m_load_status = success;
    }

    void on_match_making_begin_listener()
    {
        m_match_making_begin_listener_called = true;
    }

    void on_match_making_end_listener(MatchMakingResult result)
    {
        // Overwrites the result each time, so the tests null it out before each step they check.
        m_match_making_result = result;
    }

    void on_tutorial_server_connect_listener(string tutorial_id)
    {
        m_tutorial_id = tutorial_id;
    }

    void on_tutorial_server_connect_failed_listener()
    {
        m_tutorial_connect_failed_listener_called = true;
    }

    #endregion

    #region Private

    private List<BattleInfo> m_battle_info;
    private BattleManager m_battle_manager;
    /// <summary>
    /// Nullable so that a load event that never fired can be told apart from a failed load.
    /// </summary>
    private bool? m_load_status;
    private bool m_match_making_begin_listener_called;
    /// <summary>
    /// Nullable for the same reason: null means the end event has not fired since the last reset.
    /// </summary>
    private MatchMakingResult? m_match_making_result;
    private string m_tutorial_id;
    private bool m_tutorial_connect_failed_listener_called;

    #endregion
}
