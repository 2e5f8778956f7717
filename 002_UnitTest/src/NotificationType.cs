/// <summary>
/// Local notifications. PlayerLapsed00 is 0: the lapsed delay is (value + 1) days and
/// NotificationMessenger names its entries "Notification" + the two-digit value.
/// </summary>
public enum NotificationType
{
	Invalid = -1,
	PlayerLapsed00 = 0,
	CurrencyPremiumSubscriptionReady,
	CurrencyPremiumSubscriptionExpired,
	CurrencyPremiumSubscriptionExpiringA,
	CurrencyPremiumSubscriptionExpiringB,
	ExpiringCurrencyPremiumSale,
	LeftWithoutAchievement,
	LeftWithoutOfferWallRewards,
	ProductCouponExpiringA,
	ProductCouponExpiringB,
	VIPExpired,
	VIPExpiring,
}
