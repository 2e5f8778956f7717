/*
 * Tests UnitManager against two units decoded from inline JSON. The shared setup builds a fresh
 * manager and applies UNIT_1_JSON before every test, and shutdown discards it afterward. The tests
 * check lookup by id, move validation and attack validation.
 */
using System.Collections;
using UnitTest;

/*
 Unit Tests for UnitManager
 */
public class UnitTestUnitManager : UnitTest.TestCase {
    // JSON string to setup unit 1.
    private const string UNIT_1_JSON = @"{
    ""id"": 1,
    ""name"": ""Imp"",
    ""base_id"": ""U1001"",
    ""card_level"": 1,
    ""effects"": [],
    ""owner_id"": ""player1"",
    ""position"": {""x"": 2, ""y"": 2},
    ""hp"": 4,
    ""max_hp"": 4,
    ""attack_damage"": {
      ""values"": {""1"": 0, ""all"": 0},
      ""value_bonus"": 0
    },
    ""attack_range"": 1,
    ""orig_attack_range"": 1,
    ""attack_count"": 1,
    ""orig_attack_count"": 1,
    ""move_range"": 0,
    ""orig_move_range"": 0,
    ""move_count"": 1,
    ""orig_move_count"": 1,
    ""is_attack_enabled"": true,
    ""is_move_enabled"": true,
    ""unit_type"": 2,
    ""valid_move_positions"": [{""x"": 3, ""y"": 2}],
    ""valid_attack_positions"": [{""x"": 1, ""y"": 2}],
    ""goal_move_to_position"": {""x"": -1, ""y"": -1}
  }";

    // Tower attack target.
    private const string UNIT_2_JSON = @"{
    ""id"": 2,
    ""name"": ""Tower"",
    ""base_id"": ""U9999_L1"",
    ""card_level"": 1,
    ""effects"": [],
    ""owner_id"": ""player2"",
    ""position"": {""x"": 1, ""y"": 2},
    ""hp"": 25,
    ""max_hp"": 25,
    ""attack_damage"": {
      ""values"": {""1"": 0, ""all"": 0},
      ""value_bonus"": 0
    },
    ""attack_range"": -1,
    ""orig_attack_range"": -1,
    ""attack_count"": 1,
    ""orig_attack_count"": 1,
    ""move_range"": 0,
    ""orig_move_range"": 0,
    ""move_count"": 1,
    ""orig_move_count"": 1,
    ""is_attack_enabled"": true,
    ""is_move_enabled"": true,
    ""unit_type"": 3,
    ""valid_move_positions"": [],
    ""valid_attack_positions"": [],
    ""goal_move_to_position"": {""x"": -1, ""y"": -1}
  }";

    // Setup, called before every test method.
    public override void setup() {
        this.m_unit_manager = new UnitManager();
        // setup creates the SpawnedUnits and PreviewUnits dictionaries and subscribes to the
        // static Battle and UnitActionBase events, so it must run before apply_unit_data.
        this.m_unit_manager.setup();

        Hashtable unit_data = JSONUtility.decode_json(UNIT_1_JSON, false) as Hashtable;
        // With a null battle, apply_unit_data creates the unit because id 1 is not yet in
        // SpawnedUnits and its hp of 4 is above zero. It spawns the unit straight away only if its
        // type is Tower.
        this.m_unit = this.m_unit_manager.apply_unit_data(unit_data, null);
    }

    // Shutdown, called after every test method.
    public override void shutdown() {
        // This unsubscribes the static event handlers. Without it, the manager from each earlier
        // test would stay subscribed and keep reacting to battle events.
        this.m_unit_manager.shutdown();
        this.m_unit_manager = null;
    }

    // Checks that managed contains the unit.
    [UnitTestMethod]
    public void test_contains_unit() {
        // Validate test object.
        Assert.isNotNull(this.m_unit);

        // Validate.
        Assert.isEqual(this.m_unit, this.m_unit_manager.get_unit(1));
    }

    // Checks that a unit is a valid move position.
    [UnitTestMethod]
    public void test_valid_move_positions() {
        // (3, 2) is the only entry in the unit's valid_move_positions, and (0, 0) is not listed
        // there.
        Assert.isTrue(this.m_unit.is_valid_move(new IntVector2(3, 2)));
        Assert.isFalse(this.m_unit.is_valid_move(new IntVector2(0, 0)));
    }

    // Checks that a unit can attack another unit.
    [UnitTestMethod]
    public void test_valid_attack() {
        Hashtable unit_data = JSONUtility.decode_json(UNIT_2_JSON, false) as Hashtable;
        // Applying id 2 adds a second entry to SpawnedUnits beside unit 1, because its hp of 25
        // passes the new-unit check.
        UnitBase tower = this.m_unit_manager.apply_unit_data(unit_data, null);

        Assert.isFalse(this.m_unit.is_valid_attack(null));
        // The tower sits at (1, 2), which is the single entry in unit 1's valid_attack_positions,
        // and it has a different owner_id.
        Assert.isTrue(this.m_unit.is_valid_attack(tower));
    }

    // Unit manager we're testing.
    private UnitManager m_unit_manager;

    // Unit to test with.
    private UnitBase m_unit;
}
