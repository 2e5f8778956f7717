/*
 * Declares the game's tunable settings as static readonly typed variable objects, each pairing a
 * dotted string key with a hard-coded default and grouped by feature through the key prefix. Code
 * can read a field directly, or look a setting up by key through find and the typed getters. The
 * getters pass the key to ABVariableBase.find and use an as-cast to keep only results of the
 * requested variable class. When that cast yields null, each getter returns a fallback derived
 * from its on_fail_value argument rather than throwing. All fields, the override dictionary and
 * the initialize flag are process-wide shared state.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Every member is static, and the field initializers run in the order they are written, so an
/// initializer that read a field declared lower down would still see null at that point; none of
/// the shown initializers read another field.
/// </summary>
public class ABVariables
{
	/// <summary>
	/// Five int settings per difficulty, where array index i holds the key for i plus one stars, so
	/// index 0 is OneStarReward and index 4 is FiveStarReward; the easy defaults climb by 5, from 5
	/// to 25.
	/// </summary>
	public static readonly ABVariableInt[] ACHIEVEMENT_REWARDS_EASY = new ABVariableInt[5] {new ABVariableInt("Achievements.Easy.OneStarReward", 5), new ABVariableInt("Achievements.Easy.TwoStarReward", 10), new ABVariableInt("Achievements.Easy.ThreeStarReward", 15), new ABVariableInt("Achievements.Easy.FourStarReward", 20), new ABVariableInt("Achievements.Easy.FiveStarReward", 25)};
	/// <summary>
	/// Medium defaults are exactly twice the easy ones at every index, 10, 20, 30, 40 and 50; for
	/// example index 2 (ThreeStarReward) gives 30 against the easy value of 15.
	/// </summary>
	public static readonly ABVariableInt[] ACHIEVEMENT_REWARDS_MEDIUM = new ABVariableInt[5] {new ABVariableInt("Achievements.Medium.OneStarReward", 10), new ABVariableInt("Achievements.Medium.TwoStarReward", 20), new ABVariableInt("Achievements.Medium.ThreeStarReward", 30), new ABVariableInt("Achievements.Medium.FourStarReward", 40), new ABVariableInt("Achievements.Medium.FiveStarReward", 50)};
	/// <summary>
	/// Hard defaults step by 50, so index 2 is 150, ten times the easy value and five times the
	/// medium value at the same index.
	/// </summary>
	public static readonly ABVariableInt[] ACHIEVEMENT_REWARDS_HARD = new ABVariableInt[5] {new ABVariableInt("Achievements.Hard.OneStarReward", 50), new ABVariableInt("Achievements.Hard.TwoStarReward", 100), new ABVariableInt("Achievements.Hard.ThreeStarReward", 150), new ABVariableInt("Achievements.Hard.FourStarReward", 200), new ABVariableInt("Achievements.Hard.FiveStarReward", 250)};
	/// <summary>
	/// Starts empty and no initializer here fills it; readonly fixes only the reference, so entries
	/// keyed by string can still be added, replaced or removed at run time, and every reader shares
	/// this one dictionary instance.
	/// </summary>
	public static readonly Dictionary<string, ABVariableInt> ACHIEVEMENT_DIFFICULTY_OVERRIDE = new Dictionary<string, ABVariableInt>();
	public static readonly ABVariableBool BATTLES_NEXT_GAME_ACTIVE = new ABVariableBool("Battles.NextGameActive", true);
	public static readonly ABVariableFloat BATTLES_PREVIEW_DELAY = new ABVariableFloat("Battles.PreviewDelay", 0.5f);
	/// <summary>
	/// Int default of 3. If find returns this object for its key, only get_int matches it, because
	/// the getters test the runtime class; get_float on the same key would take its fallback path.
	/// </summary>
	public static readonly ABVariableInt CHEST_SLOT_COUNT = new ABVariableInt("Chests.TotalChestSlots", 3);
	/// <summary>
	/// Exponent default 1.15 and, on the next line, interval default 300; this class only stores
	/// the two numbers and does not combine them into a cost.
	/// </summary>
	public static readonly ABVariableFloat CHEST_UNLOCK_COST_EXPONENT = new ABVariableFloat("Chests.CostExponent", 1.15f);
	public static readonly ABVariableFloat CHEST_UNLOCK_COST_TIME_INTERVAL = new ABVariableFloat("Chests.CostTimeInterval", 300f);
	public static readonly ABVariableInt CLANS_UNLOCK_LEVEL = new ABVariableInt("Clans.UnlockLevel", 3);
	/// <summary>
	/// Defaults to false, as do the discount switch, COUPON_DURING_SALE, COUPON_IAP,
	/// COUPON_IAP_FIRST_PURCHASE, COUPON_LAYOUT_BUY and COUPON_REWARD_CRATES.
	/// </summary>
	public static readonly ABVariableBool COUPON_AVAILABILITY_BOGO = new ABVariableBool("Coupons.CouponsEnabled.BOGO", false);
	public static readonly ABVariableBool COUPON_AVAILABILITY_DISCOUNT = new ABVariableBool("Coupons.CouponsEnabled.Discount", false);
	public static readonly ABVariableBool COUPON_DURING_SALE = new ABVariableBool("Coupons.GrantDuringGemSale", false);
	/// <summary>
	/// String default is "BOGO", the same token that ends the keys of the BOGO availability, price
	/// offset and weight settings; any matching against those is done by whoever reads this value,
	/// not here.
	/// </summary>
	public static readonly ABVariableString COUPON_FIRST_TYPE = new ABVariableString("Coupons.FirstCouponType", "BOGO");
	public static readonly ABVariableBool COUPON_IAP = new ABVariableBool("Coupons.IAP.Enabled", false);
	/// <summary>
	/// 14 * 24 is the int product 336, and multiplying by 3600f turns it into the float 1,209,600,
	/// the number of seconds in fourteen days.
	/// </summary>
	public static readonly ABVariableFloat COUPON_IAP_COOLDOWN = new ABVariableFloat("Coupons.IAP.WaitSeconds", 14 * 24 * 3600f);
	public static readonly ABVariableBool COUPON_IAP_FIRST_PURCHASE = new ABVariableBool("Coupons.IAP.DisplayOnFirstPurchase", false);
	/// <summary>
	/// Min and max both default to 1, so under defaults the two bounds coincide;
	/// COUPON_REWARD_CRATES_MIN and MAX likewise both default to 3.
	/// </summary>
	public static readonly ABVariableInt COUPON_IAP_MIN = new ABVariableInt("Coupons.IAP.CouponRangeMin", 1);
	public static readonly ABVariableInt COUPON_IAP_MAX = new ABVariableInt("Coupons.IAP.CouponRangeMax", 1);
	public static readonly ABVariableBool COUPON_LAYOUT_BUY = new ABVariableBool("Coupons.ShowBuyButton", false);
	/// <summary>
	/// Price tier offsets are ints: 0 for BOGO here and 1 for the discount coupon on the next line.
	/// </summary>
	public static readonly ABVariableInt COUPON_PRICE_TIER_OFFSET_BOGO = new ABVariableInt("Coupons.PricePointModifiers.BOGO", 0);
	public static readonly ABVariableInt COUPON_PRICE_TIER_OFFSET_DISCOUNT = new ABVariableInt("Coupons.PricePointModifiers.Discount", 1);
	public static readonly ABVariableInt COUPON_REQUIRED_LEVEL = new ABVariableInt("Coupons.UnlockLevel", 5);
	public static readonly ABVariableBool COUPON_REWARD_CRATES = new ABVariableBool("Coupons.Crates.Enabled", false);
	public static readonly ABVariableInt COUPON_REWARD_CRATES_MIN = new ABVariableInt("Coupons.Crates.CollectRangeMin", 3);
	public static readonly ABVariableInt COUPON_REWARD_CRATES_MAX = new ABVariableInt("Coupons.Crates.CollectRangeMax", 3);
	/// <summary>
	/// The BOGO and discount weights share the same default of 75.
	/// </summary>
	public static readonly ABVariableInt COUPON_WEIGHT_BOGO = new ABVariableInt("Coupons.Weight.BOGO", 75);
	public static readonly ABVariableInt COUPON_WEIGHT_DISCOUNT = new ABVariableInt("Coupons.Weight.Discount", 75);
	/// <summary>
	/// Coupon toast defaults are 15 on and 300 off, while the cross-promo pair below uses 120 on
	/// and 180 off.
	/// </summary>
	public static readonly ABVariableFloat COUPON_TOAST_TIME_ON = new ABVariableFloat("Coupons.ToastTimeOn", 15f);
	public static readonly ABVariableFloat COUPON_TOAST_TIME_OFF = new ABVariableFloat("Coupons.ToastTimeOff", 300f);
	public static readonly ABVariableInt CROSS_PROMO_REQUIRED_LEVEL = new ABVariableInt("CrossPromo.UnlockLevel", 5);
	public static readonly ABVariableBool CROSS_PROMO_TOAST_ENABLED = new ABVariableBool("CrossPromo.ToastOn", true);
	public static readonly ABVariableFloat CROSS_PROMO_TOAST_TIME_OFF = new ABVariableFloat("CrossPromo.ToastOffTime", 180f);
	public static readonly ABVariableFloat CROSS_PROMO_TOAST_TIME_ON = new ABVariableFloat("CrossPromo.ToastOnTime", 120f);
	/// <summary>
	/// The default text carries inline bracketed markup tags around its words; this class stores it
	/// as an ordinary string and does not parse the tags.
	/// </summary>
	public static readonly ABVariableString CURRENCY_PREMIUM_SALE_CTA = new ABVariableString("GemSale.GemSaleCTA", "[067ce0][b]FREE Gems[/b][-] [051928]with any purchase![-]");
	public static readonly ABVariableString CURRENCY_PREMIUM_SALE_END_DATE = new ABVariableString("GemSale.GemSaleEndDate", string.Empty);
	/// <summary>
	/// 7f * 24f * 3600f evaluates to 604,800, the number of seconds in seven days.
	/// </summary>
	public static readonly ABVariableFloat CURRENCY_PREMIUM_SALE_NEW_USER_RESTRICTION_TIME = new ABVariableFloat("GemSale.NewUserRestrictionSeconds", 7f * 24f * 3600f);
	/// <summary>
	/// 4f * 3600f is 14,400, four hours in seconds; the pulse time below is 30 and the warning time
	/// is 15f * 60f, which is 900.
	/// </summary>
	public static readonly ABVariableFloat CURRENCY_PREMIUM_SALE_POPUP_COOLDOWN = new ABVariableFloat("GemSale.GemSalePopupCooldown", 4f * 3600f);
	public static readonly ABVariableFloat CURRENCY_PREMIUM_SALE_PULSE_TIME = new ABVariableFloat("GemSale.GemSalePulseTime", 30f);
	/// <summary>
	/// The sale level lock defaults to 5, the unlock level shared by most gated settings in this
	/// class; clans at 3 and social and starter pack at 4 are the lower defaults.
	/// </summary>
	public static readonly ABVariableInt CURRENCY_PREMIUM_SALE_REQUIRED_LEVEL = new ABVariableInt("GemSale.LevelLock", 5);
	public static readonly ABVariableFloat CURRENCY_PREMIUM_SALE_WARNING_TIME = new ABVariableFloat("GemSale.GemSaleWarningTime", 15f * 60f);
	/// <summary>
	/// Daily amount defaults to 75 while the enable switch on the next line defaults to false.
	/// </summary>
	public static readonly ABVariableInt CURRENCY_PREMIUM_SUBSCRIPTION_AMOUNT = new ABVariableInt("GemSubscription.DailyAmount", 75);
	public static readonly ABVariableBool CURRENCY_PREMIUM_SUBSCRIPTION_ENABLED = new ABVariableBool("GemSubscription.Enabled", false);
	/// <summary>
	/// 24 * 3600f gives 86,400, one day in seconds; the same expression sets the three video
	/// cooldowns further down.
	/// </summary>
	public static readonly ABVariableFloat CURRENCY_PREMIUM_SUBSCRIPTION_INTERSTITIAL_COOLDOWN = new ABVariableFloat("GemSubscription.InterstitialDelaySeconds", 24 * 3600f);
	public static readonly ABVariableInt CURRENCY_PREMIUM_SUBSCRIPTION_REQUIRED_LEVEL = new ABVariableInt("GemSubscription.UnlockLevel", 5);
	public static readonly ABVariableFloat CURRENCY_PREMIUM_SUBSCRIPTION_TOAST_TIME_ON = new ABVariableFloat("GemSubscription.ToastOnTime", 30f);
	/// <summary>
	/// 5f * 60f is 300, the same off time used by the VIP video and VIP level-up toasts.
	/// </summary>
	public static readonly ABVariableFloat CURRENCY_PREMIUM_SUBSCRIPTION_TOAST_TIME_OFF = new ABVariableFloat("GemSubscription.ToastOffTime", 5f * 60f);
	public static readonly ABVariableInt FEEDBACK_FAIL_LIMIT = new ABVariableInt("Feedback.FailLimit", 3);
	public static readonly ABVariableString FEEDBACK_RECIPIENT_EMAIL = new ABVariableString("Feedback.RecipientEmail", "support@studio.example");
	public static readonly ABVariableString FEEDBACK_SENDER_EMAIL = new ABVariableString("Feedback.SenderEmail", "feedback@studio.example");
	public static readonly ABVariableString FEEDBACK_SENDER_HOST = new ABVariableString("Feedback.SenderHost", "email-smtp.us-east-1.amazonaws.com");
	public static readonly ABVariableString FEEDBACK_SENDER_PASSWORD = new ABVariableString("Feedback.SenderPassword", string.Empty);
	/// <summary>
	/// The port is the only int among the feedback sender settings; host, addresses and account
	/// values are strings, read through get_string when looked up by key.
	/// </summary>
	public static readonly ABVariableInt FEEDBACK_SENDER_PORT = new ABVariableInt("Feedback.SenderPort", 587);
	public static readonly ABVariableString FEEDBACK_SENDER_USER_NAME = new ABVariableString("Feedback.SenderUserName", string.Empty);
	/// <summary>
	/// All six bool interstitial settings default to true; the cooldowns that follow are 600 for
	/// gems (10f * 60f) and 60 each for external, idle and popup.
	/// </summary>
	public static readonly ABVariableBool INTERSTITIALS_CACHING_ENABLED = new ABVariableBool("Interstitials.CachingEnabled", true);
	public static readonly ABVariableFloat INTERSTITIALS_COOLDOWN_CURRENCY_PREMIUM = new ABVariableFloat("Interstitials.GemsCooldown", 10f * 60f);
	public static readonly ABVariableFloat INTERSTITIALS_COOLDOWN_EXTERNAL = new ABVariableFloat("Interstitials.External.InterstitialCooldown", 60f);
	public static readonly ABVariableFloat INTERSTITIALS_COOLDOWN_IDLE = new ABVariableFloat("Interstitials.IdleCooldown", 60f);
	public static readonly ABVariableFloat INTERSTITIALS_COOLDOWN_POPUP = new ABVariableFloat("Interstitials.GlobalPopupCooldown", 60f);
	public static readonly ABVariableBool INTERSTITIALS_ENABLED = new ABVariableBool("Interstitials.EnableInterstitials", true);
	public static readonly ABVariableBool INTERSTITIALS_EXTERNAL_AVAILABLE_GAME_START = new ABVariableBool("Interstitials.ExternalAvailable.GameStart", true);
	public static readonly ABVariableBool INTERSTITIALS_EXTERNAL_AVAILABLE_GAME_QUIT = new ABVariableBool("Interstitials.ExternalAvailable.GameQuit", true);
	public static readonly ABVariableBool INTERSTITIALS_EXTERNAL_AVAILABLE_IDLE = new ABVariableBool("Interstitials.ExternalAvailable.Idle", true);
	/// <summary>
	/// 24 * 3600f is 86,400; with the limit of 5 on the next line, the external cap pairs five with
	/// one day's worth of seconds, and the global pair below repeats the same two numbers.
	/// </summary>
	public static readonly ABVariableFloat INTERSTITIALS_EXTERNAL_FREQUENCY_CAP_TIME = new ABVariableFloat("Interstitials.External.TimedCapDuration", 24 * 3600f);
	public static readonly ABVariableInt INTERSTITIALS_EXTERNAL_FREQUENCY_CAP_LIMIT = new ABVariableInt("Interstitials.External.TimedCap", 5);
	public static readonly ABVariableFloat INTERSTITIALS_GLOBAL_FREQUENCY_CAP_TIME = new ABVariableFloat("Interstitials.GlobalTimedCapDuration", 24 * 3600f);
	public static readonly ABVariableInt INTERSTITIALS_GLOBAL_FREQUENCY_CAP_LIMIT = new ABVariableInt("Interstitials.GlobalTimedCap", 5);
	public static readonly ABVariableBool INTERSTITIALS_REQUEST_COARSE_LOCATION = new ABVariableBool("Interstitials.RequestCoarseLocation", true);
	public static readonly ABVariableInt INTERSTITIALS_REQUIRED_LEVEL = new ABVariableInt("Interstitials.UnlockLevel", 5);
	/// <summary>
	/// Both waterfall defaults are zero-length string arrays, not null.
	/// </summary>
	public static readonly ABVariableArrayString INTERSTITIALS_WATERFALL_GAME_START = new ABVariableArrayString("Interstitials.Waterfall.GameStart", new string[0]);
	public static readonly ABVariableArrayString INTERSTITIALS_WATERFALL_IDLE = new ABVariableArrayString("Interstitials.Waterfall.Idle", new string[0]);
	public static readonly ABVariableFloat MATCHMAKING_TIMEOUT_THRESHOLD = new ABVariableFloat("Matchmaking.Fallbacks.SearchTimeOutThreshold", 60f);
	/// <summary>
	/// Unlike the float cooldowns elsewhere, this and the other MENU durations are ints; 7 * 24 *
	/// 3600 is the int 604,800, well inside int range.
	/// </summary>
	public static readonly ABVariableInt MENU_IAP_DELAY_TIME = new ABVariableInt("MenuContentNotifications.IAPDelayTime", 7 * 24 * 3600);
	public static readonly ABVariableInt MENU_LOW_CURRENCY_PREMIUM_AMOUNT = new ABVariableInt("MenuContentNotifications.LowGemsAmount", 10);
	/// <summary>
	/// 2 * 24 * 3600 is the int 172,800.
	/// </summary>
	public static readonly ABVariableInt MENU_OFFER_WALL_INACTIVE_TIME = new ABVariableInt("MenuContentNotifications.OfferWallInactiveTime", 2 * 24 * 3600);
	public static readonly ABVariableBool MENU_SALE_ENABLED = new ABVariableBool("MenuContentNotifications.SaleEnabled", false);
	/// <summary>
	/// 3 * 24 * 3600 is the int 259,200, while the sale switch on the previous line defaults to
	/// false.
	/// </summary>
	public static readonly ABVariableInt MENU_SALE_COOLDOWN = new ABVariableInt("MenuContentNotifications.SaleCooldown", 3 * 24 * 3600);
	public static readonly ABVariableBool NOT_ENOUGH_CURRENCY_PREMIUM_AVAILABLE = new ABVariableBool("NotEnoughCurrency.ShowNotEnoughGems", true);
	/// <summary>
	/// The default is a localization key string, not display text; the two RATE_US key settings
	/// further down follow the same pattern.
	/// </summary>
	public static readonly ABVariableString NOT_ENOUGH_CURRENCY_PREMIUM_BODY_LOCALIZATION_KEY = new ABVariableString("NotEnoughCurrency.BuyGemsBodyLocalizationKey", "DESCRIPTION_NOT_ENOUGH_CURRENCY_PREMIUM");
	public static readonly ABVariableBool NOT_ENOUGH_CURRENCY_PREMIUM_LAYOUT_IMAGE = new ABVariableBool("NotEnoughCurrency.BuyGemsLayoutImage", true);
	/// <summary>
	/// The preselect limit defaults to 1000, while the preselect availability switch on the next
	/// line defaults to false.
	/// </summary>
	public static readonly ABVariableInt NOT_ENOUGH_CURRENCY_PREMIUM_PRODUCT_AMOUNT_LIMIT = new ABVariableInt("NotEnoughCurrency.PreselectOffer.GemsLimit", 1000);
	public static readonly ABVariableBool NOT_ENOUGH_CURRENCY_PREMIUM_PRODUCT_AVAILABLE = new ABVariableBool("NotEnoughCurrency.PreselectOffer.IsAvailable", false);
	public static readonly ABVariableInt NOT_ENOUGH_CURRENCY_PREMIUM_PRODUCT_REQUIRED_LEVEL = new ABVariableInt("NotEnoughCurrency.PreselectOffer.UnlockLevel", 5);
	public static readonly ABVariableBool NOT_ENOUGH_CURRENCY_PREMIUM_VIDEO_AVAILABLE = new ABVariableBool("NotEnoughCurrency.Video.IsAvailable", false);
	public static readonly ABVariableInt NOT_ENOUGH_CURRENCY_PREMIUM_VIDEO_AMOUNT = new ABVariableInt("NotEnoughCurrency.Video.GemAmount", 3);
	public static readonly ABVariableInt NOT_ENOUGH_CURRENCY_PREMIUM_VIDEO_REQUIRED_LEVEL = new ABVariableInt("NotEnoughCurrency.Video.UnlockLevel", 5);
	/// <summary>
	/// Video defaults: availability false, gem amount 3, unlock level 5 and shortfall 10.
	/// </summary>
	public static readonly ABVariableInt NOT_ENOUGH_CURRENCY_PREMIUM_VIDEO_SHORTFALL = new ABVariableInt("NotEnoughCurrency.Video.ShortfallAmount", 10);
	public static readonly ABVariableInt NOTIFICATIONS_CHURN_RETURN_CURRENCY_PREMIUM_REWARD = new ABVariableInt("Notifications.Push.ChurnReturnReward", 10);
	public static readonly ABVariableBool NOTIFICATIONS_COUPON_EXPIRING_A = new ABVariableBool("Notifications.CouponExpiringA", true);
	public static readonly ABVariableBool NOTIFICATIONS_COUPON_EXPIRING_B = new ABVariableBool("Notifications.CouponExpiringB", true);
	public static readonly ABVariableBool NOTIFICATIONS_CURRENCY_PREMIUM_REENGAGE = new ABVariableBool("Notifications.FreeGemReengage", true);
	/// <summary>
	/// Re-engage defaults are 7 for days and 5 for gems, both plain ints with no seconds
	/// multiplication.
	/// </summary>
	public static readonly ABVariableInt NOTIFICATIONS_CURRENCY_PREMIUM_REENGAGE_DAYS = new ABVariableInt("Notifications.FreeGemReengageDays", 7);
	public static readonly ABVariableInt NOTIFICATIONS_CURRENCY_PREMIUM_REENGAGE_GEM_COUNT = new ABVariableInt("Notifications.FreeGemReengageGemCount", 5);
	public static readonly ABVariableBool NOTIFICATIONS_CURRENCY_PREMIUM_SALE_EXPIRING = new ABVariableBool("Notifications.GemSaleExpiring", true);
	public static readonly ABVariableBool NOTIFICATIONS_CURRENCY_PREMIUM_SUBSCRIPTION_EXPIRED = new ABVariableBool("Notifications.SubscriptionGemsExpired", true);
	public static readonly ABVariableBool NOTIFICATIONS_CURRENCY_PREMIUM_SUBSCRIPTION_EXPIRING = new ABVariableBool("Notifications.SubscriptionGemsExpiring", true);
	public static readonly ABVariableBool NOTIFICATIONS_CURRENCY_PREMIUM_SUBSCRIPTION_READY = new ABVariableBool("Notifications.SubscriptionGemsReady", true);
	public static readonly ABVariableBool NOTIFICATIONS_LEFT_WITHOUT_ACHIEVEMENT = new ABVariableBool("Notifications.AchievementsAvailable", true);
	public static readonly ABVariableBool NOTIFICATIONS_LEFT_WITHOUT_OFFERWALL_REWARDS = new ABVariableBool("Notifications.OfferRewards", true);
	/// <summary>
	/// Daily cap defaults to 10, the minimum delay to 35f and the minimum gap to the int 4; the gap
	/// is stored as a bare count rather than a 3600-multiplied value.
	/// </summary>
	public static readonly ABVariableInt NOTIFICATIONS_MAX_PER_DAY = new ABVariableInt("Notifications.MaxPerDay", 10);
	public static readonly ABVariableFloat NOTIFICATIONS_MIN_DELAY = new ABVariableFloat("Notifications.MinDelay", 35f);
	public static readonly ABVariableInt NOTIFICATIONS_MIN_HOURS_BETWEEN = new ABVariableInt("Notifications.MinHoursBetween", 4);
	public static readonly ABVariableInt NOTIFICATIONS_SPENDING_HABITS_WINDOW = new ABVariableInt("Notifications.Push.SpendingHabitsWindow", 50);
	public static readonly ABVariableBool NOTIFICATIONS_VIP_EXPIRING = new ABVariableBool("Notifications.VIPExpiring", true);
	/// <summary>
	/// 30f * 60f is 1,800, used for both the VIP expiring and VIP expired warn times.
	/// </summary>
	public static readonly ABVariableFloat NOTIFICATIONS_VIP_EXPIRING_WARN_TIME = new ABVariableFloat("Notifications.VIPExpiringWarnTime", 30f * 60f);
	public static readonly ABVariableBool NOTIFICATIONS_VIP_EXPIRED = new ABVariableBool("Notifications.VIPExpired", true);
	public static readonly ABVariableFloat NOTIFICATIONS_VIP_EXPIRED_WARN_TIME = new ABVariableFloat("Notifications.VIPExpiredWarnTime", 30f * 60f);
	public static readonly ABVariableInt OFFER_WALL_INTTERSTITIAL_REQUIRED_LEVEL = new ABVariableInt("OfferWall.GemsVaultInterstitalUnlockLevel", 5);
	public static readonly ABVariableInt OFFER_WALL_METHOD = new ABVariableInt("OfferWall.Method", 1);
	/// <summary>
	/// The three offer wall placement switches, menu, not-enough-currency and shop, all default to
	/// false.
	/// </summary>
	public static readonly ABVariableBool OFFER_WALL_SHOW_IN_MENU = new ABVariableBool("OfferWall.ShowInMenu", false);
	public static readonly ABVariableBool OFFER_WALL_SHOW_IN_NOT_ENOUGH_CURRENCY = new ABVariableBool("OfferWall.ShowInNotEnoughCurrency", false);
	public static readonly ABVariableBool OFFER_WALL_SHOW_IN_SHOP = new ABVariableBool("OfferWall.ShowInShop", false);
	public static readonly ABVariableInt OFFER_WALL_TOAST_LOW_GEMS_TRIGGER = new ABVariableInt("OfferWall.LowGemsToastTrigger", 25);
	/// <summary>
	/// 2f * 3600f is 7,200; the IAP cooldown on the next line, 7 * 24f * 3600, is 604,800.
	/// </summary>
	public static readonly ABVariableFloat OFFER_WALL_TOAST_COOLDOWN = new ABVariableFloat("OfferWall.ToastCooldown", 2f * 3600f);
	public static readonly ABVariableFloat OFFER_WALL_TOAST_COOLDOWN_IAP = new ABVariableFloat("OfferWall.ToastCooldownIAP", 7 * 24f * 3600);
	public static readonly ABVariableInt OFFER_WALL_TOAST_MIN_LEVEL = new ABVariableInt("OfferWall.ToastMinLevel", 5);
	/// <summary>
	/// 10f * 60f is 600.
	/// </summary>
	public static readonly ABVariableFloat OFFER_WALL_TOAST_TIME_ON = new ABVariableFloat("OfferWall.ToastOnTime", 10f * 60f);
	public static readonly ABVariableBool OFFER_WALL_TUTORIAL = new ABVariableBool("OfferWall.Tutorial", false);
	public static readonly ABVariableInt QUEST_COMPLETE_NOW_COST = new ABVariableInt("Quests.FinishNowCost", 5);
	public static readonly ABVariableInt QUEST_REFRESH_COST = new ABVariableInt("Quests.RefreshCost", 15);
	/// <summary>
	/// Three odds at indices 0 to 2, ordered bronze, silver, gold; the defaults 45 + 40 + 15 add up
	/// to exactly 100.
	/// </summary>
	public static readonly ABVariableInt[] QUEST_REFRESH_ODDS = new ABVariableInt[3] {new ABVariableInt("Quests.RefreshOdds.BronzeTier", 45), new ABVariableInt("Quests.RefreshOdds.SilverTier", 40), new ABVariableInt("Quests.RefreshOdds.GoldTier", 15)};
	public static readonly ABVariableInt RATE_US_SESSION_REQUIREMENT = new ABVariableInt("RateUs.SessionRequirement", 12);
	public static readonly ABVariableInt RATE_US_MAX_VIEWS = new ABVariableInt("RateUs.MaxRateUsViews", 10);
	public static readonly ABVariableString RATE_US_RATE_LOCALIZATION_KEY = new ABVariableString("RateUs.RateLocalizationKey", "LABEL_RATE_US");
	public static readonly ABVariableString RATE_US_FEEDBACK_LOCALIZATION_KEY = new ABVariableString("RateUs.FeedbackLocalizationKey", "LABEL_SEND_FEEDBACK");
	/// <summary>
	/// 4 * 3600 is the int 14,400, the same number as the float gem sale popup cooldown but stored
	/// as an ABVariableInt.
	/// </summary>
	public static readonly ABVariableInt RATE_US_POPUP_COOLDOWN = new ABVariableInt("RateUs.PopupCooldown", 4 * 3600);
	public static readonly ABVariableInt SHOP_CONFIRM_THRESHOLD = new ABVariableInt("Shop.ConfirmThreshold", 30);
	public static readonly ABVariableInt SHOP_HUD_BUTTON_REQUIRED_LEVEL = new ABVariableInt("Shop.BottomHudUnlockLevel", 5);
	/// <summary>
	/// Of the eight hyperlink settings, six default to "CurrencyPremiumVariant"; this soft-currency
	/// HUD link defaults to "CurrencySoftOne" and the toast offer link to
	/// "CurrencyPremiumPackTierOne".
	/// </summary>
	public static readonly ABVariableString SHOP_HYPERLINK_HUD_CURRENCY_SOFT = new ABVariableString("Shop.Hyperlink.HUDCurrencySoft", "CurrencySoftOne");
	public static readonly ABVariableString SHOP_HYPERLINK_HUD_CURRENCY_PREMIUM = new ABVariableString("Shop.Hyperlink.HUDCurrencyPremium", "CurrencyPremiumVariant");
	public static readonly ABVariableString SHOP_HYPERLINK_HUD_SHOP = new ABVariableString("Shop.Hyperlink.HUDShop", "CurrencyPremiumVariant");
	public static readonly ABVariableString SHOP_HYPERLINK_NOT_ENOUGH_CURRENCY = new ABVariableString("Shop.Hyperlink.NotEnoughCurrency", "CurrencyPremiumVariant");
	public static readonly ABVariableString SHOP_HYPERLINK_REWARD_CRATE = new ABVariableString("Shop.Hyperlink.RewardCrate", "CurrencyPremiumVariant");
	public static readonly ABVariableString SHOP_HYPERLINK_SALE_CURRENCY_PREMIUM = new ABVariableString("Shop.Hyperlink.SaleCurrencyPremium", "CurrencyPremiumVariant");
	public static readonly ABVariableString SHOP_HYPERLINK_TOAST_PACK_STATUS = new ABVariableString("Shop.Hyperlink.ToastOffer", "CurrencyPremiumPackTierOne");
	public static readonly ABVariableString SHOP_HYPERLINK_VIDEO_INCENT = new ABVariableString("Shop.Hyperlink.VideoIncent", "CurrencyPremiumVariant");
	public static readonly ABVariableInt SHOP_IAP_PACK_REQUIRED_LEVEL = new ABVariableInt("Shop.Packs.UnlockLevel", 5);
	// No default value for most popular banner to not bias people towards only IAPs via the banner.
	public static readonly ABVariableString SHOP_MOST_POPULAR_BANNER_PLACEMENT = new ABVariableString("Shop.MostPopularVariants", string.Empty);
	public static readonly ABVariableBool SHOP_TOAST_OFFER_AVAILABLE = new ABVariableBool("Shop.ToastOffer.IsAvailable", true);
	public static readonly ABVariableInt SHOP_TOAST_OFFER_REQUIRED_LEVEL = new ABVariableInt("Shop.ToastOffer.UnlockLevel", 5);
	/// <summary>
	/// Shop toast times are ints, 120 on and 300 off, while most other toast on and off times in
	/// this class are floats; if find returns these objects, get_float on their keys would take the
	/// fallback path.
	/// </summary>
	public static readonly ABVariableInt SHOP_TOAST_OFFER_TIME_ON = new ABVariableInt("Shop.ToastOffer.ToastOnTime", 120);
	public static readonly ABVariableInt SHOP_TOAST_OFFER_TIME_OFF = new ABVariableInt("Shop.ToastOffer.ToastOffTime", 300);
	public static readonly ABVariableBool SHOP_TOAST_PACK_STATUS_AVAILABLE = new ABVariableBool("Shop.ToastPackStatus.IsAvailable", true);
	public static readonly ABVariableInt SHOP_TOAST_PACK_STATUS_REQUIRED_LEVEL = new ABVariableInt("Shop.ToastPackStatus.UnlockLevel", 5);
	/// <summary>
	/// Pack status toast defaults are a delay of 120 and an on time of 30, both ints.
	/// </summary>
	public static readonly ABVariableInt SHOP_TOAST_PACK_STATUS_DELAY_TIME = new ABVariableInt("Shop.ToastPackStatus.ToastDelayTime", 120);
	public static readonly ABVariableInt SHOP_TOAST_PACK_STATUS_TIME_ON = new ABVariableInt("Shop.ToastPackStatus.ToastOnTime", 30);
	public static readonly ABVariableBool SOCIAL_CRATE_KEY_PRODUCT_AVAILABLE = new ABVariableBool("Social.CrateKey.ProductAvailable", false);
	/// <summary>
	/// The default is one pipe-delimited string of nine numbers, stored as a plain string rather
	/// than an array variable, so any splitting and parsing happens wherever the value is read.
	/// </summary>
	public static readonly ABVariableString SOCIAL_FRIEND_REQUIREMENTS = new ABVariableString("Social.FriendRequirements", "1|2|4|5|6|7|8|9|10");
	public static readonly ABVariableString SOCIAL_FRIEND_REWARDS = new ABVariableString("Social.FriendRewards", string.Empty);
	public static readonly ABVariableInt SOCIAL_INVITE_LIMIT_PER_DAY = new ABVariableInt("Social.InviteLimitPerDay", 5);
	public static readonly ABVariableInt SOCIAL_REQUIRED_LEVEL = new ABVariableInt("Social.RequiredLevel", 4);
	public static readonly ABVariableInt SOCIAL_REQUEST_LIMIT_PER_DAY = new ABVariableInt("Social.RequestLimitPerDay", 10);
	/// <summary>
	/// Declared with the int literal 4, which C# converts implicitly to the float 4f.
	/// </summary>
	public static readonly ABVariableFloat SOCIAL_SCORE_PRESELECTION = new ABVariableFloat("Social.ScorePreselection", 4);
	public static readonly ABVariableFloat SOCIAL_TOAST_INBOX_TIME_ON = new ABVariableFloat("Social.ToastTimeOn", 15f);
	/// <summary>
	/// Conversion times step by seven days: 7f * 24 * 3600f is 604,800, then 1,209,600 for two and
	/// 1,814,400 for three.
	/// </summary>
	public static readonly ABVariableFloat STARTER_PACK_CONVERSION_TIME_ONE = new ABVariableFloat("StarterPack.ConversionTimeOne", 7f * 24 * 3600f);
	public static readonly ABVariableFloat STARTER_PACK_CONVERSION_TIME_TWO = new ABVariableFloat("StarterPack.ConversionTimeTwo", 14f * 24 * 3600f);
	public static readonly ABVariableFloat STARTER_PACK_CONVERSION_TIME_THREE = new ABVariableFloat("StarterPack.ConversionTimeThree", 21f * 24 * 3600f);
	/// <summary>
	/// The cycle cooldown is 604,800; the toast times below are 180 on (3f * 60f) and 120 off (2f *
	/// 60f).
	/// </summary>
	public static readonly ABVariableFloat STARTER_PACK_CYCLE_COOLDOWN = new ABVariableFloat("StarterPack.CycleCooldown", 7 * 24 * 3600f);
	public static readonly ABVariableFloat STARTER_PACK_TOAST_TIME_ON = new ABVariableFloat("StarterPack.ToastTimeOn", 3f * 60f);
	public static readonly ABVariableFloat STARTER_PACK_TOAST_TIME_OFF = new ABVariableFloat("StarterPack.ToastTimeOff", 2f * 60f);
	public static readonly ABVariableInt STARTER_PACK_MAX_PRICE_REDUCTIONS = new ABVariableInt("StarterPack.MaxPriceReductions", 3);
	public static readonly ABVariableInt STARTER_PACK_REQUIRED_LEVEL = new ABVariableInt("StarterPack.RequiredLevel", 4);
	public static readonly ABVariableFloat STARTER_PACK_POPUP_COOLDOWN = new ABVariableFloat("StarterPack.StarterPackPopupCooldown", 4f * 3600f);
	/// <summary>
	/// Eight pipe-delimited variant names, four built on StarterPackOne and four on
	/// StarterPackThree, each with price letters A to D, all in one string.
	/// </summary>
	public static readonly ABVariableString STARTER_PACK_VARIANTS = new ABVariableString("StarterPack.Variants", "StarterPackOnePriceA|StarterPackOnePriceB|StarterPackOnePriceC|StarterPackOnePriceD|StarterPackThreePriceA|StarterPackThreePriceB|StarterPackThreePriceC|StarterPackThreePriceD");
	public static readonly ABVariableFloat TOAST_GLOBAL_COOLDOWN = new ABVariableFloat("Toast.GlobalCooldownSeconds", 10f);
	/// <summary>
	/// The nine toast priority defaults are all distinct ints: 2, 4, 5, 6, 7, 8, 9, 11 and 12. This
	/// class only stores them and never compares them.
	/// </summary>
	public static readonly ABVariableInt TOAST_PRIORITY_CROSS_PROMO = new ABVariableInt("Toast.Priority.CrossPromo", 7);
	public static readonly ABVariableInt TOAST_PRIORITY_CURRENCY_PREMIUM_SUBSCRIPTION = new ABVariableInt("Toast.Priority.GemSubscription", 6);
	public static readonly ABVariableInt TOAST_PRIORITY_OFFER_WALL = new ABVariableInt("Toast.Priority.OfferWall", 9);
	public static readonly ABVariableInt TOAST_PRIORITY_PRODUCT_COUPON = new ABVariableInt("Toast.Priority.IAPCoupon", 4);
	public static readonly ABVariableInt TOAST_PRIORITY_SHOP_OFFER = new ABVariableInt("Toast.Priority.ShopOffer", 12);
	public static readonly ABVariableInt TOAST_PRIORITY_SHOP_PACK_STATUS = new ABVariableInt("Toast.Priority.ShopPackStatus", 11);
	public static readonly ABVariableInt TOAST_PRIORITY_STARTER_PACK = new ABVariableInt("Toast.Priority.StarterPack", 5);
	public static readonly ABVariableInt TOAST_PRIORITY_VIP_STATUS = new ABVariableInt("Toast.Priority.VIPStatus", 2);
	public static readonly ABVariableInt TOAST_PRIORITY_VIP_VIDEO = new ABVariableInt("Toast.Priority.VIPVideo", 8);
	public static readonly ABVariableFloat TUTORIAL_ACTION_PROMPT_TIME_DELAY = new ABVariableFloat("Tutorials.ActionPromptTimeDelay", 0.5f);
	public static readonly ABVariableFloat TUTORIAL_CHEST_TIMERS = new ABVariableFloat("Tutorials.TutorialChestTimers", 5.0f);
	public static readonly ABVariableBool TUTORIAL_IMPROVEMENTS = new ABVariableBool("Tutorials.TutorialImprovements", true);
	/// <summary>
	/// Three pipe-delimited script names, held as a single string value.
	/// </summary>
	public static readonly ABVariableString TUTORIAL_SCRIPTS = new ABVariableString("Tutorials.TutorialScripts", "tutorial_1|tutorial_2|tutorial_3");
	/// <summary>
	/// Six bool settings, with index 0 to 5 holding Game1Active through Game6Active, all false by
	/// default.
	/// </summary>
	public static readonly ABVariableBool[] TUTORIAL_SKIP_BUTTONS = new ABVariableBool[6] {new ABVariableBool("Tutorials.SkipButtons.Game1Active", false), new ABVariableBool("Tutorials.SkipButtons.Game2Active", false), new ABVariableBool("Tutorials.SkipButtons.Game3Active", false), new ABVariableBool("Tutorials.SkipButtons.Game4Active", false), new ABVariableBool("Tutorials.SkipButtons.Game5Active", false), new ABVariableBool("Tutorials.SkipButtons.Game6Active", false)};
	public static readonly ABVariableBool VIDEO_CACHE_REQUIRE = new ABVariableBool("Video.CacheRequired", false);
	public static readonly ABVariableBool VIDEO_INCENT_CURRENCY_PREMIUM_AVAILABLE = new ABVariableBool("Video.GemInterstitial.EnableVideo", false);
	public static readonly ABVariableInt VIDEO_INCENT_CURRENCY_PREMIUM_REQUIRED_LEVEL = new ABVariableInt("Video.GemInterstitial.UnlockLevel", 5);
	public static readonly ABVariableInt VIDEO_INCENT_CURRENCY_PREMIUM_AMOUNT = new ABVariableInt("Video.GemInterstitial.GemAmount", 3);
	public static readonly ABVariableFloat VIDEO_INCENT_CURRENCY_PREMIUM_COOLDOWN = new ABVariableFloat("Video.GemInterstitial.IncentVideoWaitSeconds", 24 * 3600f);
	public static readonly ABVariableBool VIDEO_REWARD_CRATE_AVAILABLE = new ABVariableBool("Video.RerollRewards.EnableVideo", false);
	public static readonly ABVariableInt VIDEO_REWARD_CRATE_REQUIRED_LEVEL = new ABVariableInt("Video.RerollRewards.UnlockLevel", 5);
	public static readonly ABVariableFloat VIDEO_REWARD_CRATE_COOLDOWN = new ABVariableFloat("Video.RerollRewards.IncentVideoWaitSeconds", 24 * 3600f);
	public static readonly ABVariableBool VIDEO_VIP_AVAILABLE = new ABVariableBool("Video.VIP.EnableVideo", false);
	public static readonly ABVariableInt VIDEO_VIP_REQUIRED_LEVEL = new ABVariableInt("Video.VIP.UnlockLevel", 5);
	public static readonly ABVariableFloat VIDEO_VIP_COOLDOWN = new ABVariableFloat("Video.VIP.IncentVideoWaitSeconds", 24 * 3600f);
	/// <summary>
	/// Points and time weights default to 90 and 10, which add up to 100.
	/// </summary>
	public static readonly ABVariableInt VIDEO_VIP_WEIGHT_POINTS = new ABVariableInt("Video.VIP.PointsWeight", 90);
	public static readonly ABVariableInt VIDEO_VIP_WEIGHT_TIME = new ABVariableInt("Video.VIP.TimeWeight", 10);
	public static readonly ABVariableFloat VIDEO_VIP_TOAST_TIME_ON = new ABVariableFloat("Video.VIP.ToastTimeOn", 30f);
	public static readonly ABVariableFloat VIDEO_VIP_TOAST_TIME_OFF = new ABVariableFloat("Video.VIP.ToastTimeOff", 5f * 60f);
	/// <summary>
	/// Points thresholds rise strictly from level one to six: 1, 350, 4,250, 12,500, 25,000 and
	/// 50,000.
	/// </summary>
	public static readonly ABVariableInt VIP_POINTS_REQUIRED_LEVEL_ONE = new ABVariableInt("VIP.PointsRequired.LevelOne", 1);
	public static readonly ABVariableInt VIP_POINTS_REQUIRED_LEVEL_TWO = new ABVariableInt("VIP.PointsRequired.LevelTwo", 350);
	public static readonly ABVariableInt VIP_POINTS_REQUIRED_LEVEL_THREE = new ABVariableInt("VIP.PointsRequired.LevelThree", 4250);
	public static readonly ABVariableInt VIP_POINTS_REQUIRED_LEVEL_FOUR = new ABVariableInt("VIP.PointsRequired.LevelFour", 12500);
	public static readonly ABVariableInt VIP_POINTS_REQUIRED_LEVEL_FIVE = new ABVariableInt("VIP.PointsRequired.LevelFive", 25000);
	public static readonly ABVariableInt VIP_POINTS_REQUIRED_LEVEL_SIX = new ABVariableInt("VIP.PointsRequired.LevelSix", 50000);
	/// <summary>
	/// VIP toast on times are 30 for every kind; off times are 300 for level-up and 120 for
	/// expiring and unlocked.
	/// </summary>
	public static readonly ABVariableFloat VIP_TOAST_LEVEL_UP_TIME_ON = new ABVariableFloat("VIP.Toast.LevelUpTimeOn", 30f);
	public static readonly ABVariableFloat VIP_TOAST_LEVEL_UP_TIME_OFF = new ABVariableFloat("VIP.Toast.LevelUpTimeOff", 5f * 60f);
	public static readonly ABVariableFloat VIP_TOAST_TIMER_TIME_ON = new ABVariableFloat("VIP.Toast.ExpiringTimeOn", 30f);
	public static readonly ABVariableFloat VIP_TOAST_TIMER_TIME_OFF = new ABVariableFloat("VIP.Toast.ExpiringTimeOff", 2f * 60f);
	public static readonly ABVariableFloat VIP_TOAST_UNLOCKED_TIME_ON = new ABVariableFloat("VIP.Toast.UnlockedTimeOn", 30f);
	public static readonly ABVariableFloat VIP_TOAST_UNLOCKED_TIME_OFF = new ABVariableFloat("VIP.Toast.UnlockedTimeOff", 2f * 60f);

	// Leanplum.
	public static readonly ABVariableBool LEANPLUM_METRICS_ENABLED = new ABVariableBool("SendLeanplumMetrics", true);
	public static readonly ABVariableString LEANPLUM_DISABLED_EVENTS = new ABVariableString("DisabledMetricEvents", string.Empty);
	/// <summary>
	/// Both sampling thresholds are ints defaulting to 100.
	/// </summary>
	public static readonly ABVariableInt RANDOM_SAMPLING_THRESHOLD_LEANPLUM = new ABVariableInt("CoreTech.Metrics.RandomSamplingThreshold.Leanplum", 100);
	public static readonly ABVariableInt RANDOM_SAMPLING_THRESHOLD_GCMETRICS = new ABVariableInt("CoreTech.Metrics.RandomSamplingThreshold.GCMetrics", 100);

	/// <summary>
	/// Set once and never reset in this class; it records only that initialize has run.
	/// </summary>
	private static bool s_initialize_called = false;

	/// <summary>
	/// Its effect comes from touching s_initialize_called: reading a static field of ABVariables
	/// makes the runtime run every static field initializer first, so after the first call all
	/// variable objects above have been constructed.
	/// </summary>
	public static void initialize()
	{
		// A repeat call exits here, so the assignment below happens at most once per process.
		if (s_initialize_called)
		{
			return;
		}

		// Setting the flag is the only statement; initialize performs no other setup.
		s_initialize_called = true;
	}

	/// <summary>
	/// Looks for an AB variable by name.
	/// </summary>
	/// <param name="name">Name of the AB variable.</param>
	public static ABVariableBase find(string name)
	{
		// Forwards straight to ABVariableBase.find and reads no field of ABVariables, so calling
		// it does not by itself trigger this class's field initializers.
		return ABVariableBase.find(name);
	}

	/// <summary>
	/// Looks for an AB variable by name and returns its bool value.
	/// </summary>
	/// <param name="name">Name of the AB variable.</param>
	/// <param name="on_fail_value">Returned value when the AB variable doesn't exist or its type doesn't match.</param>
	public static bool get_bool(string name, bool? on_fail_value = null)
	{
		// The as-cast yields null both when find returns null and when it returns a variable of
		// another class, such as an ABVariableInt under this name, so the two cases are handled
		// identically.
		ABVariableBool variable = ABVariableBase.find(name) as ABVariableBool;
		// on_fail_value == true is a lifted nullable comparison: null gives false, false gives
		// false, and only true gives true, so an omitted fallback means false.
		return variable == null ? on_fail_value == true : variable.Value;
	}

	/// <summary>
	/// Looks for an AB variable by name and returns its int value.
	/// </summary>
	/// <param name="name">Name of the AB variable.</param>
	/// <param name="on_fail_value">Returned value when the AB variable doesn't exist or its type doesn't match.</param>
	public static int get_int(string name, int? on_fail_value = null)
	{
		// Same lookup as get_bool but keeps only ABVariableInt; an ABVariableFloat under the name
		// counts as a failure even though its value could be converted.
		ABVariableInt variable = ABVariableBase.find(name) as ABVariableInt;
		// Reads as variable == null ? (on_fail_value == null ? 0 : (int)on_fail_value) :
		// variable.Value; a missing key with on_fail_value 7 returns 7, and with no fallback
		// returns 0.
		return variable == null ? on_fail_value == null ? 0 : (int)on_fail_value : variable.Value;
	}

	/// <summary>
	/// Looks for an AB variable by name and returns its float value.
	/// </summary>
	/// <param name="name">Name of the AB variable.</param>
	/// <param name="on_fail_value">Returned value when the AB variable doesn't exist or its type doesn't match.</param>
	public static float get_float(string name, float? on_fail_value = null)
	{
		// Keeps only ABVariableFloat, so an ABVariableInt stored under the name is not widened to
		// float and takes the fallback path.
		ABVariableFloat variable = ABVariableBase.find(name) as ABVariableFloat;
		// Mirrors get_int: a missing key with no fallback returns 0f, and with on_fail_value 2.5f
		// it returns 2.5f.
		return variable == null ? on_fail_value == null ? 0 : (float)on_fail_value : variable.Value;
	}

	/// <summary>
	/// Looks for an AB variable by name and returns its string value.
	/// </summary>
	/// <param name="name">Name of the AB variable.</param>
	/// <param name="on_fail_value">Returned value when the AB variable doesn't exist or its type doesn't match.</param>
	public static string get_string(string name, string on_fail_value = null)
	{
		ABVariableString variable = ABVariableBase.find(name) as ABVariableString;
		// Unlike the numeric getters, the fallback is returned as is, so with no on_fail_value a
		// failed lookup returns null and callers must handle that.
		return variable == null ? on_fail_value : variable.Value;
	}

	/// <summary>
	/// Looks for an AB variable by name and returns its string array value.
	/// </summary>
	/// <param name="name">Name of the AB variable.</param>
	/// <param name="on_fail_value">Returned value when the AB variable doesn't exist or its type doesn't match.</param>
	public static string[] get_string_array(string name, string[] on_fail_value = null)
	{
		ABVariableArrayString variable = ABVariableBase.find(name) as ABVariableArrayString;
		// The fallback array is returned by reference, the very instance the caller passed, so
		// later changes through the result show in the caller's array; it is null when omitted.
		return variable == null ? on_fail_value : variable.Value;
	}

	/// <summary>
	/// Looks for an AB variable by name and returns its int array value.
	/// </summary>
	/// <param name="name">Name of the AB variable.</param>
	/// <param name="on_fail_value">Returned value when the AB variable doesn't exist or its type doesn't match.</param>
	public static int[] get_int_array(string name, int[] on_fail_value = null)
	{
		ABVariableArrayInt variable = ABVariableBase.find(name) as ABVariableArrayInt;
		// Follows the same pattern with ABVariableArrayInt; a string-array variable stored under
		// the name does not match and yields the fallback.
		return variable == null ? on_fail_value : variable.Value;
	}

	/// <summary>
	/// Looks for an AB variable by name and returns its float array value.
	/// </summary>
	/// <param name="name">Name of the AB variable.</param>
	/// <param name="on_fail_value">Returned value when the AB variable doesn't exist or its type doesn't match.</param>
	public static float[] get_float_array(string name, float[] on_fail_value = null)
	{
		ABVariableArrayFloat variable = ABVariableBase.find(name) as ABVariableArrayFloat;
		// Keeps only ABVariableArrayFloat, so an int array under the name is not converted and the
		// fallback is returned.
		return variable == null ? on_fail_value : variable.Value;
	}

	/// <summary>
	/// Looks for an AB variable by name and returns its bool array value.
	/// </summary>
	/// <param name="name">Name of the AB variable.</param>
	/// <param name="on_fail_value">Returned value when the AB variable doesn't exist or its type doesn't match.</param>
	public static bool[] get_bool_array(string name, bool[] on_fail_value = null)
	{
		ABVariableArrayBool variable = ABVariableBase.find(name) as ABVariableArrayBool;
		// Like the other array getters, it returns null, not an empty array, when nothing matches
		// and no fallback is given.
		return variable == null ? on_fail_value : variable.Value;
	}
}
