/// <summary>
/// Product coupons. BuyOneGetOne is BOGO.
/// </summary>
public enum CouponType
{
	Invalid = -1,
	BOGO = 0,
	Discount,

	BuyOneGetOne = BOGO,
}
