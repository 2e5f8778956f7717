/*
 * Tests how ArenaManager loads arena data through a faked server call. setup starts
 * RESTfulServerCallManager, sets up the ArenaManager singleton and subscribes to its loaded event,
 * and shutdown undoes those steps in reverse order. Each test checks that the manager is ready but
 * not yet set up, then calls load. It takes the first queued call from FakeCallList and replies
 * with one of the JSON fixtures. It then checks the listener's recorded result and the parsed
 * arenas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitTestArenaManager : UnitTest.TestCase
{
    /// <summary>
    /// Valid fixture with two arenas. Arena 0 is unlocked, has a trophy range of -1 to -1 and four
    /// cards with values 1 to 4. Arena 1 is locked, covers 0 to 399 trophies and has two cards.
    /// </summary>
    private const string ARENA_INFO_JSON = @"{
    ""success"": true,
    ""data"": {
        ""max_time_per_request"": 28800,
        ""arenas"": [
            {
                ""info"": {
                    ""name"": ""Arena 0"",
                    ""arena_preview_resource_name"": ""Preview_0"",
                    ""arena_resource_name"": ""Arena_0"",
                    ""arena_id"": 0,
                    ""arena_state"": 1,
                    ""trophies_start"": -1,
                    ""trophies_end"": -1,
                    ""max_common_cards_per_request"": 0,
                    ""max_rare_cards_per_request"": 0,
                    ""max_common_cards_per_donation"": 0,
                    ""max_rare_cards_per_donation"": 0
                },
                ""loot"": {
                    ""daily_limit"": 10,
                    ""common"": 1,
                    ""rare"": 1,
                    ""epic"": 1,
                    ""legendary"": 0,
                    ""soft"": 18,
                    ""gems"": 2
                },
                ""locked"": false,
                ""cards"": {
                    ""U1015"": 1,
                    ""S1011"": 2,
                    ""U1029"": 3,
                    ""U1010"": 4
                }
            },
            {
                ""info"": {
                    ""name"": ""Arena 1"",
                    ""arena_preview_resource_name"": ""Preview_1"",
                    ""arena_resource_name"": ""Arena_1"",
                    ""arena_id"": 1,
                    ""arena_state"": 1,
                    ""trophies_start"": 0,
                    ""trophies_end"": 399,
                    ""max_common_cards_per_request"": 10,
                    ""max_rare_cards_per_request"": 1,
                    ""max_common_cards_per_donation"": 1,
                    ""max_rare_cards_per_donation"": 1
                },
                ""loot"": {
                    ""daily_limit"": 10,
                    ""common"": 1,
                    ""rare"": 1,
                    ""epic"": 1,
                    ""legendary"": 0,
                    ""soft"": 18,
                    ""gems"": 2
                },
                ""locked"": true,
                ""cards"": {
                    ""U1033"": 2,
                    ""U1040"": 2
                }
            }
        ]
    }
  }";

    /// <summary>
    /// Reports success but has an empty data object with no arenas list, and test_load_failure
    /// expects loading to fail on it.
    /// </summary>
    private const string ARENA_INFO_INVALID_JSON = @"{
    ""success"": true,
    ""data"": {},
    ""server_time"": ""2017-10-02T19:51:15+00:00""
  }";

    /// <summary>
    /// Stays null until the loaded event fires, so the tests can tell "never called" apart from a
    /// reported false.
    /// </summary>
    private bool? m_load_status = null;

    public override void setup()
    {
        // The tests later read the calls queued in RESTfulServerCallManager.FakeCallList.
        RESTfulServerCallManager.setup(true);

        MonoBehaviourSingleton<ArenaManager>.Instance.setup();
        // Subscribed after setup, and removed before shutdown, so the listener only ever sees
        // loads made during a test.
        MonoBehaviourSingleton<ArenaManager>.Instance.on_loaded_event += on_arena_manager_load_listener;
    }

    public override void shutdown()
    {
        // Unsubscribe before shutdown so a shutdown-time event cannot write into m_load_status.
        MonoBehaviourSingleton<ArenaManager>.Instance.on_loaded_event -= on_arena_manager_load_listener;
        MonoBehaviourSingleton<ArenaManager>.Instance.shutdown();
        RESTfulServerCallManager.shutdown();
    }

    [UnitTest.UnitTestMethod]
    public void test_load_failure()
    {
        var manager = MonoBehaviourSingleton<ArenaManager>.Instance;

        // A manager that is already set up would make the IsSetup checks after the reply
        // meaningless.
        UnitTest.Assert.isTrue(manager.IsReadyToLoad);
        UnitTest.Assert.isFalse(manager.IsSetup);

        // Reset so a result left by an earlier test is not mistaken for this load's result.
        m_load_status = null;

        manager.load();

        var server_call = RESTfulServerCallManager.FakeCallList.first();

        UnitTest.Assert.isNotNull(server_call);
        // The queued call must be the arena GET_DATA request, and not some other backend action.
        UnitTest.Assert.isEqual((int)BACKEND.ARENA.GET_DATA, (int)server_call.ActionType);

        var server_response = MiniJsonExtensions.dictionary_from_json(ARENA_INFO_INVALID_JSON);
        // The assertions follow at once, so the reply is expected to be handled within this call.
        server_call.reply(server_response);

        UnitTest.Assert.isFalse(manager.IsSetup);
        // Requires the event to have fired with false, not merely to have been skipped.
        UnitTest.Assert.isTrue(m_load_status.HasValue && !m_load_status.Value);
    }

    [UnitTest.UnitTestMethod]
    public void test_load_success()
    {
        var manager = MonoBehaviourSingleton<ArenaManager>.Instance;

        UnitTest.Assert.isTrue(manager.IsReadyToLoad);
        UnitTest.Assert.isFalse(manager.IsSetup);

        m_load_status = null;

        manager.load();

        var server_call = RESTfulServerCallManager.FakeCallList.first();
        var server_response = MiniJsonExtensions.dictionary_from_json(ARENA_INFO_JSON);
        server_call.reply(server_response);

        UnitTest.Assert.isTrue(manager.IsSetup);
        UnitTest.Assert.isTrue(m_load_status.HasValue && m_load_status.Value);

        UnitTest.Assert.isEqual(2, manager.Arenas.Count);

        Arena arena_0 = manager.Arenas[0];
        UnitTest.Assert.isNotNull(arena_0);
        UnitTest.Assert.isEqual(0, arena_0.ID);
        UnitTest.Assert.isFalse(arena_0.Locked);
        UnitTest.Assert.isEqual("Arena 0", arena_0.Name);
        // Expected paths prefix the raw names: "Preview_0" becomes "UI/Widgets/Arenas/Preview_0"
        // and "Arena_0" becomes "WorldObjects/Arenas/Arena_0".
        UnitTest.Assert.isEqual("UI/Widgets/Arenas/Preview_0", arena_0.ArenaPreviewResourcePath);
        UnitTest.Assert.isEqual("WorldObjects/Arenas/Arena_0", arena_0.ArenaResourcePath);
        // For arena 0 the locked-card text is built from the arena name, while arena 1 below
        // expects a level-based key with 1.
        UnitTest.Assert.isEqual(Localization.Format("DESCRIPTION_CARD_LOCKED_NAME", "Arena 0"), arena_0.DescriptionCardLocked);
        // Arena 0 expects its name as the display level, but arena 1 expects the
        // PHRASE_ARENA_COUNT format.
        UnitTest.Assert.isEqual("Arena 0", arena_0.DisplayArenaLevel);
        UnitTest.Assert.isEqual(-1, arena_0.TrophyRangeEnd);
        UnitTest.Assert.isEqual(-1, arena_0.TrophyRangeStart);

        Dictionary<string, CardLockState> cards_in_arena_0 = arena_0.ArenaCards;
        UnitTest.Assert.isEqual(4, cards_in_arena_0.Count);
        UnitTest.Assert.isTrue(arena_0.ArenaCards.ContainsKey("U1015"));
        // The fixture values map in order: 1 to LOCKED, 2 to LOCKED_AND_UNSEEN, 3 to
        // UNLOCKED_BUT_UNSEEN and 4 to UNLOCKED.
        UnitTest.Assert.isEqual((int)CardLockState.LOCKED, (int)cards_in_arena_0["U1015"]);
        UnitTest.Assert.isTrue(cards_in_arena_0.ContainsKey("S1011"));
        UnitTest.Assert.isEqual((int)CardLockState.LOCKED_AND_UNSEEN, (int)cards_in_arena_0["S1011"]);
        UnitTest.Assert.isTrue(cards_in_arena_0.ContainsKey("U1029"));
        UnitTest.Assert.isEqual((int)CardLockState.UNLOCKED_BUT_UNSEEN, (int)cards_in_arena_0["U1029"]);
        UnitTest.Assert.isTrue(cards_in_arena_0.ContainsKey("U1010"));
        UnitTest.Assert.isEqual((int)CardLockState.UNLOCKED, (int)cards_in_arena_0["U1010"]);

        // Arena 1's two cards are not checked, only its info fields.
        Arena arena_1 = manager.Arenas[1];
        UnitTest.Assert.isNotNull(arena_1);
        UnitTest.Assert.isEqual(1, arena_1.ID);
        UnitTest.Assert.isTrue(arena_1.Locked);
        UnitTest.Assert.isEqual("Arena 1", arena_1.Name);
        UnitTest.Assert.isEqual("UI/Widgets/Arenas/Preview_1", arena_1.ArenaPreviewResourcePath);
        UnitTest.Assert.isEqual("WorldObjects/Arenas/Arena_1", arena_1.ArenaResourcePath);
        UnitTest.Assert.isEqual(Localization.Format("DESCRIPTION_CARD_LOCKED_LEVEL", 1), arena_1.DescriptionCardLocked);
        UnitTest.Assert.isEqual(Localization.Format("PHRASE_ARENA_COUNT", 1), arena_1.DisplayArenaLevel);
        UnitTest.Assert.isEqual(399, arena_1.TrophyRangeEnd);
        UnitTest.Assert.isEqual(0, arena_1.TrophyRangeStart);
    }

    /// <summary>
    /// Handler for ArenaManager's loaded event. The manager argument is ignored.
    /// </summary>
    void on_arena_manager_load_listener(IServerDataManager manager, bool success)
    {
        m_load_status = success;
    }
}
