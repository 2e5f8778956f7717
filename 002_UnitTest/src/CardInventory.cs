/*
 * Holds the player's copy of one card: its level, owned count, the count and currency cost needed
 * for the next level, and the XP reward for reaching it, all parsed from a server dictionary.
 * setup assigns the ID and then parses. Later server replies go through apply_data or
 * card_upgrade, which resolve the card through CardManager.get_card_reference using that ID.
 * Derived properties turn count and requirement into upgrade state, and two static events let
 * listeners react to upgrades and updates across all instances.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CardInventory
{
	#region Variables

	public CardReferenceBase Card { get; private set; }

	public PlayerResourceChangeData Cost { get; private set; }

	public int Count { get; set; }

	public string ID { get; private set; }

	public bool IsNew { get; set; }

	public int Level { get; private set; }

	public PlayerResourceChangeData Reward { get; private set; }

	public CardReferenceBase UpgradedCard { get; private set; }

	public int UpgradeRequirement { get; private set; }

	/// <summary>
	/// Example: Count 3 with UpgradeRequirement 10 gives 0.3, and Count 12 gives 1 through
	/// CanUpgrade; the Min also caps the ratio at 1 for a max-level card, where CanUpgrade is
	/// false.
	/// </summary>
	public float UpgradeProgress
	{
		get
        {
			if (CanUpgrade)
            {
				return 1.0f;
			}

			return Mathf.Min((float)Count / UpgradeRequirement, 1.0f);
		}
	}

	/// <summary>
	/// A requirement of 0 is treated as having no further level, so the result is false instead of
	/// comparing Count against zero.
	/// </summary>
	public bool CanUpgrade
	{
		get
        {
			if (UpgradeRequirement == 0 || Card.IsMaxLevel)
            {
				return false;
			}

			return Count >= UpgradeRequirement;
		}
	}

	/// <summary>
	/// Also asks the PlayerResourceManager singleton whether the player holds Cost, so that
	/// singleton must exist when this is read.
	/// </summary>
	public bool CanPurchaseUpgrade
	{
		get
        {
			return CanUpgrade && MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(Cost);
		}
	}

	public static event System.Action<CardInventory> on_card_upgrading_event;

	public static event System.Action<CardInventory> on_inventory_updated_event;

	private const string KEY_AMOUNT = "amount";
	private const string KEY_CARD_LEVEL_REWARDS = "card_level_rewards";
	private const string KEY_CARD_ID = "card_id";
	private const string KEY_CARD_INFO = "card_info";
	private const string KEY_CURRENCIES = "currencies";
	private const string KEY_CURRENT_CARD_LEVEL = "currentCardLevel";
	private const string KEY_LEVEL = "level";
	private const string KEY_NEXT_CARD_LEVEL_INFO = "next_card_level_info";
	private const string KEY_SHOW_CARD = "show_card";
	private const string KEY_XP = "xp";

	#endregion

	#region Properties

	/// <summary>
	/// Hidden if either the server's show_card flag or the card reference itself says so.
	/// </summary>
	public bool ShowInInventory
	{
		get
        {
			return m_show_card && this.Card.ShowInInventory;
		}
	}

	private bool m_show_card = true;

	#endregion

	#region Public Interface

	/// <summary>
	/// The Conditional attributes remove calls to this method from builds where neither DEBUG nor
	/// UNITY_EDITOR is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_award_card(int amount)
    {
		Dictionary<string, object> query = new Dictionary<string, object>();
		query[KEY_CARD_ID] = Card.BaseID;
		query[KEY_AMOUNT] = amount;
		RESTfulServerCallManager.send(RESTfulActionType.DebugCardsAwardCards, query, on_debug_award_card_finished);
    }

    private void on_debug_award_card_finished(object obj)
    {
		RESTfulServerCallBase call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call, KEY_CARD_INFO))
        {
            return;
        }

		IDictionary card_data = call.ResponseData[KEY_CARD_INFO] as IDictionary;
		// The reply is applied through the global Main.CardManager, not through a manager passed
		// in.
		apply_data(card_data, Main.CardManager);
	}

	public void card_upgrade(IDictionary data, CardManager card_manager)
    {
		// Raised before apply_data so listeners still see the pre-upgrade Level and Card.
		if (on_card_upgrading_event != null)
        {
			on_card_upgrading_event(this);
		}

		apply_data(data, card_manager);
    }

	public bool setup(string id, IDictionary data, CardManager card_manager)
    {
		if (string.IsNullOrEmpty(id))
        {
			return false;
		}

		// ID must be set first because apply_data looks up the card reference by ID.
		ID = id;

		return apply_data(data, card_manager);
    }

	public bool apply_data(IDictionary data, CardManager card_manager)
    {
		if (data == null)
        {
			return false;
		}

		if (card_manager == null)
        {
			return false;
		}

		if (!data.contains_all_keys(KEY_LEVEL, KEY_AMOUNT))
        {
			return false;
		}

		// Level is stored before the card lookup, so a failed lookup still leaves the new level in
		// place.
		Level = Convert.ToInt32(data[KEY_LEVEL]);

		Card = card_manager.get_card_reference(ID, Level);
		if (Card == null)
        {
			return false;
		}

        // nextCardLevelInfo is not in the response dictionary if server sees the player has maxed the card.
        IDictionary next_level_info = data[KEY_NEXT_CARD_LEVEL_INFO] as IDictionary;
        if (next_level_info == null)
        {
            // This early return leaves Count, UpgradeRequirement, Cost, Reward and the show flag
            // at their earlier values and does not raise on_inventory_updated_event.
            return true;
        }

        // currentCardLevel must be present, but its value is not read here.
        if (!next_level_info.contains_all_keys(KEY_AMOUNT, KEY_CARD_LEVEL_REWARDS, KEY_CURRENCIES, KEY_CURRENT_CARD_LEVEL))
        {
            return false;
        }

        IDictionary card_level_rewards = next_level_info[KEY_CARD_LEVEL_REWARDS] as IDictionary;
        if (card_level_rewards == null || !card_level_rewards.Contains(KEY_XP))
        {
            return false;
        }

        // Reward is assigned before the currency checks below, so a later false return still keeps
        // this new reward.
        this.Reward = new PlayerResourceChangeData(PlayerResourceType.XP, Convert.ToInt32(card_level_rewards[KEY_XP]));

        IList currencies = next_level_info[KEY_CURRENCIES] as IList;
        if (currencies == null)
        {
            return false;
        }
        // Exactly one currency entry is accepted; it becomes Cost.
        if (currencies.Count != 1)
        {
            return false;
        }

		// At max level UpgradedCard is not reassigned and keeps any earlier reference.
		if (Card.Level != Card.MaxLevel)
        {
			UpgradedCard = card_manager.get_card_reference(ID, Level + 1);
		}

        Count = Convert.ToInt32(data[KEY_AMOUNT]);
        UpgradeRequirement = Convert.ToInt32(next_level_info[KEY_AMOUNT]);
        Cost = new PlayerResourceChangeData(currencies[0] as IDictionary, null);

		// A missing show_card key resets visibility to true rather than keeping the old value.
		if (data.Contains(KEY_SHOW_CARD))
        {
			m_show_card = Convert.ToBoolean(data[KEY_SHOW_CARD]);
		}
        else
        {
			m_show_card = true;
        }

		if (on_inventory_updated_event != null)
        {
			on_inventory_updated_event(this);
		}

        return true;
    }

	#endregion
}
