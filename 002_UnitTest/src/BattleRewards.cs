/*
 * Builds a battle reward record from a dictionary payload read under fixed string keys. The static
 * create method reads each field through DictHelper, keeps the first chest entry that accepts its
 * data, forwards any quest data to the ChestManager singleton as a side effect, and fills the
 * object through an initializer. The setters are private, so only create assigns these values.
 */
using System.Collections;

public class BattleRewards
{
    private const string KEY_ARENA_INFO = "arena_info";
    private const string KEY_BATTLE_RESULTS = "battleResults";
    private const string KEY_CHEST = "chest";
    private const string KEY_LOOT = "loot";
    private const string KEY_ID = "id";
    private const string KEY_OPPONENT_NAME = "opponentName";
    private const string KEY_OPPONENT_TOWER_HEALTH = "opponentTowerHealth";
    private const string KEY_OPPONENT_TOWER_HEALTH_START = "opponentTowerHealthStart";
    private const string KEY_QUEST = "quest";
    private const string KEY_TOWER_HEALTH = "towerHealth";
    private const string KEY_TOWER_HEALTH_START = "towerHealthStart";
    private const string KEY_TROPHIES = "trophies";

    public int ArenaID { get; private set; }
    public string BattleToken { get; private set; }
    public ChestRanked Chest { get; private set; }
    public string OpponentName { get; private set; }
    public BattleResult Result { get; private set; }
    public int TowerHealthEnemyEnd { get; private set; }
    public int TowerHealthEnemyStart { get; private set; }
    public int TowerHealthLocalEnd { get; private set; }
    public int TowerHealthLocalStart { get; private set; }
    public int Trophies { get; private set; }

    /// <summary>
    /// Returns null for a null or empty token before data is read. Otherwise it always returns an
    /// instance, with whatever values the lookups produced for missing keys.
    /// </summary>
    public static BattleRewards create(string battle_token, IDictionary data)
    {
        if (string.IsNullOrEmpty(battle_token))
            return null;

        int trophies = 0;

        DictHelper.try_get_int(data, KEY_TROPHIES, out trophies, false);

        BattleResult result = BattleResult.Invalid;

        // An out argument is always assigned by the callee, so the initializer above is
        // overwritten. Resetting to Invalid on a false return keeps a failed lookup from leaving
        // whatever value the helper wrote.
        if (!DictHelper.try_get_enum<BattleResult>(data, KEY_BATTLE_RESULTS, out result, false))
            result = BattleResult.Invalid;

        string opponentName = null;

        DictHelper.try_get_object<string>(data, KEY_OPPONENT_NAME, out opponentName, false);

        int opponentTowerHealthEnd = 0;
        int opponentTowerHealthStart = 0;
        int playerTowerHealthEnd = 0;
        int playerTowerHealthStart = 0;

        DictHelper.try_get_int(data, KEY_OPPONENT_TOWER_HEALTH, out opponentTowerHealthEnd, false);
        DictHelper.try_get_int(data, KEY_OPPONENT_TOWER_HEALTH_START, out opponentTowerHealthStart, false);
        DictHelper.try_get_int(data, KEY_TOWER_HEALTH, out playerTowerHealthEnd, false);
        DictHelper.try_get_int(data, KEY_TOWER_HEALTH_START, out playerTowerHealthStart, false);

        ChestRanked chestRanked = null;
        IList chest = null;

        // Keeps the first entry whose apply_data returns true. For example, entries [rejected,
        // accepted, accepted] yield the second one. Entries that aren't dictionaries reach
        // apply_data as null. An empty list, or a list with no accepted entry, leaves Chest null.
        if (DictHelper.try_get_object<IList>(data, KEY_CHEST, out chest, false))
        {
            for (int i = 0; i < chest.Count; i++)
            {
                chestRanked = new ChestRanked();

                if (chestRanked.apply_data(chest[i] as IDictionary))
                    break;

                // Drops the rejected instance so a failed final entry isn't returned as the chest.
                chestRanked = null;
            }
        }

        // Quest data isn't stored on the result but is passed to the ChestManager singleton while
        // parsing. A value that isn't a dictionary is passed as null.
        if (data.Contains(KEY_QUEST))
            MonoBehaviourSingleton<ChestManager>.Instance.update_quest(data[KEY_QUEST] as IDictionary);

        // -1 remains only when arena_info is absent. Once the nested lookup runs, its out argument
        // replaces it.
        int arena_id = -1;
        IDictionary arena_info = null;

        if (DictHelper.try_get_object<IDictionary>(data, KEY_ARENA_INFO, out arena_info, false))
        {
            DictHelper.try_get_int(arena_info, KEY_ID, out arena_id, true);
        }

        return new BattleRewards()
        {
            ArenaID = arena_id,
            BattleToken = battle_token,
            Chest = chestRanked,
            OpponentName = opponentName,
            Result = result,
            TowerHealthEnemyEnd = opponentTowerHealthEnd,
            TowerHealthEnemyStart = opponentTowerHealthStart,
            TowerHealthLocalEnd = playerTowerHealthEnd,
            TowerHealthLocalStart = playerTowerHealthStart,
            Trophies = trophies
        };
    }
}
