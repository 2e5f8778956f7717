/// <summary>
/// Kinds of player resource. The server sets the types before BEGIN_IMMEDIATE_CHANGE;
/// the types after it change on the client only. Names are parsed from server strings.
/// </summary>
public enum PlayerResourceType
{
	Invalid = -1,

	CurrencyPremium = 0,
	CurrencySoft,
	Trophy,
	XP,

	BEGIN_IMMEDIATE_CHANGE,

	VIP,
	VIPTime,
}
