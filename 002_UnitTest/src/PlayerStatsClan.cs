/*
 * Holds a player's clan gifting counts for cards and in-app purchases, both all-time and this
 * week, filled from a server dictionary by apply_data.
 */
using System.Collections;

public class PlayerStatsClan
{
	private const string KEY_CARDS_GIFTED_ALL_TIME = "cards_gifted_all_time";
	private const string KEY_CARDS_GIFTED_THIS_WEEK = "cards_gifted_this_week";
	private const string KEY_IAP_GIFTED_ALL_TIME = "iap_gifted_all_time";
	private const string KEY_IAP_GIFTED_THIS_WEEK = "iap_gifted_this_week";

	public int CardsGiftedAllTime { get; private set; }
	public int CardsGiftedThisWeek { get; private set; }
	public int IAPGiftedAllTime { get; private set; }
	public int IAPGiftedThisWeek { get; private set; }

	// Public methods ======================================
	
	public bool apply_data(IDictionary data)
	{
		// Returns false if any of the four keys is missing or a value fails try_get_int. Fields
		// are assigned one by one, so a later failure leaves earlier properties updated: readable
		// card counts with an unreadable iap_gifted_all_time update both card properties, keep the
		// old IAP values and return false.
		if (!DictHelper.contains_all_keys(
			data, 
			KEY_CARDS_GIFTED_ALL_TIME, 
			KEY_CARDS_GIFTED_THIS_WEEK,
			KEY_IAP_GIFTED_ALL_TIME,
			KEY_IAP_GIFTED_THIS_WEEK))
		{
			return false;
		}

		// cards gifted all time
		int cards_gifted_all_time = 0;
		if (!DictHelper.try_get_int(data, KEY_CARDS_GIFTED_ALL_TIME, out cards_gifted_all_time, true))
		{
			return false;
		}
		CardsGiftedAllTime = cards_gifted_all_time;

		// card gifted this week
		int cards_gifted_this_week = 0;
		if (!DictHelper.try_get_int(data, KEY_CARDS_GIFTED_THIS_WEEK, out cards_gifted_this_week, true))
		{
			return false;
		}
		CardsGiftedThisWeek = cards_gifted_this_week;

		// iap gifted all time
		int iap_gifted_all_time = 0;
		if (!DictHelper.try_get_int(data, KEY_IAP_GIFTED_ALL_TIME, out iap_gifted_all_time, true))
		{
			return false;
		}
		IAPGiftedAllTime = iap_gifted_all_time;
		
		// iap gifted this week
		int iap_gifted_this_week = 0;
		if (!DictHelper.try_get_int(data, KEY_IAP_GIFTED_THIS_WEEK, out iap_gifted_this_week, true))
		{
			return false;
		}
		IAPGiftedThisWeek = iap_gifted_this_week;
		
		return true;
	}
}
