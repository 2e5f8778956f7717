/// <summary>
/// What sent the player to a web page.
/// </summary>
public enum WebRedirectSource
{
	Invalid = -1,
	FreeCurrencyPremium = 0,
	IncentNotEnoughCurrency,
	IncentRewardCrate,
}
