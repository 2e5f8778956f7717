/// <summary>
/// Kinds of push notification; the stored name is parsed back.
/// </summary>
public enum PushNotificationType
{
	Invalid = -1,
	ChurnIncentivized = 0,
	ChurnSale,
	ChurnSocial,
	ChurnStandard,
	CurrencyPremiumSale,
	EventCTA,
	EventStart,
	EventWarning,
	VIPExpired,
	VersionUpdate,
}
