/*
 * Builds a pending currency grant from a server id and a data dictionary. It returns null if the
 * id is empty, either key is absent, or the amount or type cannot be read.
 */
using System.Collections;

public class PendingCurrency : PendingItemBase {
    private const string KEY_AMOUNT = "amount";
    private const string KEY_TYPE = "type";

    public int Amount { get; private set; }
    public PlayerResourceType Type { get; private set; }

    public static PendingCurrency create(string id, IDictionary data) {
        if (string.IsNullOrEmpty(id)) {
            return null;
        }

        if (!DictHelper.contains_all_keys(data, KEY_AMOUNT, KEY_TYPE)) {
            return null;
        }

        int amount = 0;
        if (!DictHelper.try_get_int(data, KEY_AMOUNT, out amount, true)) {
            return null;
        }

        string type = data[KEY_TYPE] as string;
        // The output of try_get_object replaces the value from the cast on the line above.
        if (!DictHelper.try_get_object(data, KEY_TYPE, out type, true)) {
            return null;
        }

        // The server type id is mapped to a resource type here, and the result is stored without a
        // further check.
        PlayerResourceType resource_type = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_player_resource_type_from_server_id(type);

        PendingCurrency currency = new PendingCurrency();
        currency.ID = id;
        currency.Amount = amount;
        currency.Type = resource_type;

        return currency;
    }
}
