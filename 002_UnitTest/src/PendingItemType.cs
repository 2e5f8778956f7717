/// <summary>
/// Kinds of pending server items; every value but Invalid is polled.
/// </summary>
public enum PendingItemType
{
	Invalid = -1,
	Chest = 0,
	Currency,
}
