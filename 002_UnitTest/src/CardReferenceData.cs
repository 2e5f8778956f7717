/*
 * Holds the base ID and level that identify a card, read either from a dictionary or given
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CardReferenceData
{
	private const string KEY_BASE_ID = "base_id";
	private const string KEY_CARD_LEVEL = "card_level";

	public CardReferenceData(IDictionary data)
	{
		// If either key is missing, the object keeps a null BaseID and level 0.
		if (!DictHelper.contains_all_keys(data, KEY_BASE_ID, KEY_CARD_LEVEL))
		{
			return;
		}

		this.BaseID = data[KEY_BASE_ID] as string;
		this.CardLevel = Convert.ToInt32(data[KEY_CARD_LEVEL]);
	}

	public CardReferenceData(string base_id, int card_level)
	{
		this.BaseID = base_id;
		this.CardLevel = card_level;
	}

	public string BaseID
	{
		get;
		private set;
	}

	public int CardLevel
	{
		get;
		private set;
	}
}
