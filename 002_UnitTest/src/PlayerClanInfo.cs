/*
 * Fills a player's clan id, icon name, name, role and tag from a server dictionary. The data is
 * rejected unless all five keys are present and each value reads as the expected type.
 */
using System.Collections;

#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

/// <summary>
/// PlayerProfile uses this for the optional clan section of a profile and updates one instance in
/// place across refreshes.
/// </summary>
public class PlayerClanInfo
{
    private const string KEY_CLAN_ID = "clan_id";
    private const string KEY_ICON = "icon";
    private const string KEY_NAME = "name";
    private const string KEY_ROLE = "clan_role";
    private const string KEY_TAG = "clan_tag";

    public int ClanID { get; private set; }
    public string IconName { get; private set; }
    public string Name { get; private set; }
    public string Role { get; private set; }
    public string Tag { get; private set; }

    /// <summary>
    /// Returns false at the first value that fails to read. Properties set before that point keep
    /// their new values, so a false result can leave the object partly updated.
    /// </summary>
    public bool apply_data(IDictionary data)
    {
        if (!DictHelper.contains_all_keys(data, KEY_CLAN_ID, KEY_ICON, KEY_NAME, KEY_ROLE, KEY_TAG))
        {
            return false;
        }

        int clan_id = 0;
        if (DictHelper.try_get_int(data, KEY_CLAN_ID, out clan_id, false))
        {
            this.ClanID = clan_id;
        }
        else
        {
            return false;
        }

        string icon_name = null;
        if (DictHelper.try_get_object<string>(data, KEY_ICON, out icon_name, false))
        {
            this.IconName = icon_name;
        }
        else
        {
            return false;
        }

        string name = null;
        if (DictHelper.try_get_object<string>(data, KEY_NAME, out name, false))
        {
            this.Name = name;
        }
        else
        {
            return false;
        }

        string role = null;
        if (DictHelper.try_get_object<string>(data, KEY_ROLE, out role, false))
        {
            this.Role = role;
        }
        else
        {
            return false;
        }

        string tag = null;
        if (DictHelper.try_get_object<string>(data, KEY_TAG, out tag, false))
        {
            this.Tag = tag;
        }
        else
        {
            return false;
        }

        return true;
    }
}
