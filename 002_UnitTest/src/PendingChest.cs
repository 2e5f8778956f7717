/*
 * Builds a pending chest from a server id and a data dictionary. It returns null when the id is
 * empty or the type string is empty, not a string, or not a known chest type.
 */
using System.Collections;
using System.Collections.Generic;

public class PendingChest : PendingItemBase {
    private const string KEY_BATTLE_TOKEN = "battle_token";
    private const string KEY_TYPE = "type";
    /// <summary>
    /// Only the server type "quest" maps, so any other type makes create return null.
    /// </summary>
    private static readonly Dictionary<string, ChestType> s_chest_types = new Dictionary<string, ChestType>() {
        { "quest", ChestType.Quest }
    };

    public string BattleToken { get; private set; }
    public ChestType ChestType { get; private set; }

    public static PendingChest create(string id, IDictionary data) {
        if (string.IsNullOrEmpty(id)) {
            return null;
        }

        string chest_type = data[KEY_TYPE] as string;
        ChestType type = ChestType.Invalid;
        if (string.IsNullOrEmpty(chest_type) || !s_chest_types.TryGetValue(chest_type, out type)) {
            return null;
        }

        PendingChest chest = new PendingChest();
        chest.ID = id;
        chest.ChestType = type;
        // A missing or non-string battle token is stored as null, not rejected.
        chest.BattleToken = data[KEY_BATTLE_TOKEN] as string;

        return chest;
    }
}
