/// <summary>
/// Pairs a card inventory with a reward amount, both fixed at construction.
/// </summary>
public class CardRewardData
{
	public CardRewardData(CardInventory inventory, int amount)
	{
		this.Inventory = inventory;
		this.Amount = amount;
	}

	public int Amount
	{
		get;
		private set;
	}

	public CardInventory Inventory
	{
		get;
		private set;
	}
}
