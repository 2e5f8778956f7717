/*
 * Ranked chest with a battle token, a start-timer request and a premium unlock whose cost falls as
 * the timer runs. Both requests send the base chest data plus the battle token and apply the chest
 * the server returns; the status-change event fires after each successful reply, the timer event
 * only when a timer starts.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ChestRanked : ChestBase
{
	public const string KEY_BATTLE_TOKEN = "battle_token";
	
	public static event Action<ChestRanked> on_chest_ranked_timer_started_event;
	public static event Action<ChestRanked> on_chest_ranked_status_change_event;
	
	public string BattleToken { get; private set; }
	public bool IsUnlockingWithPremium { get; private set; }
	
	/// <summary>
	/// Zero once unlocked; otherwise ceil((remaining / interval)^(1 / exponent)). With 3600 s left,
	/// an interval of 600 and an exponent of 2, that is sqrt(6) ≈ 2.45, so 3.
	/// </summary>
	public int UnlockCost
	{
		get
		{
			if (!IsLocked)
			{
				return 0;
			}
			
			var x = ABVariables.CHEST_UNLOCK_COST_TIME_INTERVAL.Value;
			var power = 1.0f / ABVariables.CHEST_UNLOCK_COST_EXPONENT.Value;
			return Mathf.CeilToInt(Mathf.Pow((float)UnlockSecondsRemaining / x, power));
		}
	}

	public override bool apply_data(IDictionary data)
	{
		if (!base.apply_data(data))
		{
			return false;
		}
		
		// Both the battle token and the slot index must be present.
		if (!DictHelper.contains_all_keys(data, KEY_BATTLE_TOKEN, KEY_INDEX))
		{
			return false;
		}
		
		BattleToken = data[KEY_BATTLE_TOKEN] as string;
		return true;
	}

	public void start_unlock_timer()
	{
		// Only one ranked chest may run its timer at a time.
		if (!IsLocked || ChestManager.Instance.IsUnlockingRankedChest)
		{
			return;
		}
		
		RESTfulServerCallManager.send(RESTfulActionType.ChestStartChestTimer, get_chest_data(), on_start_timer_result);
	}
	
	public void unlock_premium()
	{
		if (!PlayerResourceManager.Instance.has_amount(PlayerResourceType.CurrencyPremium, UnlockCost))
		{
			return;
		}
		
		// Stays set until the reply arrives; on_unlock_result clears it on success and failure
		// alike.
		IsUnlockingWithPremium = true;
		RESTfulServerCallManager.send(RESTfulActionType.ChestUnlockChest, get_chest_data(), on_unlock_result);
	}
	
	private void on_start_timer_result(object obj)
	{
		var data = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(data, KEY_CHEST))
		{
			return;
		}
		
		var chest_data = data.ResponseData[KEY_CHEST] as IDictionary;
		apply_data(chest_data);
		// The local unlock time is set from the current time plus the definition's unlock
		// duration.
		m_time_unlock_device = Main.CurrentTime + Definition.UnlockDuration;
		
		if (on_chest_ranked_timer_started_event != null)
		{
			on_chest_ranked_timer_started_event(this);
		}
		if (on_chest_ranked_status_change_event != null)
		{
			on_chest_ranked_status_change_event(this);
		}
	}
	
	private void on_unlock_result(object obj)
	{
		IsUnlockingWithPremium = false;
		
		var response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response, KEY_CHEST))
		{
			return;
		}
		
		// Resource balances from the reply are applied before the chest is opened.
		PlayerResourceManager.Instance.apply_data(response.ResponseData, PlayerResourceSource.Chest);
		
		var chest_data = response.ResponseData[KEY_CHEST] as IDictionary;
		if (apply_data(chest_data))
		{
			open(true);
		}
		
		if (on_chest_ranked_status_change_event != null)
		{
			on_chest_ranked_status_change_event(this);
		}
	}
	
	protected override Dictionary<string, object> get_chest_data()
	{
		var data = base.get_chest_data();
		data[KEY_BATTLE_TOKEN] = BattleToken;
		return data;
	}
}
