/// <summary>
/// Where a product coupon came from.
/// </summary>
public enum CouponSource
{
	Invalid = -1,
	Debug = 0,
	IAP,
}
