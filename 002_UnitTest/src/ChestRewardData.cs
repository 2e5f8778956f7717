/*
 * Parses the reward payload of an opened chest into soft and premium currency amounts and a list
 * of card rewards. A card is kept only if it has an id and an amount and its id exists in the card
 * inventory; repeated ids are merged.
 */
using System.Collections;
using System.Collections.Generic;

public class ChestRewardData
{
	private const string KEY_AMOUNT = "amount";
	private const string KEY_CURRENCIES = "currencies";
	private const string KEY_CARDS = "cards";
	private const string KEY_ID = "id";
	private const string KEY_GEMS = "gems";
	private const string KEY_SOFT = "soft";
	
	public ChestType ChestType { get; private set; }
	public List<CardRewardData> CardRewards { get; private set; }
	public int CurrencyPremium { get; private set; }
	public int CurrencySoft { get; private set; }
	
	public ChestRewardData(ChestType chest_type, Dictionary<string, object> data)
	{
		ChestType = chest_type;
		// With no data, CardRewards stays null and both currency amounts stay 0.
		if (data == null)
		{
			return;
		}
		
		object currency_obj;
		data.TryGetValue(KEY_CURRENCIES, out currency_obj);
		var currency_data = currency_obj as Dictionary<string, object>;
		if (currency_data != null)
		{
			int amount = 0;
			if (DictHelper.try_get_int(currency_data, KEY_SOFT, out amount))
			{
				CurrencySoft = amount;
			}
			if (DictHelper.try_get_int(currency_data, KEY_GEMS, out amount))
			{
				CurrencyPremium = amount;
			}
		}
		
		CardRewards = new List<CardRewardData>();
		// Without a cards key the list exists but is empty.
		if (!data.ContainsKey(KEY_CARDS))
		{
			return;
		}
		
		var cards = data[KEY_CARDS] as IList;
		if (cards != null)
		{
			for (int i = 0; i < cards.Count; ++i)
			{
				var card = cards[i] as Dictionary<string, object>;
				if (!DictHelper.contains_all_keys(card, KEY_ID, KEY_AMOUNT))
				{
					continue;
				}
				
				var base_id = card[KEY_ID] as string;
				CardInventory inv = null;
				if (!Main.CardManager.Inventory.TryGetValue(base_id, out inv))
				{
					continue;
				}
				
				int card_amount;
				if (!DictHelper.try_get_int(card, KEY_AMOUNT, out card_amount))
				{
					continue;
				}
				
				// Repeated ids are summed: entries for one id with amounts 2 and 3 become a single
				// reward of 5.
				var idx = CardRewards.FindIndex(x => x.Inventory.ID == base_id);
				if (CardRewards.is_index_valid(idx))
				{
					var prev = CardRewards[idx];
					CardRewards[idx] = new CardRewardData(inv, prev.Amount + card_amount);
				}
				else
				{
					CardRewards.Add(new CardRewardData(inv, card_amount));
				}
			}
		}
	}
}
