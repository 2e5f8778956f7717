/// <summary>
/// Why a player resource changed.
/// </summary>
public enum PlayerResourceSource
{
	/// <summary>
	/// Invalid is -1, so Achievement starts the count at 0 and each later source is one more; VIP
	/// is 23.
	/// </summary>
	Invalid = -1,
	Achievement = 0,
	AdOfferWall,
	AdVideo,
	Battle,
	CardPurchase,
	CardUpgrade,
	Chest,
	CurrencyExchange,
	DebugMenu,
	Facebook,
	IAP,
	IAPEntitlement,
	IAPSubscription,
	LevelUp,
	NotEnoughCurrency,
	Notifications,
	Pack,
	ProductInterstitial,
	ProductShop,
	PushNotifications,
	Quest,
	Setup,
	Tutorial,
	VIP,
}
