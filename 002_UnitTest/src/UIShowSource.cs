/// <summary>
/// What opened a screen or popup, for metrics. Invalid, Untracked, None and Unknown all
/// mean "no tracked source": metrics only report the other values.
/// </summary>
public enum UIShowSource
{
	Invalid = -1,
	Untracked = Invalid,
	None = Invalid,
	Unknown = Invalid,
	UNKNOWN = Invalid,

	GameNotification = 0,
	HUDTopButtonCurrencyPremium,
	HUDTopButtonCurrencySoft,
	InternalInterstitial,
	PopupCurrencyPremiumSaleButton,
	PopupFacebookInviteButtonCollect,
	PopupNotEnoughCurrencyButtonExchange,
	PopupNotEnoughCurrencyButtonPremium,
	PopupProductCouponButton,
	PopupRewardButtonClaim,
	PopupVideoIncentButtonClaim,
	ScreenQuestsButtonCollect,
	ScreenQuestsButtonCompleteNow,
	ScreenQuestsButtonRefresh,
	ScreenRewardCratesButtonBronze,
	ScreenRewardCratesButtonSilver,
	ScreenRewardCratesButtonGold,
	ToastProductCoupon,
	ToastShopOffer,
	ToastShopPackStatus,
	ToastStarterPack,
}
