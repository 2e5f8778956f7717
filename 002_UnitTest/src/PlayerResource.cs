using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/*==============================================================================
Resources are things that the player can own a certain amount of.  This can be 
currency, energy, or anything else that can represent an amount of something 
owned by the player.

See PlayerResourceManager for more information on the resource system.
==============================================================================*/

[System.Serializable]
public class PlayerResource
{
	const string KEY_AMOUNT		= "amount";
	const string KEY_TROPHIES	= "trophies";
	const string KEY_TYPE		= "type";

	#region Events
	/// <summary>
	/// Fired after any PlayerResource changes.  Three arguments are passed with this event: the
	/// PlayerResource that changed, the amount by which it changed (i.e. positive or negative delta)
	/// and the source of the change
	/// </summary>
	/// <remarks>This should be preferred over subscribing to specific resource type events</remarks>
	public static event System.Action<PlayerResource, int, PlayerResourceSource>			on_resource_changed_event;

	/// <summary>
	/// Fired after a debug resource command finishes.
	/// This event is sent the dictionary containing the response from the REST call
	/// </summary>
	/// <remarks>This signals that a debug award or reset call has completed and all amounts need to be refreshed before changing any resource</remarks>
	public static event System.Action<IDictionary, PlayerResourceSource>					on_currency_update_finished_event;

	public static event System.Action<int, int, PlayerResourceSource>						on_currency_premium_changed_event;
	public static event System.Action<int, int, PlayerResourceSource>						on_currency_soft_changed_event;
	public static event System.Action<int, int, PlayerResourceSource>						on_trophy_changed_event;
	public static event System.Action<int, int, PlayerResourceSource>						on_vip_changed_event;
	public static event System.Action<int, int, PlayerResourceSource>						on_vip_time_changed_event;
	public static event System.Action<int, int, PlayerResourceSource>						on_xp_changed_event;
	#endregion

	#region PlayerResource
	/// <summary>
	/// Gets the amount of this resource owned by the player
	/// </summary>
	public int Amount { get; private set; }
	/// <summary>
	/// Nothing in this class reads or writes it.
	/// </summary>
	public int Threshold { get; set; }
	/// <summary>
	/// Gets the type of resource this object represents
	/// </summary>
	public PlayerResourceType PlayerResourceType { get { return m_player_resource_type; } }
	/// <summary>
	/// Gets the server ID to be used in RESTful API calls, if this resource is managed by the backend.
	/// If this value is empty, then this resource is not managed by the backend and will be ignored
	/// </summary>
	public string ServerID { get { return m_server_id; } }

	/// <summary>
	/// Use Only: Used strictly by debugging/dev purposes! Never via actual game functionality
	/// Sends a call to reset the player's level on the server when this resource is XP
	/// </summary>
	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	public void debug_reset()
	{
		// Only XP resources have a reset request. For any other type this does nothing.
		if (PlayerResourceType == PlayerResourceType.XP)
		{
			RESTfulServerCallManager.send(RESTfulActionType.DebugPlayerDataResetLevel, on_debug_currency_update_finished);
		}
	}

	/// <summary>
	/// Updates the current amount of this resource to the value contained in <paramref name="obj"/>
	/// </summary>
	/// <param name="obj">Object containing the amount of this resource</param>
	public void apply_data(object obj, PlayerResourceSource source)
	{
		if (obj == null)
			return;

		int prev_amount = Amount;
		// Clamped at zero, so a negative server value is stored as 0. Convert.ToInt32 throws if
		// obj cannot be turned into an int.
		this.Amount = Mathf.Max(0, System.Convert.ToInt32(obj));

		// If there's no change then do nothing
		if (this.Amount == prev_amount)
			return;

		// Worked example: 40 held and 55 received gives a delta of +15, and listeners get Amount
		// 55 with delta 15.
		int delta = this.Amount - prev_amount;

		// If there's a change then send event
		if (delta != 0)
			send_events(delta, source);
	}

	/// <summary>
	/// Determines if the player has at least <e>quantity</e> amount of this resource
	/// </summary>
	/// <param name="quantity">The minimum quantity the player should have</param>
	/// <returns>True if the player has at least <e>quantity</e> of this resource, false otherwise</returns>
	public bool has_amount(int quantity)
	{
		return Amount >= quantity;
	}

	/// <summary>
	/// Attempt to change the amount of this resource by <e>delta</e>.  Debug menu changes are sent
	/// to the server, other allowed sources are applied locally
	/// </summary>
	/// <param name="delta">The amount to change this currency.  Use a negative value to decrease the amount owned.
	/// IMPORTANT: It is up to the other parts of game code to ensure this currency is never decremented into negative amounts</param>
	/// <param name="source">The source of the change</param>
	public void change_amount(int delta, PlayerResourceSource source)
	{
		// Debug changes do not alter Amount here. The server answers,
		// on_currency_update_finished_event fires, and a listener must apply the new amounts.
		if (source == PlayerResourceSource.DebugMenu)
		{
			Dictionary<string, object> parms = new Dictionary<string, object>();
			if (PlayerResourceType == PlayerResourceType.XP)
			{
				parms[KEY_AMOUNT] = delta;
				RESTfulServerCallManager.send(RESTfulActionType.DebugExperienceAwardExperience, parms, on_debug_currency_update_finished);
			}
			else if (PlayerResourceType == PlayerResourceType.Trophy)
			{
				// Trophies are sent as the target total, not as a delta. For example 100 held and
				// a delta of -30 sends 70.
				parms[KEY_TROPHIES] = Amount + delta;
				RESTfulServerCallManager.send(RESTfulActionType.DebugTrophiesAwardTrophies, parms, on_debug_currency_update_finished);
			}
			else 
			{
				parms[KEY_AMOUNT] = delta;
				// The server ID tells the server which currency this is. An empty ID still gets
				// sent.
				parms[KEY_TYPE] = m_server_id;
				RESTfulServerCallManager.send(RESTfulActionType.DebugCurrencyAwardCurrency, parms, on_debug_currency_update_finished);
			}
		}
		else if (allow_local_update(source))
		{
			// No clamping happens on this path, unlike apply_data, so a large negative delta can
			// push Amount below zero.
			Amount += delta;
			send_events(delta, source);
		}
		else
		{
			UnityEngine.Debug.LogWarning(string.Format("PlayerResource: {0}, change_amount not setup!", source));
		}
	}
	#endregion

	#region Helpers
	/// <summary>
	/// Only these sources may change an amount on the client without a server round trip.
	/// </summary>
	bool allow_local_update(PlayerResourceSource source)
	{
		switch (source)
		{
			case PlayerResourceSource.AdVideo:
			case PlayerResourceSource.Battle:
			case PlayerResourceSource.IAP:
			case PlayerResourceSource.Tutorial:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Callback for the debug resource calls, this takes the result of that call, and dispatches the currency update event with that data
	/// </summary>
	/// <param name="obj"></param>
	void on_debug_currency_update_finished(object obj)
	{
		var call = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(call))
		{
			return;
		}

		if (on_currency_update_finished_event != null)
			on_currency_update_finished_event(call.ResponseData, PlayerResourceSource.DebugMenu);
	}

	/// <summary>
	/// Sends a fired event that contains the new amount as well as the amount changed
	/// </summary>
	/// <param name="delta">The amount of currency changed</param>
	/// <param name="source">The source of the change</param>
	void send_events(int delta, PlayerResourceSource source)
	{
		// A type with no case here, such as Invalid, raises only the general
		// on_resource_changed_event below.
		switch (m_player_resource_type)
		{
			case PlayerResourceType.CurrencyPremium:
				if (on_currency_premium_changed_event != null) on_currency_premium_changed_event(Amount, delta, source);
				break;
			case PlayerResourceType.CurrencySoft:
				if (on_currency_soft_changed_event != null) on_currency_soft_changed_event(Amount, delta, source);
				break;
			case PlayerResourceType.Trophy:
				if (on_trophy_changed_event != null) on_trophy_changed_event(Amount, delta, source);
				break;
			case PlayerResourceType.VIP:
				if (on_vip_changed_event != null) on_vip_changed_event(Amount, delta, source);
				break;
			case PlayerResourceType.VIPTime:
				if (on_vip_time_changed_event != null) on_vip_time_changed_event(Amount, delta, source);
				break;
			case PlayerResourceType.XP:
				if (on_xp_changed_event != null) on_xp_changed_event(Amount, delta, source);
				break;
		}

		// Always raised after the type-specific event, once for each change.
		if (on_resource_changed_event != null) 
			on_resource_changed_event(this, delta, source);
	}
	#endregion

	[SerializeField] string m_server_id;

	[SerializeField] PlayerResourceType m_player_resource_type = PlayerResourceType.Invalid;
}
