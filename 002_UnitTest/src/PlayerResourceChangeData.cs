using System;
using System.Collections;
using UnityEngine;


/*==============================================================================
This is a wrapper around simply holding the change in a player resource. We
want to use this over ints since it actually holds the type of resource this is
talking about.

This has a lot of helper functions for dealing with resources as well.
==============================================================================*/

[Serializable]
public class PlayerResourceChangeData
{
    const string KEY_TYPE       = "type";
    const string KEY_AMOUNT     = "amount";

    [SerializeField] int m_change_amount;
    [SerializeField] PlayerResourceType m_type = PlayerResourceType.Invalid;

    #region PlayerResourceChangeData
    /// <summary>
    /// Reads the values stored by save(key). A missing type falls back to Invalid, and a missing
    /// amount keeps the current field value, which is 0.
    /// </summary>
    public PlayerResourceChangeData(string save_key)
    {
        load(save_key);
    }

    /// <summary>
    /// Creates a new PlayerResourceChangeData object that represents the given amount of the given resource
    /// </summary>
    /// <param name="resource_type">Type of resource this change represents</param>
    /// <param name="change_amount">Amount resource will change by</param>
    public PlayerResourceChangeData(PlayerResourceType resource_type, int change_amount)
    {
        PlayerResourceType = resource_type;
        Amount = change_amount;
    }

    /// <summary>
    /// Creates a new PlayerResource Change Data based off a query from a server call
    /// data[key_type]: The server ID of the resource type
    /// data.amount: What the changed amount is for that query
    /// </summary>
    /// <param name="data"></param>
    public PlayerResourceChangeData(IDictionary data, string key_type = null)
    {
        if (data == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(key_type))
        {
            key_type = KEY_TYPE;
        }

        if (!data.Contains(key_type))
        {
            return;
        }

        if (!data.Contains(KEY_AMOUNT))
        {
            return;
        }

        // If the type value is not a string, the `as` cast gives null, and the lookup gets null.
        PlayerResourceType = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_player_resource_type_from_server_id(data[key_type] as string);
        // Throws if the value under the amount key cannot be converted to int.
        Amount = Convert.ToInt32(data[KEY_AMOUNT]);
    }

    /// <summary>
    /// Gets the type of resource this change represents
    /// </summary>
    public PlayerResourceType PlayerResourceType
    {
        get
        {
            return m_type;
        }

        private set
        {
            m_type = value;
        }
    }

    /// <summary>
    /// Gets the amount the represented resource changes by
    /// </summary>
    public int Amount
    {
        get
        {
            return m_change_amount;
        }

        private set
        {
            m_change_amount = value;
        }
    }

    public void save(string save_key)
    {
        SaveSystem.set_enum<PlayerResourceType>(get_type_save_key(save_key), PlayerResourceType);
        SaveSystem.set_int(get_change_amount_save_key(save_key), Amount);
    }

    public void load(string save_key)
    {
        PlayerResourceType = SaveSystem.get_enum<PlayerResourceType>(get_type_save_key(save_key), PlayerResourceType.Invalid);
        Amount = SaveSystem.get_int(get_change_amount_save_key(save_key), Amount);
    }

    public void copy(PlayerResourceChangeData other)
    {
        PlayerResourceType = other.PlayerResourceType;
        Amount = other.Amount;
    }

    /// <summary>
    /// Type and amount go under separate keys. For example "reward" is stored as "reward::Type" and
    /// "reward::Amount".
    /// </summary>
    public string get_type_save_key(string save_key)
    {
        return save_key + "::Type";
    }

    public string get_change_amount_save_key(string save_key)
    {
        return save_key + "::Amount";
    }

    /// <summary>
    /// Changes change amount to be a multiple of "multiple"
    /// </summary>
    /// <param name="multiple">Number to round to</param>
    /// <returns>The rounded amount</returns>
    public int round_to_multiple(int multiple)
    {
      // The rounding rule is set by MathHelper.round_to_multiple. The result overwrites Amount, so
      // this method changes the object.
      Amount = MathHelper.round_to_multiple(Amount, multiple);
      return Amount;
    }
    #endregion

    #region Helpers

    /// <summary>
    /// Every operator returns a new object and leaves both operands unchanged. The result always
    /// takes the left side's type, even when the right side's type differs.
    /// </summary>
    public static PlayerResourceChangeData operator +(PlayerResourceChangeData left_side, int right_side)
    {
        return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount + right_side);
    }

    public static PlayerResourceChangeData operator +(PlayerResourceChangeData left_side, PlayerResourceChangeData right_side)
    {
        return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount + right_side.Amount);
    }

    public static PlayerResourceChangeData operator -(PlayerResourceChangeData left_side, int right_side)
    {
        return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount - right_side);
    }

    public static PlayerResourceChangeData operator -(PlayerResourceChangeData left_side, PlayerResourceChangeData right_side)
    {
        return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount - right_side.Amount);
    }

    public static PlayerResourceChangeData operator *(PlayerResourceChangeData left_side, int right_side)
    {
        return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount * right_side);
    }

    public static PlayerResourceChangeData operator *(PlayerResourceChangeData left_side, PlayerResourceChangeData right_side)
    {
        return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount * right_side.Amount);
    }

    public static PlayerResourceChangeData operator /(PlayerResourceChangeData left_side, int right_side)
    {
        // Integer division truncates toward zero, for example 7 / 2 gives 3. A divisor of zero
        // throws DivideByZeroException.
        return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount / right_side);
    }

    public static PlayerResourceChangeData operator /(PlayerResourceChangeData left_side, PlayerResourceChangeData right_side)
    {
        return new PlayerResourceChangeData(left_side.PlayerResourceType, left_side.Amount / right_side.Amount);
    }
    #endregion
}
