using System;
using System.Globalization;

/// <summary>
/// The premium currency sale: it runs until the end date the A/B variables give, for players of
/// the required level who are past the new-user period. IAPManager switches the store to the
/// sale offers while it runs.
/// </summary>
public class CurrencyPremiumSale : IIAPSale
{
	public static event Action on_currency_premium_sale_start_event = null;

	public static readonly CurrencyPremiumSale Sale = new CurrencyPremiumSale();

	private CurrencyPremiumSale()
	{
	}

	/// <summary>
	/// Zero when no end date is set or it has passed.
	/// </summary>
	public static double SecondsRemaining
	{
		get
		{
			DateTime end_date;
			string end_date_string = ABVariables.CURRENCY_PREMIUM_SALE_END_DATE.Value;
			if (string.IsNullOrEmpty(end_date_string)
			    || !DateTime.TryParse(end_date_string, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out end_date))
			{
				return 0.0d;
			}
			return Math.Max(0.0d, end_date.Subtract(Main.DEFAULT_DATE).TotalSeconds - Main.CurrentTime);
		}
	}

	public static bool IsAvailable
	{
		get
		{
			return SecondsRemaining > 0.0d
				&& Main.MetaGamePlayer.Level >= ABVariables.CURRENCY_PREMIUM_SALE_REQUIRED_LEVEL.Value
				&& Main.CurrentTime - Main.InstallTime >= ABVariables.CURRENCY_PREMIUM_SALE_NEW_USER_RESTRICTION_TIME.Value;
		}
	}

	public static void invoke_sale_start()
	{
		if (on_currency_premium_sale_start_event != null)
		{
			on_currency_premium_sale_start_event();
		}
	}
}
