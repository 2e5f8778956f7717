/// <summary>
/// Kinds of gift that come with a purchase.
/// </summary>
public enum GiftWithPurchaseType
{
	Pack = 0,
	Sale,
}
