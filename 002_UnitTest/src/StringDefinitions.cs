using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Display texts keyed by enum and the formatters for amounts, timers and percentages. Table keys
/// follow the enum names, e.g. PlayerResourceType.CurrencySoft reads DISPLAY_NAME_PLAYER_RESOURCE_CURRENCY_SOFT.
/// </summary>
public static class StringDefinitions
{
	#region Localization keys

	public static readonly Dictionary<PlayerActionError, string> KEYS_ERROR_PLAYER_ACTION = build_keys<PlayerActionError>("ERROR_PLAYER_ACTION_", string.Empty);

	public static readonly Dictionary<ProductIAPCurrencyPremium.Variant, string> KEYS_DISPLAY_NAME_PRODUCT_CURRENCY_PREMIUM = build_keys<ProductIAPCurrencyPremium.Variant>("DISPLAY_NAME_PRODUCT_CURRENCY_PREMIUM_", string.Empty, "Invalid");

	/// <summary>
	/// One per battle tutorial, each formatted with the battle's number.
	/// </summary>
	public static readonly string[] KEYS_TUTORIAL_BATTLE_NAMES =
	{
		"DISPLAY_NAME_TUTORIAL_BATTLE_01",
		"DISPLAY_NAME_TUTORIAL_BATTLE_02",
		"DISPLAY_NAME_TUTORIAL_BATTLE_03",
		"DISPLAY_NAME_TUTORIAL_BATTLE_04",
		"DISPLAY_NAME_TUTORIAL_BATTLE_05",
		"DISPLAY_NAME_TUTORIAL_BATTLE_06",
	};

	private const string KEY_PREFIX_LOADING_SCREEN_META = "PHRASE_LOADING_SCREEN_META_";
	private const string KEY_PREFIX_LOADING_SCREEN_BATTLE = "PHRASE_LOADING_SCREEN_BATTLE_";

	#endregion

	#region Localized tables (rebuilt by setup for the current language)

	public static Dictionary<PlayerResourceType, string> DISPLAY_NAMES_PLAYER_RESOURCE { get; private set; }
	public static Dictionary<PlayerResourceType, string> DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL { get; private set; }
	public static Dictionary<PlayerResourceType, string> DESCRIPTIONS_PLAYER_RESOURCE { get; private set; }
	public static Dictionary<CardRarity, string> DISPLAY_NAMES_CARD_RARITY { get; private set; }
	public static Dictionary<ChestType, string> DISPLAY_NAMES_CHEST { get; private set; }
	public static Dictionary<StatusEffectType, string> DISPLAY_NAMES_STATUS_EFFECT { get; private set; }
	public static Dictionary<StatusEffectType, string> DESCRIPTIONS_STATUS_EFFECT { get; private set; }

	/// <summary>
	/// Only abilities that are shown have an entry.
	/// </summary>
	public static Dictionary<CardAbilityType, string> DISPLAY_NAMES_CARD_ABILITY { get; private set; }
	public static Dictionary<CardAbilityType, string> DESCRIPTIONS_CARD_ABILITY { get; private set; }
	public static Dictionary<PlayerActionError, string> ERRORS_PLAYER_ACTION { get; private set; }

	static StringDefinitions()
	{
		setup();
	}

	public static void setup()
	{
		DISPLAY_NAMES_PLAYER_RESOURCE = localize(build_keys<PlayerResourceType>("DISPLAY_NAME_PLAYER_RESOURCE_", string.Empty));
		DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL = localize(build_keys<PlayerResourceType>("DISPLAY_NAME_PLAYER_RESOURCE_", "_PLURAL"));
		DESCRIPTIONS_PLAYER_RESOURCE = localize(build_keys<PlayerResourceType>("DESCRIPTION_PLAYER_RESOURCE_", string.Empty));
		DISPLAY_NAMES_CARD_RARITY = localize(build_keys<CardRarity>("DISPLAY_NAME_CARD_RARITY_", string.Empty));
		DISPLAY_NAMES_CHEST = localize(build_keys<ChestType>("DISPLAY_NAME_CHEST_", string.Empty));
		DISPLAY_NAMES_STATUS_EFFECT = localize(build_keys<StatusEffectType>("DISPLAY_NAME_STATUS_EFFECT_", string.Empty));
		DESCRIPTIONS_STATUS_EFFECT = localize(build_keys<StatusEffectType>("DESCRIPTION_STATUS_EFFECT_", string.Empty));
		DISPLAY_NAMES_CARD_ABILITY = localize(build_keys<CardAbilityType>("DISPLAY_NAME_CARD_ABILITY_", string.Empty, "Invalid", "None"));
		DESCRIPTIONS_CARD_ABILITY = localize(build_keys<CardAbilityType>("DESCRIPTION_CARD_ABILITY_", string.Empty, "Invalid", "None"));
		ERRORS_PLAYER_ACTION = localize(KEYS_ERROR_PLAYER_ACTION);
	}

	/// <summary>
	/// A key per enum value: prefix, the value's name in upper snake case, suffix.
	/// </summary>
	private static Dictionary<T, string> build_keys<T>(string prefix, string suffix, params string[] skipped_names) where T : struct, Enum
	{
		Dictionary<T, string> keys = new Dictionary<T, string>();
		foreach (T value in Enum.GetValues(typeof(T)))
		{
			string name = value.ToString();
			if (Array.IndexOf(skipped_names, name) < 0)
			{
				keys[value] = prefix + to_key_name(name) + suffix;
			}
		}
		return keys;
	}

	private static Dictionary<T, string> localize<T>(Dictionary<T, string> keys)
	{
		Dictionary<T, string> texts = new Dictionary<T, string>(keys.Count);
		foreach (KeyValuePair<T, string> pair in keys)
		{
			texts[pair.Key] = Localization.Get(pair.Value);
		}
		return texts;
	}

	/// <summary>
	/// CurrencySoft gives CURRENCY_SOFT, VIPTime gives VIP_TIME.
	/// </summary>
	private static string to_key_name(string name)
	{
		name = Regex.Replace(name, "([a-z0-9])([A-Z])", "$1_$2");
		return Regex.Replace(name, "([A-Z])([A-Z][a-z])", "$1_$2").ToUpperInvariant();
	}

	#endregion

	#region Numbers

	/// <summary>
	/// Up to max_decimals decimals without trailing zeros; group_digits adds thousands separators.
	/// </summary>
	public static string double_to_string(double value, int max_decimals = 0, bool group_digits = false)
	{
		return format_number(value, 0, max_decimals, group_digits);
	}

	private static string format_number(double value, int min_decimals, int max_decimals, bool group_digits)
	{
		string format = group_digits ? "#,0" : "0";
		if (max_decimals > 0)
		{
			format += "." + new string('0', min_decimals) + new string('#', Math.Max(0, max_decimals - min_decimals));
		}
		return value.ToString(format);
	}

	/// <summary>
	/// 0.25 with 0 decimals gives "25%".
	/// </summary>
	public static string build_percent(double fraction, int max_decimals)
	{
		return format_number(fraction * 100.0, 0, max_decimals, false) + "%";
	}

	/// <summary>
	/// The share of current in max as a whole percentage, e.g. 3 of 4 gives "75%".
	/// </summary>
	public static string build_percent_int(int current, int max)
	{
		return (max > 0 ? current * 100 / max : 0) + "%";
	}

	public static string build_progress(int current, int target)
	{
		return current + "/" + target;
	}

	public static string build_card_count(int count, int count_required)
	{
		return count + "/" + count_required;
	}

	public static string build_card_level(CardReferenceBase card)
	{
		return Localization.Format("LABEL_LEVEL", card.Level);
	}

	#endregion

	#region Player resources

	/// <summary>
	/// The singular name for exactly 1, the plural name otherwise.
	/// </summary>
	public static string build_plurality(PlayerResourceType type, double amount)
	{
		return amount == 1.0 ? DISPLAY_NAMES_PLAYER_RESOURCE[type] : DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL[type];
	}

	/// <summary>
	/// Amount and name, e.g. "20 Gems".
	/// </summary>
	public static string build_string(PlayerResourceType type, double amount, int min_decimals = 0, int max_decimals = 0, bool group_digits = false)
	{
		return format_number(amount, min_decimals, max_decimals, group_digits) + " " + build_plurality(type, amount);
	}

	public static string build_string(PlayerResourceChangeData data, int min_decimals = 0, int max_decimals = 0, bool group_digits = false)
	{
		return build_string(data.PlayerResourceType, data.Amount, min_decimals, max_decimals, group_digits);
	}

	/// <summary>
	/// A change of an amount: a positive sign puts "+" in front, a loss shows its own "-".
	/// </summary>
	public static string build_string(double value, int sign)
	{
		return (sign > 0 ? "+" : string.Empty) + double_to_string(value, 0, true);
	}

	public static string build_bonus_string(PlayerResourceType type, double amount)
	{
		return "+" + build_string(type, amount);
	}

	public static string build_product_shop_string(ProductShop product)
	{
		return build_string(product.PlayerResourceType, product.Amount);
	}

	#endregion

	#region Time

	/// <summary>
	/// The largest max_units units of the time left, e.g. "1d 4h" or "3m 20s".
	/// </summary>
	public static string build_timer(double seconds, int max_units = 2)
	{
		TimeSpan time = TimeSpan.FromSeconds(Math.Max(0.0, Math.Ceiling(seconds)));
		int[] values = { (int)time.TotalDays, time.Hours, time.Minutes, time.Seconds };
		string[] units = { "d", "h", "m", "s" };

		// Leading zero units are skipped; seconds are always shown for a timer under a minute.
		int first = 0;
		while (first < values.Length - 1 && values[first] == 0)
		{
			++first;
		}

		StringBuilder builder = new StringBuilder();
		for (int i = first; i < values.Length && i < first + max_units; ++i)
		{
			if (builder.Length > 0)
			{
				builder.Append(' ');
			}
			builder.Append(values[i]).Append(units[i]);
		}
		return builder.ToString();
	}

	/// <summary>
	/// "h:mm:ss", or "m:ss" under an hour.
	/// </summary>
	public static string build_timer_numeric_only(double seconds)
	{
		TimeSpan time = TimeSpan.FromSeconds(Math.Max(0.0, Math.Ceiling(seconds)));
		return time.TotalHours >= 1.0
			? string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds)
			: string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
	}

	#endregion

	#region Other

	public static string build_version_number()
	{
		return string.Format("{0} ({1})", AppInfo.Instance.Version, AppInfo.Instance.RevisionString);
	}

	/// <summary>
	/// A random hint among the numbered keys that the loaded texts hold.
	/// </summary>
	public static string get_loading_screen_string_meta()
	{
		return get_random_text(KEY_PREFIX_LOADING_SCREEN_META);
	}

	public static string get_loading_screen_string_battle()
	{
		return get_random_text(KEY_PREFIX_LOADING_SCREEN_BATTLE);
	}

	private static string get_random_text(string key_prefix)
	{
		List<string> keys = new List<string>();
		for (int i = 1; Localization.Exists(key_prefix + i.ToString("00")); ++i)
		{
			keys.Add(key_prefix + i.ToString("00"));
		}
		return Localization.Get(keys.Count > 0 ? keys.get_random_entry() : key_prefix + "01");
	}

	#endregion
}
