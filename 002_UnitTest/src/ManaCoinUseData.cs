/*
 * Pairs a heal event with a player ID and mana figures read from a separate dictionary. Without
 * that dictionary or a player_id entry, only HealAction is set, and mana values that fail to parse
 * stay 0.
 */
using System.Collections;

//Generic data, expects healaction data.
public class ManaCoinUseData
{
    //// Position data.
    private const string KEY_GAINED_MANA = "gained_mana"; //NUM

    //Extra mana.
    private const string KEY_MANA_AFTER = "mana_after"; // NUM
    private const string KEY_PLAYER_ID = "player_id";

    public BattleEventHeal HealAction;

    public string PlayerID;
    public int ManaBonus;
    public int ManaAfter;

    public ManaCoinUseData(BattleEventHeal heal_action, IDictionary data)
    {
        HealAction = heal_action;

        if (data == null ||
            !data.Contains(KEY_PLAYER_ID))
        {
            return;
        }

        // The as cast yields null when the player_id value is not a string.
        PlayerID = data[KEY_PLAYER_ID] as string;

        var mana_after = 0;

        if (DictHelper.try_get_int(data, KEY_MANA_AFTER, out mana_after, true))
        {
            ManaAfter = mana_after;
        }

        var mana_bonus = 0;

        if (DictHelper.try_get_int(data, KEY_GAINED_MANA,
            out mana_bonus, true))
        {
            ManaBonus = mana_bonus;
        }
    }
}
