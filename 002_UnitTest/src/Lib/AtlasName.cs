namespace Lib
{
	/// <summary>
	/// Names of the sprites in the UI atlas.
	/// </summary>
	public static class AtlasName
	{
		public const string IconCurrencyPremium00 = "IconCurrencyPremium00";
		public const string IconLevel = "IconLevel";
		public const string IconSoftCurrency = "IconSoftCurrency";
		public const string IconTrophy00 = "IconTrophy00";
	}
}
