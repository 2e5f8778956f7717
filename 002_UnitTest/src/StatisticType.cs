/// <summary>
/// Player statistics Statistics.get_statistic reports.
/// </summary>
public enum StatisticType
{
	AcquiredCurrencyPremium = 0,
	AcquiredCurrencySoft,
	SpentCurrencyPremium,
	SpentCurrencySoft,
	CurrentCurrencyPremium,
	CurrentCurrencySoft,
	MaxCurrencyPremium,
	MaxCurrencySoft,
}
