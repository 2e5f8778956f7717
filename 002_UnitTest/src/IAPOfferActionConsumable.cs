using UnityEngine;

/// <summary>
/// What buying an offer grants, configured from a string value; a subclass's IAPOfferActionName
/// is the key its amount appears under in IAPOffer.consumable_info.
/// </summary>
public abstract class IAPOfferActionConsumable : ScriptableObject
{
	public virtual bool initialize(string val)
	{
		return true;
	}

	public virtual void unlock_from_purchase()
	{
	}

	public virtual int get_num_consumables()
	{
		return 0;
	}
}
