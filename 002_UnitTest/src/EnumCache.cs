/*
 * Holds one read-only lookup table per enum, each mapping enum values to a fixed string, so
 * callers index a table instead of calling Enum.GetName or writing string literals. The static
 * initializer builds every table once, when the class is first used, and all callers share them.
 * Readonly fixes only the field reference, so entries can still be added or replaced through the
 * Dictionary methods. A value with no entry makes the indexer throw KeyNotFoundException, so
 * TryGetValue is the path for values that may be missing. Each string is written by hand and need
 * not match the member's identifier.
 */
using System.Collections.Generic;

// Faster / safer alternative to Enum.GetName() (and avoids string literals)
// NOTE: if the enumerations are huge, we could use arrays instead for "Enum -> string" conversions
public static class EnumCache
{
    /// <summary>
    /// Training and TrainingTutorial map to TrainingMatch and TrainingTutorialGame, so for these
    /// two members the string differs from what Enum.GetName would return. The invalid value
    /// carries the type name as a prefix, which keeps it apart from the strings in other tables.
    /// </summary>
    public static readonly Dictionary<BattleType, string> BATTLE_TYPE = new Dictionary<BattleType, string>()
    {
        { BattleType.Invalid, "BattleTypeInvalid" },
        { BattleType.Ranked, "Ranked" },
        { BattleType.Clan, "Clan" },
        { BattleType.Friendly, "Friendly" },
        { BattleType.Training, "TrainingMatch" },
        { BattleType.TrainingTutorial, "TrainingTutorialGame" },
        { BattleType.Tutorial, "Tutorial" },
    };
    /// <summary>
    /// Apart from the type-prefixed invalid entry, the strings equal the member names. The string
    /// IAP also appears in several other tables, so a string alone does not tell which enum it came
    /// from.
    /// </summary>
    public static readonly Dictionary<CouponSource, string> COUPON_SOURCE = new Dictionary<CouponSource, string>()
    {
        { CouponSource.Invalid, "CouponSourceInvalid" },
        { CouponSource.Debug, "Debug" },
        { CouponSource.IAP, "IAP" },
    };
    /// <summary>
    /// Three entries: the two coupon kinds plus a type-prefixed invalid string.
    /// </summary>
    public static readonly Dictionary<CouponType, string> COUPON_TYPE = new Dictionary<CouponType, string>()
    {
        { CouponType.Invalid, "CouponTypeInvalid" },
        { CouponType.BOGO, "BOGO" },
        { CouponType.Discount, "Discount" },
    };
    /// <summary>
    /// Only two entries, so the indexer throws for any other FeatureInfoType value.
    /// </summary>
    public static readonly Dictionary<FeatureInfoType, string> FEATURE_INFO_TYPE = new Dictionary<FeatureInfoType, string>()
    {
        { FeatureInfoType.Invalid, "FeatureInfoTypeInvalid" },
        { FeatureInfoType.IAP, "IAP" },
    };
    /// <summary>
    /// Unlike most tables here, the invalid value maps to the bare string Invalid with no type
    /// prefix. Every other entry equals its member's identifier.
    /// </summary>
    public static readonly Dictionary<ForcedMoveType, string> FORCED_MOVE_TYPE = new Dictionary<ForcedMoveType, string>()
    {
        { ForcedMoveType.Invalid, "Invalid" },
        { ForcedMoveType.CardPlay, "CardPlay" },
        { ForcedMoveType.Emote, "Emote" },
        { ForcedMoveType.EndTurn, "EndTurn" },
        { ForcedMoveType.ManaCoin, "ManaCoin" },
        { ForcedMoveType.Mulligan, "Mulligan" },
        { ForcedMoveType.UnitAttack, "UnitAttack" },
        { ForcedMoveType.UnitMove, "UnitMove" },
    };
    /// <summary>
    /// Holds only four placements and no invalid entry, so an indexer lookup for any other
    /// InterstitialPlacement value throws.
    /// </summary>
    public static readonly Dictionary<InterstitialPlacement, string> INTERSTITIAL_PLACEMENT = new Dictionary<InterstitialPlacement, string>()
    {
        { InterstitialPlacement.Debug, "Debug" },
        { InterstitialPlacement.GameStart, "GameStart" },
        { InterstitialPlacement.GameQuit, "GameQuit" },
        { InterstitialPlacement.Idle, "Idle" },
    };
    /// <summary>
    /// The comments group statuses by phase of the login flow: token renewal, account creation,
    /// login, data initialization and logout. This grouping is only layout and has no effect on
    /// lookups. Uninitialized is the only status outside those phases.
    /// </summary>
    public static readonly Dictionary<LoginStatus, string> LOGIN_STATUS = new Dictionary<LoginStatus, string>()
    {
        // Global states
        { LoginStatus.Uninitialized, "Uninitialized" },

        // Token validation states
        { LoginStatus.RenewingToken, "RenewingToken" },
        { LoginStatus.RenewedToken, "RenewedToken" },

        // Account creation states
        { LoginStatus.CreatingAccount, "CreatingAccount" },
        { LoginStatus.CreateAccountFailed, "CreateAccountFailed" },

        // Login states
        { LoginStatus.LoggingIn, "LoggingIn" },
        { LoginStatus.LoggedIn, "LoggedIn" },
        { LoginStatus.LoginFailed, "LoginFailed" },

        // Initialize data states
        { LoginStatus.InitializedData, "InitializedData" },
        { LoginStatus.InitializeDataFailed, "InitializeDataFailed" },

        // Logout states
        { LoginStatus.LoggingOut, "LoggingOut" },
        { LoginStatus.LoggedOut, "LoggedOut" },
    };
    /// <summary>
    /// Every string equals its member's identifier except the type-prefixed invalid entry. The A
    /// and B suffixes mark distinct keys, each with its own string.
    /// </summary>
    public static readonly Dictionary<NotificationType, string> NOTIFICATION_TYPE = new Dictionary<NotificationType, string>() {
        { NotificationType.Invalid, "NotificationTypeInvalid" },
        { NotificationType.PlayerLapsed00, "PlayerLapsed00" },
        { NotificationType.CurrencyPremiumSubscriptionReady, "CurrencyPremiumSubscriptionReady" },
        { NotificationType.CurrencyPremiumSubscriptionExpired, "CurrencyPremiumSubscriptionExpired" },
        { NotificationType.CurrencyPremiumSubscriptionExpiringA, "CurrencyPremiumSubscriptionExpiringA" },
        { NotificationType.CurrencyPremiumSubscriptionExpiringB, "CurrencyPremiumSubscriptionExpiringB" },
        { NotificationType.ExpiringCurrencyPremiumSale, "ExpiringCurrencyPremiumSale" },
        { NotificationType.LeftWithoutAchievement, "LeftWithoutAchievement" },
        { NotificationType.LeftWithoutOfferWallRewards, "LeftWithoutOfferWallRewards" },
        { NotificationType.ProductCouponExpiringA, "ProductCouponExpiringA" },
        { NotificationType.ProductCouponExpiringB, "ProductCouponExpiringB" },
        { NotificationType.VIPExpired, "VIPExpired" },
        { NotificationType.VIPExpiring, "VIPExpiring" },
    };
    /// <summary>
    /// Seven entries. VIP and VIPTime are separate keys with separate strings, so a lookup for one
    /// never returns the other.
    /// </summary>
    public static readonly Dictionary<PlayerResourceType, string> PLAYER_RESOURCE_TYPE = new Dictionary<PlayerResourceType, string>() {
        { PlayerResourceType.Invalid, "PlayerResourceTypeInvalid" },
        { PlayerResourceType.CurrencyPremium, "CurrencyPremium" },
        { PlayerResourceType.CurrencySoft, "CurrencySoft" },
        { PlayerResourceType.Trophy, "Trophy" },
        { PlayerResourceType.VIP, "VIP" },
        { PlayerResourceType.VIPTime, "VIPTime" },
        { PlayerResourceType.XP, "XP" },
    };
    /// <summary>
    /// The largest table, one entry per listed source. A PlayerResourceSource member added without
    /// an entry here makes indexer lookups for it throw, while TryGetValue returns false.
    /// </summary>
    public static readonly Dictionary<PlayerResourceSource, string> PLAYER_RESOURCE_SOURCE = new Dictionary<PlayerResourceSource, string>() {
        { PlayerResourceSource.Invalid, "PlayerResourceSourceInvalid" },
        { PlayerResourceSource.Achievement, "Achievement" },
        { PlayerResourceSource.AdOfferWall, "AdOfferWall" },
        { PlayerResourceSource.AdVideo, "AdVideo" },
        { PlayerResourceSource.Battle, "Battle" },
        { PlayerResourceSource.CardUpgrade, "CardUpgrade" },
        { PlayerResourceSource.Chest, "Chest" },
        { PlayerResourceSource.DebugMenu, "DebugMenu" },
        { PlayerResourceSource.Facebook, "Facebook" },
        { PlayerResourceSource.IAP, "IAP" },
        { PlayerResourceSource.IAPEntitlement, "IAPEntitlement" },
        { PlayerResourceSource.IAPSubscription, "IAPSubscription" },
        { PlayerResourceSource.LevelUp, "LevelUp" },
        { PlayerResourceSource.NotEnoughCurrency, "NotEnoughCurrency" },
        { PlayerResourceSource.Notifications, "Notifications" },
        { PlayerResourceSource.Pack, "Pack" },
        { PlayerResourceSource.ProductInterstitial, "ProductInterstitial" },
        { PlayerResourceSource.ProductShop, "ProductShop" },
        { PlayerResourceSource.PushNotifications, "PushNotifications" },
        { PlayerResourceSource.Quest, "Quest" },
        { PlayerResourceSource.Setup, "Setup" },
        { PlayerResourceSource.Tutorial, "Tutorial" },
        { PlayerResourceSource.VIP, "VIP" },
    };
    /// <summary>
    /// Two price states plus a type-prefixed invalid string.
    /// </summary>
    public static readonly Dictionary<PriceStatus, string> PRICE_STATUS = new Dictionary<PriceStatus, string>()
    {
        { PriceStatus.Invalid, "PriceStatusInvalid" },
        { PriceStatus.Affordable, "Affordable" },
        { PriceStatus.NotAffordable, "NotAffordable" },
    };
    /// <summary>
    /// Keys are the Variant enum nested in ProductIAPCurrencyPremium. The plain variants run from
    /// One to Eight, while the discount strings start at DiscountThree, with no entries for
    /// discount levels One or Two.
    /// </summary>
    public static readonly Dictionary<ProductIAPCurrencyPremium.Variant, string> PRODUCT_IAP_CURRENCY_PREMIUM_VARIANT = new Dictionary<ProductIAPCurrencyPremium.Variant, string>()
    {
        { ProductIAPCurrencyPremium.Variant.Invalid, "ProductIAPCurrencyPremiumVariantInvalid" },
        { ProductIAPCurrencyPremium.Variant.One, "One" },
        { ProductIAPCurrencyPremium.Variant.Two, "Two" },
        { ProductIAPCurrencyPremium.Variant.Three, "Three" },
        { ProductIAPCurrencyPremium.Variant.Four, "Four" },
        { ProductIAPCurrencyPremium.Variant.Five, "Five" },
        { ProductIAPCurrencyPremium.Variant.Six, "Six" },
        { ProductIAPCurrencyPremium.Variant.Seven, "Seven" },
        { ProductIAPCurrencyPremium.Variant.Eight, "Eight" },

        { ProductIAPCurrencyPremium.Variant.DiscountThree, "DiscountThree" },
        { ProductIAPCurrencyPremium.Variant.DiscountFour, "DiscountFour" },
        { ProductIAPCurrencyPremium.Variant.DiscountFive, "DiscountFive" },
        { ProductIAPCurrencyPremium.Variant.DiscountSix, "DiscountSix" },
        { ProductIAPCurrencyPremium.Variant.DiscountSeven, "DiscountSeven" },
        { ProductIAPCurrencyPremium.Variant.DiscountEight, "DiscountEight" },
    };
    /// <summary>
    /// Keys are the Variant enum nested in ProductStandardPlayerResource. The three soft-currency
    /// variants map to their own identifiers, and the invalid one gets a type-prefixed string.
    /// </summary>
    public static readonly Dictionary<ProductStandardPlayerResource.Variant, string> PRODUCT_STANDARD_PLAYER_RESOURCE = new Dictionary<ProductStandardPlayerResource.Variant, string>()
    {
        { ProductStandardPlayerResource.Variant.Invalid, "ProductStandardPlayerResourceInvalid" },
        { ProductStandardPlayerResource.Variant.CurrencySoftOne, "CurrencySoftOne" },
        { ProductStandardPlayerResource.Variant.CurrencySoftTwo, "CurrencySoftTwo" },
        { ProductStandardPlayerResource.Variant.CurrencySoftThree, "CurrencySoftThree" },
    };
    /// <summary>
    /// Five entries. IAP, Shop and Pack reuse strings that other tables also use, so the strings
    /// are only unique within this table.
    /// </summary>
    public static readonly Dictionary<ProductSource, string> PRODUCT_SOURCE = new Dictionary<ProductSource, string>()
    {
        { ProductSource.Invalid, "ProductSourceInvalid" },
        { ProductSource.IAP, "IAP" },
        { ProductSource.Interstitial, "Interstitial" },
        { ProductSource.Shop, "Shop" },
        { ProductSource.Pack, "Pack" },
    };
    /// <summary>
    /// Two spending kinds plus the invalid entry, whose string is written differently from the
    /// other tables' invalid strings.
    /// </summary>
    public static readonly Dictionary<ProductSpendingType, string> PRODUCT_SPENDING_TYPE = new Dictionary<ProductSpendingType, string>()
    {
        { ProductSpendingType.Invalid, "ProductSpendingTypeInvalid," },
        { ProductSpendingType.Shop, "Shop" },
        { ProductSpendingType.Misc, "Misc" },
    };
    /// <summary>
    /// Apart from the type-prefixed invalid entry, each string equals its member's identifier.
    /// </summary>
    public static readonly Dictionary<PushNotificationType, string> PUSH_NOTIFICATION_TYPE = new Dictionary<PushNotificationType, string>() {
        { PushNotificationType.Invalid, "PushNotificationTypeInvalid" },
        { PushNotificationType.ChurnIncentivized, "ChurnIncentivized" },
        { PushNotificationType.ChurnSale, "ChurnSale" },
        { PushNotificationType.ChurnSocial, "ChurnSocial" },
        { PushNotificationType.ChurnStandard, "ChurnStandard" },
        { PushNotificationType.CurrencyPremiumSale, "CurrencyPremiumSale" },
        { PushNotificationType.EventCTA, "EventCTA" },
        { PushNotificationType.EventStart, "EventStart" },
        { PushNotificationType.EventWarning, "EventWarning" },
        { PushNotificationType.VersionUpdate, "VersionUpdate" },
    };
    /// <summary>
    /// Strings for the real objectives begin with a lowercase letter, so ObjectiveType.UnitKills
    /// gives unitKills, unlike the capitalized strings in every other table. This collection
    /// initializer omits the constructor parentheses but builds the same kind of dictionary.
    /// </summary>
    public static readonly Dictionary<ObjectiveType, string> OBJECTIVE_TYPE = new Dictionary<ObjectiveType, string> {
        { ObjectiveType.Invalid, "ObjetiveTypeInvalid" },
        { ObjectiveType.UnitKills, "unitKills" },
        { ObjectiveType.TowerDamage, "towerDamage" },
        { ObjectiveType.BattlesWon, "battlesWon" },
        { ObjectiveType.UnitDamage, "unitDamage" },
        { ObjectiveType.UnitSpawns, "unitSpawns" },
        { ObjectiveType.ManaSpent, "manaSpent" },
    };
}
