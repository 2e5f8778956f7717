/// <summary>
/// Kinds of spending on products, for metrics.
/// </summary>
public enum ProductSpendingType
{
	Invalid = -1,
	Shop = 0,
	Misc,
}
