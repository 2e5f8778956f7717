using System;

/// <summary>
/// The premium currency subscription: buying it runs it for 30 days, during which the server
/// grants AmountPerDay as pending currency each day.
/// </summary>
public static class CurrencyPremiumSubscription
{
	private const string SAVE_KEY_TIME_START = "CurrencyPremiumSubscription::TimeStart";
	private const string SAVE_KEY_TIME_END = "CurrencyPremiumSubscription::TimeEnd";
	private const double DURATION_DAYS = 30.0d;
	private const double SECONDS_PER_DAY = 24.0d * 3600.0d;

	private static double TimeStart
	{
		get { return SaveSystem.get_double(SAVE_KEY_TIME_START, 0.0d); }
		set { SaveSystem.set_double(SAVE_KEY_TIME_START, value); }
	}

	private static double TimeEnd
	{
		get { return SaveSystem.get_double(SAVE_KEY_TIME_END, 0.0d); }
		set { SaveSystem.set_double(SAVE_KEY_TIME_END, value); }
	}

	public static int AmountPerDay
	{
		get { return ABVariables.CURRENCY_PREMIUM_SUBSCRIPTION_AMOUNT.Value; }
	}

	public static bool IsAvailable
	{
		get
		{
			return ABVariables.CURRENCY_PREMIUM_SUBSCRIPTION_ENABLED.Value
				&& Main.MetaGamePlayer.Level >= ABVariables.CURRENCY_PREMIUM_SUBSCRIPTION_REQUIRED_LEVEL.Value;
		}
	}

	public static double SecondsRemaining
	{
		get { return Math.Max(0.0d, TimeEnd - Main.CurrentTime); }
	}

	public static int DaysRemaining
	{
		get { return (int)Math.Ceiling(SecondsRemaining / SECONDS_PER_DAY); }
	}

	/// <summary>
	/// Days of the running (or last) subscription that have begun, up to its 30.
	/// </summary>
	public static int CollectedDays
	{
		get
		{
			if (TimeStart <= 0.0d)
			{
				return 0;
			}
			return (int)Math.Min(DURATION_DAYS, Math.Floor((Main.CurrentTime - TimeStart) / SECONDS_PER_DAY) + 1);
		}
	}

	/// <summary>
	/// True while the subscription runs and the server holds currency to collect.
	/// </summary>
	public static bool CanCollect
	{
		get
		{
			return SecondsRemaining > 0.0d
				&& Main.PendingItemsManager != null
				&& Main.PendingItemsManager.Currencies != null
				&& Main.PendingItemsManager.Currencies.Count > 0;
		}
	}

	/// <summary>
	/// A purchase while it runs extends it by another 30 days.
	/// </summary>
	public static void start()
	{
		double now = Main.CurrentTime;
		if (SecondsRemaining <= 0.0d)
		{
			TimeStart = now;
			TimeEnd = now;
		}
		TimeEnd = TimeEnd + DURATION_DAYS * SECONDS_PER_DAY;
	}
}
